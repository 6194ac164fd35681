using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Modules.Tools
{
    /// <summary>
    /// Builders for BitmapImage from a URI, Base64 text or raw bytes.
    /// </summary>
    public static class ImageUtils
    {
        ///<summary>
        ///获取网络路径或绝对路径的图片
        ///</summary>
        public static BitmapImage GetBitImageSource(string path)
        {
            // Any bad path or URI format gives null instead of an exception.
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(path);
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        #region Base64转图片
        /// <summary>
        /// base64编码字符串转图片
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns></returns>
        public static BitmapImage Base64ToBitmapImage(string base64String)
        {
            // Invalid Base64 throws here; this method catches nothing.
            byte[] bytes = Convert.FromBase64String(base64String);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                // OnLoad decodes everything before the using block disposes the stream; without it
                // the image would read from a closed stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad; // 立即加载图片  
                bitmapImage.EndInit();
                bitmapImage.Freeze(); // 使图片可跨线程访问  
                return bitmapImage;
            }
        }
        #endregion

        /// <summary>
        /// 将字节数组转换为图像源对象
        /// </summary>
        /// <param name="imgData"></param>
        /// <returns></returns>
        public static ImageSource BytesToImageSource(byte[] imgData)
        {
            try
            {
                // No OnLoad and no Freeze: the stream stays referenced, decoding may be deferred,
                // and the image can only be used on the creating thread.
                BitmapImage bitImg = new BitmapImage();
                MemoryStream ms = new MemoryStream(imgData);
                bitImg.BeginInit();
                bitImg.StreamSource = ms;
                bitImg.EndInit();
                return bitImg;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
