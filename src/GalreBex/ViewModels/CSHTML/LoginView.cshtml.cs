namespace GalreBex.ViewModels.CSHTML
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorTemplatePreprocessor", "2.6.0.0")]
    public class LoginView : LoginViewBase
    {
        #pragma warning disable 1591

        public LoginView()
        {
        }
    }
}
