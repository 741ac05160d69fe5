// Stand-in for the XMLSync sync server, which is the maker's own and can't be had here.
// It answers the two calls XMLSync makes, on 127.0.0.1 only:
//   POST /api/sync/xmlsyncadmin  the AES-encrypted admin password; answers "OK" when it is the password
//   POST /api/sync/xmlsync       a multipart file upload; saves the file in the folder under its name
// Usage: mono SyncServer.exe PORT PASSWORD FOLDER
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace XMLSync {
    internal static class SyncServer {
        //The key that XMLSync's Security class encrypts with
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("XMLSync-Admin-Password-Key-2024!");
        //Maps each byte to one char and back, so a file's bytes survive the text search
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private static void Main(string[] args) {
            string szPassword = args[1], szFolder = args[2];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("SyncServer listening on http://127.0.0.1:{0}/, saving to {1}", args[0], szFolder);
            while (true) {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string answer;
                try {
                    byte[] body;
                    using (MemoryStream ms = new MemoryStream()) {
                        request.InputStream.CopyTo(ms);
                        body = ms.ToArray();
                    }
                    if (request.Url.AbsolutePath == "/api/sync/xmlsyncadmin") {
                        answer = Decrypt(Encoding.UTF8.GetString(body)) == szPassword ? "OK" : "DENIED";
                    } else if (request.Url.AbsolutePath == "/api/sync/xmlsync") {
                        answer = "OK";
                        Console.Write("saved {0}: ", Save(request.ContentType, body, szFolder));
                    } else {
                        context.Response.StatusCode = 404;
                        answer = "NOT FOUND";
                    }
                } catch (Exception e) {
                    context.Response.StatusCode = 400;
                    answer = e.Message;
                }
                Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.AbsolutePath, answer);
                byte[] reply = Encoding.UTF8.GetBytes("\"" + answer + "\"");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        //Body: base64 of the 16-byte IV followed by the AES cipher text
        private static string Decrypt(string szBody) {
            byte[] data = Convert.FromBase64String(szBody);
            using (Aes aes = Aes.Create()) {
                aes.Key = Key;
                aes.IV = data.Take(16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }

        //Writes the first part of a multipart/form-data body to the folder and returns its file name
        private static string Save(string contentType, byte[] body, string szFolder) {
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=", StringComparison.Ordinal) + "boundary=".Length);
            string text = Latin1.GetString(body);
            int start = text.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
            int end = text.IndexOf("\r\n" + boundary, start, StringComparison.Ordinal);
            string name = Path.GetFileName(Regex.Match(text.Substring(0, start), "filename=\"([^\"]+)\"").Groups[1].Value);
            File.WriteAllBytes(Path.Combine(szFolder, name), Latin1.GetBytes(text.Substring(start, end - start)));
            return name;
        }
    }
}
