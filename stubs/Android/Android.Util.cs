// Stand-in for the Android.Util API (Log, DisplayMetrics). Log lines go to standard error.
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// One pixel per dp.
        /// </summary>
        public float Density => 1f;
    }
}
