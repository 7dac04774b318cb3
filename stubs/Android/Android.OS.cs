// Stand-in for the Android.OS API (Bundle, Build, IBinder). No Environment here: callers mean System.Environment.
namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public static class Build
    {
        /// <summary>
        /// The device serial, from the DEVICE_SERIAL setting (environment variable).
        /// </summary>
        public static string Serial => System.Environment.GetEnvironmentVariable("DEVICE_SERIAL") ?? "STANDIN0001";
    }

    public interface IBinder
    {
    }
}
