// Stand-in for the Android.Preferences API (the default shared preferences).
using Android.Content;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences("default_preferences");
    }
}
