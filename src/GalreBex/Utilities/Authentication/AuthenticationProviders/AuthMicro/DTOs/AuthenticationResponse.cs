/*
 * JSON reply of the AuthMicro sign-in, registration and refresh calls, whose token and user fill a
 * new Credentials.
 */
using System;

namespace GalreBex.Utilities.Authentication.AuthenticationProviders.AuthMicro.DTOs
{
    public class AuthenticationResponse
    {
        public string Token { get; set; }
        public DateTime Expiry { get; set; }
        public User User { get; set; }
    }
}
