/*
 * Checks a runtime permission through the Permissions plugin and returns the resulting status. If
 * the permission is missing, it either asks for it or offers to open the app settings. On iOS, a
 * denied permission is not requested again; an alert offers the settings instead. On other
 * platforms, any status other than granted triggers a request, and a refusal shows a similar
 * alert.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Repertorio
{
    public class UtilsPermission
    {
        public async static Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            bool requestPermission = false;

            if (permissionStatus == PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    var title = $"{permission}";
                    var question = $"Para essa função, a permissão {permission} é necessária.";
                    var positive = "Settings";
                    var negative = "Mais tarde";
                    // Null when there is no application or main page; the alert is then skipped
                    // and the denied status is returned.
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return permissionStatus;

                    var result = await task;
                    if (result)
                        CrossPermissions.Current.OpenAppSettings();

                    return permissionStatus;
                }

                requestPermission = true;
            } 

            if (requestPermission || permissionStatus != PermissionStatus.Granted)
            {

                var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                // If the plugin's result has no entry for this permission, the status from the
                // first check is returned unchanged.
                if (!permissionResults.ContainsKey(permission))
                    return permissionStatus;

                permissionStatus = permissionResults[permission];


                // After a refused request, the new status is returned whichever alert button the
                // user picks.
                if (permissionResults[permission] != PermissionStatus.Granted)
                {
                    permissionStatus = permissionResults[permission];

                    var title = $"{permission} Permissão";
                    var question = $"Para usar essa função, é necessário permitir {permission}.";
                    var positive = "Settings";
                    var negative = "Mais tarde";
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return permissionStatus;

                    var result = await task;
                    if (result)
                        CrossPermissions.Current.OpenAppSettings();

                    return permissionStatus;
                }
            }

            return permissionStatus;
        }
    }
}
