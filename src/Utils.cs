using System.IO;
using System.Windows.Media.Imaging;

namespace POCPCLauncher
{
    public static class Utils
    {
        public static BitmapImage ConvertByteArrayToBitmapImage(byte[] data)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(data))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}
