namespace GalreBex.ViewModels.CSHTML
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorTemplatePreprocessor", "2.6.0.0")]
    public class LoginView : LoginViewBase
    {
        #pragma warning disable 1591

        public LoginView()
        {
        }

        /// <summary>
        /// A username and password form; its buttons sign in or register through the bridge, and
        /// an error from the app is shown above the fields.
        /// </summary>
        public override void Execute()
        {
            WriteLiteral(@"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"" />
<meta name=""viewport"" content=""width=device-width, initial-scale=1"" />
<title>Sign In</title>
<style>
body { font-family: sans-serif; padding: 2em; }
input, button { display: block; width: 100%; margin: 0.5em 0; padding: 0.6em; font-size: 1em; }
#message { color: #D6492F; }
</style>
</head>
<body>
<h1>Sign In</h1>
<p id=""message""></p>
<input id=""username"" type=""email"" placeholder=""Email"" />
<input id=""password"" type=""password"" placeholder=""Password"" />
<button id=""signIn"" onclick=""send(Mimetra.account.signIn)"">Sign In</button>
<button id=""register"" onclick=""send(Mimetra.account.register)"">Register</button>
<script>
function send(call) {
    var message = document.getElementById('message');
    message.textContent = 'Please wait...';
    call(document.getElementById('username').value, document.getElementById('password').value).then(
        function () { message.textContent = ''; Mimetra.navigation.goBack(); },
        function (error) { message.textContent = error.message; });
}
</script>
</body>
</html>
");
        }
    }
}
