using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Whether analytics may track the user and the app may keep the history of opened tiles, and
    /// clearing that history.
    /// </summary>
    public class PrivacySettings
    {
        private readonly TableSection Section;

        public PrivacySettings()
        {
            var tracking = new SwitchCell { Text = "Allow tracking", On = UserSettings.AllowTracking };
            tracking.OnChanged += (sender, e) => UserSettings.AllowTracking = e.Value;
            var history = new SwitchCell { Text = "Keep history", On = UserSettings.AllowHistory };
            history.OnChanged += (sender, e) => UserSettings.AllowHistory = e.Value;
            var clear = new ButtonCell(() => App.model.Tiles.ClearAccessTimes())
            {
                Name = "Clear history",
                Description = "Empties the list of recently opened content."
            };
            Section = new TableSection("Privacy") { tracking, history, clear };
        }

        public static implicit operator TableSection(PrivacySettings settings) => settings.Section;
    }
}
