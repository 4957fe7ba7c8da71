// Stand-in for Plugin.Permissions (not served here). Storage is Granted when the storage folder
// (the app's cache folder, which the host sets) can be written, else Denied. Only the calls the
// app makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        /// <summary>
        /// The folder whose writability decides Storage.
        /// </summary>
        public static string PastaArmazenamento = Path.GetTempPath();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Estado(permission));
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// No prompt is shown; each status is only checked again, so a Denied storage stays Denied.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var resultado = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                resultado[permission] = Estado(permission);
            }
            return Task.FromResult(resultado);
        }

        /// <summary>
        /// Opens no settings page and always returns false, while the plugin opens the app's
        /// settings.
        /// </summary>
        public bool OpenAppSettings()
        {
            return false;
        }

        static PermissionStatus Estado(Permission permission)
        {
            if (permission != Permission.Storage)
            {
                return PermissionStatus.Granted;
            }
            try
            {
                Directory.CreateDirectory(PastaArmazenamento);
                var teste = Path.Combine(PastaArmazenamento, ".permissao");
                File.WriteAllText(teste, "");
                File.Delete(teste);
                return PermissionStatus.Granted;
            }
            catch (Exception)
            {
                return PermissionStatus.Denied;
            }
        }
    }
}
