/*
 * A named claim value with an optional expiry time; the constructor sets all three properties, and
 * each stays settable afterwards.
 */
using System;

namespace GalreBex.Utilities.Authentication.AuthenticationProviders.AuthMicro.DTOs
{
    public class Claim
    {
        public Claim(String name, String value, DateTime? expiresAt)
        {
            this.Name = name;
            this.Value = value;
            this.ExpiresAt = expiresAt;
        }
        public String Name { get; set; }
        public String Value { get; set; }
        public DateTime? ExpiresAt { get; set; }
    }
}
