/*
 * A Forms view that re-raises a finished authenticator login as its own event, passing the sender
 * and arguments through unchanged.
 */
using System;
using Xamarin.Forms;
using Xamarin.Auth;

namespace GalreBex
{
    public class FBLoginView : Xamarin.Forms.View
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> FBLoginCompleteHandler;

        public void FBLoginComplete(object sender, AuthenticatorCompletedEventArgs e)
        {
            FBLoginCompleteHandler?.Invoke(sender, e);
        }
    }
}
