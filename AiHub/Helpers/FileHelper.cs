using System.IO;
using System.Linq;

namespace AiHub.Helpers;

public static class FileHelper
{
    /// <summary>
    /// 获取目录大小（字节，包含子目录）。A missing folder throws.
    /// </summary>
    public static long GetDirectorySize(string dir)
    {
        // Sums every file in all subfolders. A folder that can't be accessed throws.
        return new DirectoryInfo(dir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(p => p.Length);
    }
}
