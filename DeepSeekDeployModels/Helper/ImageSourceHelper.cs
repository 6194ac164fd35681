using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DeepSeekDeployModels.Helper
{
    public static class ImageSourceHelper
    {
        /// <summary>
        /// 由路径（pack URI 或文件）加载图片
        /// </summary>
        public static ImageSource GetBitImageSource(string path)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            // OnLoad reads the whole image during EndInit, so the file is not held open
            // afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            // Frozen, so the image can be used from threads other than the one that loaded it.
            image.Freeze();
            return image;
        }
    }
}
