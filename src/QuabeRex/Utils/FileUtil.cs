using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuabeRex.Utils
{
    /// <summary>File helpers that answer null or false (with a log line) instead of throwing.</summary>
    public static class FileUtil
    {
        public static readonly UTF8Encoding utf8NoBOM = new UTF8Encoding(false);

        /// <summary>The file's bytes, or null when it is missing or unreadable.</summary>
        public static byte[] ReadAllBytes(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            catch (Exception e)
            {
                Debug.LogWarning("FileUtil.ReadAllBytes(" + path + "): " + e.Message);
                return null;
            }
        }

        /// <summary>The file's text (UTF-8, a BOM is skipped), or null when it is missing or unreadable.</summary>
        public static string ReadAllText(string path)
        {
            byte[] bytes = ReadAllBytes(path);
            return bytes == null ? null : new StreamReader(new MemoryStream(bytes), utf8NoBOM, true).ReadToEnd();
        }

        /// <summary>Writes the file, creating its folder; false when that fails.</summary>
        public static bool WriteAllBytes(string path, byte[] bytes)
        {
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllBytes(path, bytes ?? new byte[0]);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("FileUtil.WriteAllBytes(" + path + "): " + e.Message);
                return false;
            }
        }

        /// <summary>Writes the text in the given encoding (UTF-8 without BOM when null).</summary>
        public static bool WriteAllText(string path, string text, Encoding encoding = null)
        {
            return WriteAllBytes(path, StringToByteArr(text, encoding));
        }

        public static byte[] StringToByteArr(string text, Encoding encoding = null)
        {
            return (encoding ?? utf8NoBOM).GetBytes(text ?? string.Empty);
        }

        /// <summary>Gives a file a new name in its own folder, replacing any file of that name.</summary>
        public static void RenameFile(string path, string newName)
        {
            string target = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, newName);
            if (File.Exists(target)) File.Delete(target);
            File.Move(path, target);
        }

        /// <summary>Copies the files matching the pattern into the target folder (created when missing).</summary>
        public static void CopyDirectory(string from, string to, string pattern, bool overwrite, bool recursive)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, pattern))
            {
                string target = Path.Combine(to, Path.GetFileName(file));
                if (overwrite || !File.Exists(target)) File.Copy(file, target, true);
            }
            if (!recursive) return;
            foreach (string dir in Directory.GetDirectories(from))
            {
                CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)), pattern, overwrite, true);
            }
        }
    }
}
