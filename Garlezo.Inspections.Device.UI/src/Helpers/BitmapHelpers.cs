using System.IO;
using Android.Graphics;

namespace Garlezo.Inspections.Device.UI.Helpers
{
    /// <summary>
    /// Turns an image file, such as a camera photo, into the bytes stored for a photo or its
    /// thumbnail.
    /// </summary>
    public static class BitmapHelpers
    {
        /// <summary>
        /// Compresses the image at its own size.
        /// </summary>
        public static byte[] ImageToByteArray(string path, Bitmap.CompressFormat format, int quality)
        {
            return ImageToByteArray(BitmapFactory.DecodeFile(path), format, quality);
        }

        /// <summary>
        /// Scales the image to width by height before compressing it.
        /// </summary>
        public static byte[] ImageToByteArray(string path, Bitmap.CompressFormat format, int quality, int width, int height)
        {
            var bitmap = BitmapFactory.DecodeFile(path);

            return ImageToByteArray(Bitmap.CreateScaledBitmap(bitmap, width, height, true), format, quality);
        }

        private static byte[] ImageToByteArray(Bitmap bitmap, Bitmap.CompressFormat format, int quality)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(format, quality, stream);

                return stream.ToArray();
            }
        }
    }
}
