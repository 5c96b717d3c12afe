/*
 * Permission checks built on CrossPermissions. CheckPermissions requests a permission that is not
 * yet granted and, if a request ends with a status other than Granted, shows an alert offering to
 * open the app settings and returns false. CheckPermissionsStatus only reads the current status
 * and never prompts. Alerts go through Application.Current.MainPage.
 */
using System;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;
using GartaVan.Services;
using GartaVan.Model;

namespace GartaVan.Helpers
{
    public static class GeolocationUtils
    {
        public static async Task<bool> CheckPermissions(Permission permission)
        {
            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            var askingStatus = false;
            // Denied takes the branch below; any other status that is not Granted goes straight to
            // the request further down.
            if (permissionStatus == PermissionStatus.Denied)
            {
                if (Device.OS == TargetPlatform.iOS)
                {
                    var permissionStatuses =
                        await CrossPermissions.Current.RequestPermissionsAsync(permission);

                    // The status is replaced only when the result holds this permission; otherwise
                    // the earlier Denied value stands.
                    if (permissionStatuses.ContainsKey(permission))
                        permissionStatus = permissionStatuses[permission];

                    if (permissionStatus == PermissionStatus.Denied)
                    {
                        var title = $"{permission} Permission";
                        var question = $"To use this book a taxi the {permission} permission is required. Please go into Settings and turn on {permission} for the app.";
                        var positive = "Settings";
                        var negative = "Maybe Later";
                        var askSetting = false;

                        // The alert is queued on the main thread and not awaited, so false is
                        // returned at once, before the user answers; tapping Settings later opens
                        // the app settings.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var settingResult = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                            if (settingResult == null)
                                askSetting = false;
                            else
                            {
                                askSetting = true;
                                var val = await settingResult;
                                if (val)
                                    CrossPermissions.Current.OpenAppSettings();
                            }
                        });
                        return false;
                    }
                }

                // Reached on other platforms, or on iOS when the first request changed the status,
                // and forces a second request below even if the status is now Granted.
                askingStatus = true;
            }

            var result = true;
            if (askingStatus || permissionStatus != PermissionStatus.Granted)
            {
                var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                // If the results hold no entry for the permission, result stays true.
                if (permissionResults.ContainsKey(permission) && permissionResults[permission] != PermissionStatus.Granted)
                {
                    var title = $"{permission} Permission";
                    var question = $"To use the book a taxi the {permission} permission is required.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    // Unlike the iOS branch, this alert is awaited; with no application or main
                    // page the method returns false without asking.
                    var settingResult = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (settingResult == null)
                        return false;
                    var val = await settingResult;
                    if (val)
                        CrossPermissions.Current.OpenAppSettings();
                    result = false;
                }
            }

            return result;
        }

        public static async Task<bool> CheckPermissionsStatus(Permission permission)
        {
            var authStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (authStatus != PermissionStatus.Granted)
                return false;

            return true;
        }
    }
}
