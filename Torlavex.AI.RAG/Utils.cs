using System;

namespace Torlavex.AI.RAG
{
    public static class Utils
    {
        /// <summary>
        /// 向量转为 sqlite-vec 的 BLOB（float32，小端）
        /// </summary>
        public static byte[] ToBlob(float[] vector)
        {
            var blob = new byte[vector.Length * sizeof(float)];
            for (int i = 0; i < vector.Length; i++)
            {
                byte[] b = BitConverter.GetBytes(vector[i]);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(b); }
                Buffer.BlockCopy(b, 0, blob, i * sizeof(float), sizeof(float));
            }
            return blob;
        }
    }
}
