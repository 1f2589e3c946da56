/*
 * Checks and requests runtime permissions through Plugin.Permissions. Require first filters out
 * the permissions that are already granted, then requests the rest on the main thread. For each
 * denied permission it offers to open the app settings and checks the status again afterwards.
 * Permissions that are still denied, or whose prompt was declined, are collected and thrown
 * together as one MissingPermissionException. Disabled or restricted services only produce an
 * alert.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace GalreBex
{
    public static class Permissions
    {

        static TaskCompletionSource<bool> SettingsResumeResult;

        /// <summary>
        /// Returns without prompting when every permission is already granted, because Request does
        /// nothing for an empty array; otherwise it may throw MissingPermissionException.
        /// </summary>
        public static async Task Require( params Permission[] permissions)
        {
            await Request(await GetMissingPermissions(permissions));
        }

        /// <summary>
        /// An empty argument list yields true, since nothing can be missing.
        /// </summary>
        public static async Task<bool> HasPermission(params Permission[] permissions)
        {
            return !(await GetMissingPermissions(permissions)).Any();
        }
        static async Task Request(params Permission[] permissions)
        {
            if (permissions.Any())
            {
                try
                {
                    // The flag stays raised for the whole request and is cleared in the finally
                    // block, even when the exception is thrown.
                    App.SuppressSleepResume = true;
                    var result = await Device.GetResultFromMainThread(() => CrossPermissions.Current.RequestPermissionsAsync(permissions));
                    var missing = new System.Collections.Generic.HashSet<Permission>();

                    foreach (var perm in result)
                    {
                        switch (perm.Value)
                        {
                            case PermissionStatus.Denied:
                                var message = $"{perm.Key.ToString()} permissions were denied, without this permission {AppSettings.AppName} won't work as expected.\n\nWould you like to go to the settings to enable it?";
                                // The prompt returns true for "Go To Settings"; choosing "No"
                                // marks the permission as missing straight away.
                                if (await ApplicationAPI.Interface.DisplayPrompt("Permission Unavailable", message, "Go To Settings", "No"))
                                {
                                    await Device.RunExternalTask(() =>
                                    {
                                        CrossPermissions.Current.OpenAppSettings();
                                    });
                                    // The status is checked again only after the settings task
                                    // finishes, so a permission the user enabled there is not
                                    // reported.
                                    if (await CrossPermissions.Current.CheckPermissionStatusAsync(perm.Key) == PermissionStatus.Denied)
                                    {
                                        missing.Add(perm.Key);
                                    }

                                }
                                else
                                {
                                    missing.Add(perm.Key);

                                }
                                break;
                            // Disabled and Restricted only show an alert, which is not awaited,
                            // and are never added to missing, so they cause no exception; other
                            // statuses fall through without action.
                            case PermissionStatus.Disabled:
                            case PermissionStatus.Restricted:
                                var message2 = $"It seems that the {perm.Key.ToString()} service is disabled.\n\nPlease check your settings and enable it if required.";
                                ApplicationAPI.Interface.DisplayAlert("Feature Disabled", message2, "OK");
                                break;
                        }


                    }
                    // Example: if Camera is denied and the user declines the prompt while Location
                    // is granted, the exception lists only Camera.
                    if (missing.Any())
                    {

                        throw new MissingPermissionException(missing.ToArray());

                    }
                }
                finally
                {
                    App.SuppressSleepResume = false;
                }
            }
        }
        private static void HandleResumeFromSettings(object sender, EventArgs args)
        {
            App.Resuming -= HandleResumeFromSettings;

            SettingsResumeResult.TrySetResult(true);
        }
        /// <summary>
        /// Keeps the input order; any status other than Granted, including Unknown, counts as
        /// missing.
        /// </summary>
        static async Task<Permission[]> GetMissingPermissions(params Permission[] permissions)
        {
            var result = new System.Collections.Generic.List<Permission>();
            foreach (var permission in permissions)
            {
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(permission) != PermissionStatus.Granted)
                {

                    result.Add(permission);
                }
            }
            return result.ToArray();
        }

    }
    /// <summary>
    /// Carries the permissions that were not granted and overrides Message with a readable list of
    /// them.
    /// </summary>
    public class MissingPermissionException : Exception
    {
        private Permission[] MissingPermissions;

        public override string Message
        {
            get
            {
                return _Message;
            }
        }

        string _Message = "";

        public MissingPermissionException(params Permission[] missingPermissions): base()
        {
            MissingPermissions = missingPermissions;
            _Message = BuildMessage(missingPermissions);
        }


        /// <summary>
        /// Example: missing Camera and Location give the heading followed by "\n\t- Camera\n\t-
        /// Location".
        /// </summary>
        private string BuildMessage(Permission[] missingPermissions)
        {
            var message = "User has not granted the following permissions: ";

            foreach ( var permission in missingPermissions )
            {
                message += "\n\t- " + permission.ToString();
            }
            return message;
        }

    }

}
