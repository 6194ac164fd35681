using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace AiHub
{
    /// <summary>
    /// Helpers shared by the download code for naming saved files and finding where to put them.
    /// </summary>
    internal static class DownloadCommonHelper
    {
        /// <summary>
        ///   <para>
        ///    הסר/ודא תווים לא חוקיים בשם הקובץ
        ///   </para>
        /// </summary>
        public static string SanitizeFileName(string fileName)
        {
            // Null and empty input come back unchanged rather than becoming "file".
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            var invalidChars = Path.GetInvalidFileNameChars();
            // Builds one character class of every invalid file-name character, so a run of them
            // like "a<>b" becomes a single dash, giving "a-b".
            string invalidRegStr = @$"[{string.Join(string.Empty, invalidChars.Select(c => Regex.Escape(c.ToString())))}]+";

            string safeFileName = Regex.Replace(fileName, invalidRegStr, "-");
            // Dashes at either end are trimmed, so a name made only of invalid characters ends up
            // empty and falls back to "file".
            safeFileName = safeFileName.Trim('-');

            if (safeFileName.Length == 0)
                safeFileName = "file";

            return safeFileName;
        }


        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] 
        Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        private static readonly Guid DownloadsGuid = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        /// <summary>
        /// 获取下载文件夹路径
        /// </summary>
        public static string GetDownloadsPath()
        {
            // Known-folder lookup needs major version 6 or later.
            if (Environment.OSVersion.Version.Major < 6)
                throw new NotSupportedException("This method requires Windows Vista or higher.");

            IntPtr pPath = IntPtr.Zero;
            try
            {
                // Any non-negative HRESULT counts as success; the returned path buffer is owned by
                // the caller.
                int result = SHGetKnownFolderPath(DownloadsGuid, 0, IntPtr.Zero, out pPath);
                if (result >= 0)
                {
                    return Marshal.PtrToStringAuto(pPath);
                }
                throw new IOException("Unable to get download path, HRESULT: 0x" + result.ToString("X8"));
            }
            finally
            {
                if (pPath != IntPtr.Zero)
                {
                    // The shell allocates the path with the COM task allocator, so it must be
                    // freed with it even when the call fails.
                    Marshal.FreeCoTaskMem(pPath);
                }
            }
        }
    }
}
