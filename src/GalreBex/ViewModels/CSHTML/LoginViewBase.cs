/*
 * An abstract subclass of RazorTemplateBase that adds no members of its own.
 */
namespace GalreBex.ViewModels.CSHTML
{
    public abstract class LoginViewBase : RazorTemplateBase
    {
    }
}
