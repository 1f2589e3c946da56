/*
 * Builds the "Other" settings table section, which holds a version row and a reset button, and
 * hands it out through an implicit conversion to TableSection.
 */
namespace GalreBex
{
    /// <summary>
    /// The app's version and resetting the app.
    /// </summary>
    public class OtherSettings
    {
        private readonly Xamarin.Forms.TableSection Section;

        public OtherSettings()
        {
            // Shows both versions in one string, as AppVersion followed by MimetraVersion in
            // parentheses.
            var version = new InfoCell
            {
                Name = "Version",
                Description = $"{AppSettings.AppVersion} ({AppSettings.MimetraVersion})"
            };
            var reset = new ButtonCell(Reset)
            {
                Name = "Reset app",
                Description = "Removes all content, settings and the sign-in from this device."
            };
            Section = new Xamarin.Forms.TableSection("Other") { version, reset };
        }

        /// <summary>
        /// Only the "Reset" answer to the blocking alert calls App.Reset; "Cancel" leaves
        /// everything as it is.
        /// </summary>
        private static async void Reset()
        {
            if (await NavHelper.DisplayBlockingAlert("Reset App", "Remove all content, settings and the sign-in from this device?", "Reset", "Cancel"))
                await App.Reset();
        }

        /// <summary>
        /// Lets an OtherSettings instance be placed wherever a TableSection is expected; the same
        /// section built in the constructor is always returned.
        /// </summary>
        public static implicit operator Xamarin.Forms.TableSection(OtherSettings settings) => settings.Section;
    }
}
