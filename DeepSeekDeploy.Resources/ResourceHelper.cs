using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DeepSeekDeploy.Resources
{
    public static class ResourceHelper
    {
        /// <summary>
        /// 读取程序集内嵌的文本文件: the manifest resource named fileName or ending in "." + fileName.
        /// </summary>
        public static string GetTxtFile(string fileName, Assembly assembly)
        {
            // The first listed name that equals fileName or ends with it wins. Embedded files with
            // the same name in different folders therefore cannot be told apart.
            string name = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == fileName || n.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase))
                ?? throw new FileNotFoundException("内嵌资源不存在", fileName);
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
