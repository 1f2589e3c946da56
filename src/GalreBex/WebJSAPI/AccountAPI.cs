/*
 * Answers account calls from pages: the next name in the invocation queue picks an Authentication
 * operation. Sign-in and register reply with the username, while sign-out and sync reply null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages sign in, register, sign out and sync the account.
    /// </summary>
    public class AccountAPI : IJSInvokeable
    {
        public Task SignOut()
        {
            return Authentication.SignOut();
        }

        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            // An empty queue leaves invoked null, which reaches the default branch and throws
            // MissingMemberException.
            invocationList.TryDequeue(out var invoked);
            switch (invoked)
            {
                case "signIn":
                    await Authentication.SignIn(args["username"], args["password"]);
                    // The reply is read from Authentication.Subscriber only after SignIn has
                    // completed.
                    return Authentication.Subscriber.Username.ToJSResult();
                case "register":
                    await Authentication.Register(args["username"], args["password"], args["firstname"], args["lastname"]);
                    return Authentication.Subscriber.Username.ToJSResult();
                case "signOut":
                    await SignOut();
                    return null;
                case "sync":
                    await Authentication.Sync();
                    return null;
                default:
                    throw new MissingMemberException("AccountAPI does not contain member: " + invoked);
            }
        }
    }
}
