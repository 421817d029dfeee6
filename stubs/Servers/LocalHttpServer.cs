// Stand-in for the game's remote servers: a plain HTTP service on 127.0.0.1 that the example or a
// test starts; each server below answers its own requests through Answer (or AnswerBytes); a
// FileNotFoundException answers 404, any other exception 500.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Servers
{
    public abstract class LocalHttpServer
    {
        HttpListener _listener;
        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        public void Open(int port)
        {
            Close();
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            var l = _listener;
            new Thread(() => Loop(l)) { IsBackground = true }.Start();
        }

        public void Close()
        {
            if (_listener == null) return;
            try { _listener.Close(); } catch (ObjectDisposedException) { }
            _listener = null;
        }

        void Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext c;
                try { c = l.GetContext(); } catch (Exception) { return; }
                string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] bytes;
                int status = 200;
                try { lock (this) bytes = AnswerBytes(c.Request.Url.AbsolutePath.Trim('/'), c.Request.QueryString, body, c.Request.Headers["sign"]); }
                catch (Exception e) { status = e is FileNotFoundException ? 404 : 500; bytes = Encoding.UTF8.GetBytes(e.Message); }
                c.Response.StatusCode = status;
                c.Response.ContentLength64 = bytes.Length;
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }

        /// <summary>Answers one request: path without slashes, query, body text and sign header.</summary>
        protected abstract string Answer(string path, System.Collections.Specialized.NameValueCollection query, string body, string sign);

        /// <summary>The answer's bytes: Answer's text in UTF-8 unless a server answers a file; a missing
        /// one (FileNotFoundException) is answered 404.</summary>
        protected virtual byte[] AnswerBytes(string path, System.Collections.Specialized.NameValueCollection query, string body, string sign) =>
            Encoding.UTF8.GetBytes(Answer(path, query, body, sign) ?? "");

        /// <summary>The md5 a request is signed with: hex of md5(body + key).</summary>
        public static string Md5(string text)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
