// Replaces Utils.FormContextBitmapScope.RegisterTextFile (file helpers): try to read a file's bytes; only this member.
using System;
using System.IO;

namespace Utils
{
    public static partial class FormContextBitmapScope
    {
        /// <summary>
        /// Reads all bytes of the file into data; false (data left as it was) when the file is
        /// missing or cannot be read.
        /// </summary>
        public static bool RegisterTextFile(string path, ref byte[] data)
        {
            try
            {
                if (!File.Exists(path))
                    return false;
                data = File.ReadAllBytes(path);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
