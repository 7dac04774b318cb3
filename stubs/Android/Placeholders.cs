// Stand-in for namespaces the app imports but does not use: Android.Telephony, Plugin.Permissions, ZXing.Mobile.
namespace Android.Telephony
{
    internal static class Placeholder
    {
    }
}

namespace Plugin.Permissions
{
    internal static class Placeholder
    {
    }
}

namespace ZXing.Mobile
{
    internal static class Placeholder
    {
    }
}
