// Stand-in for the Xamarin.Essentials API the app uses (Preferences kept in a file, Platform, camera Permissions, always granted).
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    /// <summary>
    /// Values live in the app's data folder, shared_prefs/essentials.xml.
    /// </summary>
    public static class Preferences
    {
        public static string Get(string key, string defaultValue)
        {
            var file = PreferenceFile.Get("essentials");
            lock (file)
            {
                return file.Values.TryGetValue(key, out var value) ? value : defaultValue;
            }
        }
    }

    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public static class Permissions
    {
        /// <summary>
        /// Both methods report Granted in this stub. In Xamarin.Essentials they return the
        /// platform's actual permission status, and RequestAsync may prompt the user.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }
    }
}
