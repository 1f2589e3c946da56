using System;

namespace GalreBex
{
    /// <summary>
    /// A page that handles the back button itself: BackAction, when set, replaces going back.
    /// </summary>
    public interface IBackButtonOverridden
    {
        Action BackAction { get; set; }
        void GoBack();
    }
}
