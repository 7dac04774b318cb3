// Stand-in for the Android layout pass: sizes and draws the windows of the top activity when the UI thread is idle.
using System.Linq;
using Android.App;

namespace Android.Host
{
    internal static class LayoutPass
    {
        /// <summary>
        /// The screen: a landscape tablet, one pixel per dp.
        /// </summary>
        internal const int Width = 1280;
        internal const int Height = 800;

        internal static void Run()
        {
            var top = Activities.Top;
            if (top == null)
            {
                return;
            }

            top.Window.Content.Layout(Width, Height);
            foreach (var dialog in Activities.Showing.Where(d => d.Owner == null || d.Owner == top).ToList())
            {
                dialog.Window.Content.Layout(Width, Height);
            }
        }
    }
}
