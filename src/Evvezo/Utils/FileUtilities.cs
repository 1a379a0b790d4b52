using System.IO;
using UnityEngine;

namespace Evvezo.Utils
{
    public static class FileUtilities
    {
        public static string GetWritablePath(string relativePath)
        {
            return Application.persistentDataPath + "/" + relativePath;
        }

        public static bool IsFileExist(string path, bool isAbsolutePath)
        {
            return File.Exists(isAbsolutePath ? path : GetWritablePath(path));
        }

        /// <summary>
        /// Runs on a worker thread: plain file IO only, no engine API.
        /// </summary>
        public static void SaveFileOtherThread(byte[] bytes, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }
    }
}
