// Stand-in for the level server the level editor (LE_CS) talks to: sign-in, the config versions,
// the level list, level upload and file download, on 127.0.0.1. It keeps what was pushed (level
// data and snapshot as files, the author, time and md5 of each level); a push made against an
// older author/time than the server's is refused with the server's ones, as the editor expects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Servers
{
    public class LevelServer
    {
        public class Level
        {
            public int Version, Id, ModifyTime;
            public string User, Md5, ConfFileId, ThumbnailFileId;
        }

        static LevelServer _server;
        public static LevelServer Current => _server;
        public static string Start(int port) { Stop(); _server = new LevelServer(port); return _server.Url; }
        public static void Stop() { if (_server == null) return; try { _server._listener.Close(); } catch (ObjectDisposedException) { } _server = null; }

        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, string> _users = new Dictionary<string, string>();
        readonly SortedDictionary<int, (bool locked, bool visible)> _versions = new SortedDictionary<int, (bool, bool)>();
        readonly Dictionary<(int, int), Level> _levels = new Dictionary<(int, int), Level>();
        readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        int _lastTime;

        public string Url { get; }

        LevelServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>A designer who may sign in.</summary>
        public void AddUser(string name, string password) { lock (this) _users[name] = password; }

        /// <summary>A config version the editor is offered (pushing to a version also adds it).</summary>
        public void AddVersion(int version, bool locked = false, bool visible = true) { lock (this) _versions[version] = (locked, visible); }

        public Level GetLevel(int version, int level) { lock (this) return _levels.TryGetValue((version, level), out var l) ? l : null; }

        public byte[] GetFile(string id) { lock (this) return _files.TryGetValue(id ?? "", out var f) ? f : null; }

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext c;
                try { c = _listener.GetContext(); } catch (Exception) { return; }
                var body = new MemoryStream();
                c.Request.InputStream.CopyTo(body);
                int status = 200;
                byte[] answer;
                try { lock (this) answer = Answer(c.Request, body.ToArray(), ref status); }
                catch (Exception e) { status = 500; answer = Encoding.UTF8.GetBytes(e.Message); }
                c.Response.StatusCode = status;
                c.Response.ContentLength64 = answer.Length;
                c.Response.OutputStream.Write(answer, 0, answer.Length);
                c.Response.Close();
            }
        }

        byte[] Answer(HttpListenerRequest req, byte[] body, ref int status)
        {
            var form = ReadForm(req.ContentType, body);
            string F(string name) => form.TryGetValue(name, out var v) ? Encoding.UTF8.GetString(v) : null;
            int I(string name) => int.TryParse(F(name), out var v) ? v : 0;
            switch (req.Url.AbsolutePath.Trim('/'))
            {
                case "auth":
                {
                    var auth = req.Headers["Authorization"] ?? "";
                    var pair = auth.StartsWith("Basic ") ? Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6))) : ":";
                    int colon = pair.IndexOf(':');
                    string user = pair.Substring(0, Math.Max(0, colon)), password = pair.Substring(colon + 1);
                    if (user != F("user") || !_users.TryGetValue(user, out var known) || known != password)
                    {
                        status = 401;
                        return Encoding.UTF8.GetBytes("Unauthorized");
                    }
                    return Ok(new JsonObject { ["user"] = user });
                }
                case "level/list_config":
                    return Ok(new JsonArray(_versions.Select(v => (JsonNode)new JsonObject
                    {
                        ["confVersion"] = v.Key, ["lock"] = v.Value.locked ? 1 : 0, ["visible"] = v.Value.visible ? 1 : 0
                    }).ToArray()));
                case "level/list_level":
                {
                    int version = I("confVersion"), level = I("level");
                    return Ok(new JsonArray(_levels.Values.Where(l => l.Version == version && (level <= 0 || l.Id == level)).OrderBy(l => l.Id)
                        .Select(l => (JsonNode)new JsonObject
                        {
                            ["level"] = l.Id, ["modifyTime"] = l.ModifyTime, ["md5"] = l.Md5, ["user"] = l.User,
                            ["confFiledId"] = l.ConfFileId, ["thumbnailFileId"] = l.ThumbnailFileId
                        }).ToArray()));
                }
                case "level/config_upload":
                {
                    int version = I("confVersion"), id = I("level");
                    if (version <= 0 || id <= 0 || !form.ContainsKey("levelconfig")) return Encoding.UTF8.GetBytes("{\"ret\":1}");
                    if (!_versions.ContainsKey(version)) _versions[version] = (false, true);
                    _levels.TryGetValue((version, id), out var old);
                    if (old != null && (old.User != F("lastAuthor") || old.ModifyTime != I("lastTime")))
                        return Ok(new JsonObject { ["status"] = "Refuse", ["lastAuthor"] = old.User, ["lastTime"] = old.ModifyTime });
                    var level = new Level
                    {
                        Version = version, Id = id, User = F("user") ?? "",
                        ModifyTime = _lastTime = Math.Max(_lastTime + 1, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds()),
                        Md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(form["levelconfig"])))).ToLowerInvariant(),
                        ConfFileId = Keep(form["levelconfig"]),
                        ThumbnailFileId = Keep(form.TryGetValue("thumbnail", out var thumb) ? thumb : new byte[0])
                    };
                    _levels[(version, id)] = level;
                    return Ok(new JsonObject { ["status"] = "OK", ["lastAuthor"] = level.User, ["lastTime"] = level.ModifyTime });
                }
                case "level/config_download":
                {
                    if (_files.TryGetValue(F("id") ?? "", out var file)) return file;
                    status = 404;
                    return Encoding.UTF8.GetBytes("No such file");
                }
            }
            status = 404;
            return Encoding.UTF8.GetBytes("Not found");
        }

        string Keep(byte[] data)
        {
            string id = Guid.NewGuid().ToString("N");
            _files[id] = data;
            return id;
        }

        static byte[] Ok(JsonNode content) => Encoding.UTF8.GetBytes(new JsonObject { ["ret"] = 0, ["content"] = content }.ToJsonString());

        // Fields of an url-encoded or multipart/form-data body, as bytes.
        static Dictionary<string, byte[]> ReadForm(string contentType, byte[] body)
        {
            var form = new Dictionary<string, byte[]>();
            contentType ??= "";
            int b = contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (b < 0)
            {
                foreach (var pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' ');
                    form[key] = Encoding.UTF8.GetBytes(eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')));
                }
                return form;
            }
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"', ' '));
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length + 2;
                int next = IndexOf(body, delimiter, start);
                if (next < 0) break;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                string head = Encoding.UTF8.GetString(body, start, headEnd - start);
                int n = head.IndexOf("name=\"", StringComparison.Ordinal) + 6;
                string name = head.Substring(n, head.IndexOf('"', n) - n);
                form[name] = body.Skip(headEnd + 4).Take(next - 2 - (headEnd + 4)).ToArray();
                pos = next;
            }
            return form;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
