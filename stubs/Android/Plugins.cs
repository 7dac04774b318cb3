// Stand-in for the device plug-ins the app uses: AndroidHUD (progress overlay), Plugin.Media (camera), Plugin.CurrentActivity.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.Media.Abstractions;

namespace AndroidHUD
{
    /// <summary>
    /// Imitates three device plug-ins: the overlay only keeps its text, the camera returns an
    /// existing file, and activity tracking does nothing.
    /// </summary>
    public enum MaskType
    {
        Clear,
        Black
    }

    /// <summary>
    /// Keeps the text of the overlay on screen (null when none) for the host to show.
    /// </summary>
    public class AndHUD
    {
        private readonly object gate = new object();
        private string text;
        private Timer timer;

        public static AndHUD Shared { get; } = new AndHUD();

        internal string Text
        {
            get { lock (gate) return text; }
        }

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black)
        {
            // Only records the status, ignoring context, progress and mask; the real AndHUD draws
            // an overlay on the activity.
            Set(status ?? string.Empty, null);
        }

        /// <summary>
        /// The error shows until the timeout passes.
        /// </summary>
        public void ShowError(Context context, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null)
        {
            Set("error: " + status, timeout);
        }

        public void Dismiss(Context context = null)
        {
            Set(null, null);
        }

        private void Set(string value, TimeSpan? timeout)
        {
            lock (gate)
            {
                timer?.Dispose();
                timer = null;
                text = value;
                if (timeout.HasValue)
                {
                    timer = new Timer(_ => Set(null, null), null, timeout.Value, Timeout.InfiniteTimeSpan);
                }
            }
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camera();

        /// <summary>
        /// The camera "takes" the image file named by the CAMERA_IMAGE setting (environment
        /// variable); with none set, or no such file, the photo is cancelled (null).
        /// </summary>
        private sealed class Camera : IMedia
        {
            public bool IsCameraAvailable => true;

            public bool IsTakePhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                // Ignores the options, unlike Plugin.Media, which saves a newly taken photo under
                // the given directory and name.
                var path = Environment.GetEnvironmentVariable("CAMERA_IMAGE");
                return Task.FromResult(!string.IsNullOrEmpty(path) && File.Exists(path) ? new MediaFile(path) : null);
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new Tracker();

        private sealed class Tracker : ICurrentActivity
        {
            public void Init(Activity activity, Bundle bundle)
            {
            }
        }
    }
}
