// Replacement for the larger program's Win32FUtils library (long-path file and folder helpers
// over the Win32 API), written over System.IO. Paths may carry the \\?\ long-path prefix and
// backslashes; results keep the caller's form (prefix and separator) so its path parsers work.
using System;
using System.IO;

namespace Win32FUtils
{
    public class Win32FolderAndFiles
    {
        const string LongPathPrefix = @"\\?\";

        /// <summary>The path as System.IO takes it on this machine.</summary>
        static string ToNative(string path)
        {
            if (path.StartsWith(LongPathPrefix))
            {
                path = path.Substring(LongPathPrefix.Length);
            }
            if (Path.DirectorySeparatorChar != '\\')
            {
                path = path.Replace('\\', Path.DirectorySeparatorChar);
            }
            return path;
        }

        /// <summary>The entry's name joined to the folder as the caller wrote the folder.</summary>
        static string Join(string folder, string name)
        {
            char sep = folder.IndexOf('\\') >= 0 ? '\\' : Path.DirectorySeparatorChar;
            return folder.EndsWith("\\") || folder.EndsWith("/") ? folder + name : folder + sep + name;
        }

        /// <summary>True if a file or folder exists at the path.</summary>
        public bool Exists(string path)
        {
            string native = ToNative(path);
            return File.Exists(native) || Directory.Exists(native);
        }

        public bool FolderExists(string path)
        {
            return path != null && Directory.Exists(ToNative(path));
        }

        public void CreateFolder(string path)
        {
            Directory.CreateDirectory(ToNative(path));
        }

        public void MoveAFile(string source, string destination)
        {
            File.Move(ToNative(source), ToNative(destination));
        }

        /// <summary>The full paths of the folder's sub-folders.</summary>
        public string[] GetDirectories(string folder)
        {
            string[] names = Directory.GetDirectories(ToNative(folder));
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = Join(folder, Path.GetFileName(names[i]));
            }
            return names;
        }

        /// <summary>The full paths of the folder's files that match the wildcard.</summary>
        public string[] GetFiles(string folder, string wildcard)
        {
            string[] names = Directory.GetFiles(ToNative(folder), wildcard);
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = Join(folder, Path.GetFileName(names[i]));
            }
            return names;
        }
    }
}
