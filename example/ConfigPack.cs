// Packs the config sheets kept readable in src/StreamingAssets into the config<group>.dat that
// GameConfig.DoLoad/GetConfig read: per sheet a name-length byte, the UTF-8 name, an Int32
// little-endian length and the LZF-compressed JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using QuabeRex.Utils;

namespace Example
{
    public static class ConfigPack
    {
        /// <summary>The repo's src/StreamingAssets, found upwards from the program's folder (or from this source file).</summary>
        public static string DataFolder() => Find(AppContext.BaseDirectory) ?? Find(SourceFile()) ??
            throw new DirectoryNotFoundException("src/StreamingAssets/config not found above " + AppContext.BaseDirectory);

        static string SourceFile([CallerFilePath] string path = "") => path;
        static string Find(string from)
        {
            for (var d = new DirectoryInfo(from); d != null; d = d.Parent)
            {
                string p = Path.Combine(d.FullName, "src", "StreamingAssets");
                if (Directory.Exists(Path.Combine(p, "config"))) return p;
            }
            return null;
        }

        /// <summary>The sheets: config/&lt;sheet&gt;.json each, and from levels*.json the "levels" sheet
        /// ({"levels": [...]}) and every other top-level key (seeds_&lt;level&gt;) as a sheet of its own.</summary>
        public static SortedDictionary<string, string> Sheets(string dataFolder)
        {
            var sheets = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string f in Directory.GetFiles(Path.Combine(dataFolder, "config"), "*.json"))
                sheets[Path.GetFileNameWithoutExtension(f)] = File.ReadAllText(f);
            foreach (string f in Directory.GetFiles(dataFolder, "levels*.json"))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(f));
                foreach (var p in doc.RootElement.EnumerateObject())
                    sheets[p.Name] = p.Name == "levels" ? "{\"levels\":" + p.Value.GetRawText() + "}" : p.Value.GetRawText();
            }
            return sheets;
        }

        public static byte[] Pack(IEnumerable<KeyValuePair<string, string>> sheets)
        {
            var ms = new MemoryStream();
            var lzf = new LZF();
            foreach (var s in sheets)
            {
                byte[] name = Encoding.UTF8.GetBytes(s.Key), json = Encoding.UTF8.GetBytes(s.Value);
                byte[] packed = lzf.CompressBytes(json, json.Length);
                ms.WriteByte((byte)name.Length);
                ms.Write(name);
                ms.Write(BitConverter.GetBytes(packed.Length));
                ms.Write(packed);
            }
            return ms.ToArray();
        }

        /// <summary>Writes &lt;streamingAssets&gt;/config&lt;group&gt;.dat from the repo's sheets; returns its path.</summary>
        public static string PackInto(string streamingAssets, int group = 0, string dataFolder = null)
        {
            Directory.CreateDirectory(streamingAssets);
            string file = Path.Combine(streamingAssets, "config" + group + ".dat");
            File.WriteAllBytes(file, Pack(Sheets(dataFolder ?? DataFolder())));
            return file;
        }
    }
}
