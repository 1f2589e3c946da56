using System;

namespace GalreBex
{
    /// <summary>
    /// A setting row that runs its action when tapped.
    /// </summary>
    public class ButtonCell : SettingCell
    {
        private readonly Action Action;

        public ButtonCell(Action action)
        {
            Action = action;
            Initialize();
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            Action();
        }
    }
}
