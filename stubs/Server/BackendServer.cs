// Replacement for the MagicLens backend (authentication, deployment, user files, session upload, experience scenes),
// which no registry serves: HTTP on 127.0.0.1, its data in plain files in a folder. Sign-in is a plain stand-in: the
// users, their SHA-512 password hashes and their rights come only from users.json in that folder.
//   users.json                                  [{"id","userId","passwordHash","firstName","lastName","customerId","userRights"}]
//   channels/<Release|Test|Internal>/release.json  {"releaseId","name","versionApplication","versionContent","pathApplication","changelogs"}
//   channels/<channel>/content/...              the release's content files (their names and MD5 are listed)
//   userfiles/<userId>/...                      the user's files (the top folder is the user's)
//   sessions/<userId>/<experienceId>/...        uploaded sessions
//   scenes/<experienceId>.json                  the experience's scenes [{"id","sceneRef","views"}]
// The content zip (/public/content.zip) is the Release channel's content.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace MagicLens.Server
{
    public sealed class BackendServer : IDisposable
    {
        private static readonly string[] Channels = { "Release", "Test", "Internal" };
        private static readonly string[] ChannelActions = { "getActiveRelease", "getActiveTestRelease", "getActiveInternalRelease" };

        private const string LoginPage = @"<!DOCTYPE html>
<html><head><meta charset=""utf-8""><title>MagicLens login</title></head><body>
<form id=""login""><input id=""user"" placeholder=""User""><input id=""password"" type=""password"" placeholder=""Password""><button>Log in</button></form>
<script>
var token = '';
function getToken() { return token; }
document.getElementById('login').onsubmit = async function (e) {
  e.preventDefault();
  var hash = await crypto.subtle.digest('SHA-512', new TextEncoder().encode(document.getElementById('password').value));
  var password = Array.from(new Uint8Array(hash)).map(function (b) { return b.toString(16).padStart(2, '0'); }).join('');
  var reply = await fetch('token', { method: 'POST', body: JSON.stringify({ userId: document.getElementById('user').value, password: password, deviceId: 'web' }) });
  token = (await reply.json()).token || '';
};
</script></body></html>";

        private readonly HttpListener listener = new HttpListener();
        private readonly WebToken tokens = new WebToken();
        private readonly TextWriter log;
        private readonly object writeLock = new object();

        private BackendServer(string dataFolder, int port, TextWriter log)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            BaseUrl = "http://127.0.0.1:" + port;
            this.log = log;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The server's address, serviceLocation for the app (no trailing "/").</summary>
        public string BaseUrl { get; }

        public string DataFolder { get; }

        /// <summary>Milliseconds each answer waits before it is sent.</summary>
        public int Delay { get; set; }

        /// <summary>Serves the data folder on 127.0.0.1 at the port; port 0 picks a free one.</summary>
        public static BackendServer Start(string dataFolder, int port, TextWriter log = null)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new BackendServer(dataFolder, port, log ?? TextWriter.Null);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            int status;
            try
            {
                await Task.Delay(Delay);
                status = Route(request.HttpMethod, path.Split('/'), request, context.Response);
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                status = 0;
            }
            catch (Exception e)
            {
                status = Json(context.Response, 500, new { code = 5, msg = e.GetType().Name + ": " + e.Message });
            }
            lock (log)
            {
                log.WriteLine(request.HttpMethod + " /" + path + " " + (status == 0 ? "aborted" : status.ToString()));
                log.Flush();
            }
            try
            {
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
            }
        }

        private int Route(string method, string[] parts, HttpListenerRequest request, HttpListenerResponse response)
        {
            string route = method + " " + parts[0] + "/" + (parts.Length > 1 ? parts[1] : "");
            switch (route)
            {
                case "POST authentication/token":
                    return IssueToken(ReadJson(request), response);
                case "GET authentication/login":
                    return Send(response, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(LoginPage));
                case "POST authentication/logout":
                    return Logout(request, response);
                case "POST deployment/getActiveRelease":
                case "POST deployment/getActiveTestRelease":
                case "POST deployment/getActiveInternalRelease":
                    return ActiveRelease(Array.IndexOf(ChannelActions, parts[1]), ReadJson(request), response);
                case "GET deployment/files":
                    return SendFile(response, Inside(Path.Combine(DataFolder, "channels", parts[2], "content"), Rest(parts, 3)));
                case "GET deployment/getUserFiles":
                    return UserFiles(request, int.Parse(parts[2]), response);
                case "GET resource/static":
                    return SendFile(response, Inside(Path.Combine(DataFolder, "userfiles"), Rest(parts, 2)));
                case "POST session/experiences":
                    return StoreSession(request, int.Parse(parts[2]), response);
                case "GET experience/scenesForExperience":
                    return Scenes(request, int.Parse(parts[2]), response);
                case "POST experience/scenes":
                    return UpdateScene(request, response);
                case "GET public/content.zip":
                    return ContentZip(response);
            }
            return Json(response, 404, new { code = 4, msg = "No such service: " + method + " /" + string.Join("/", parts) });
        }

        #region Authentication (E1 to E3)

        private int IssueToken(JsonNode credentials, HttpListenerResponse response)
        {
            string userId = (string)credentials["userId"];
            JsonObject user = Users().FirstOrDefault(u => (string)u["userId"] == userId);
            if (user == null || !string.Equals((string)user["passwordHash"], (string)credentials["password"], StringComparison.OrdinalIgnoreCase))
            {
                return Json(response, 401, new { token = "", code = 1, msg = "Invalid user or password" });
            }
            JsonObject payload = new JsonObject
            {
                ["id"] = (int)user["id"],
                ["customerId"] = (int)user["customerId"],
                ["deviceId"] = (string)credentials["deviceId"] ?? "",
                ["userId"] = userId,
                ["firstName"] = (string)user["firstName"],
                ["lastName"] = (string)user["lastName"],
                ["userRights"] = user["userRights"].DeepClone()
            };
            return Json(response, 200, new { token = tokens.Issue(payload), code = 0, msg = "" });
        }

        private int Logout(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (tokens.Check(request.Headers["token"]) == null)
            {
                return Json(response, 401, new { code = 2, msg = "Invalid token", redirectUrl = "" });
            }
            return Json(response, 200, new { redirectUrl = BaseUrl + "/" + (string)ReadJson(request)["redirectAction"] });
        }

        private JsonObject[] Users()
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "users.json"))).AsArray().Select(user => user.AsObject()).ToArray();
        }

        /// <summary>Whether the token's rights hold the right for the experience: root holds all, else the role of
        /// one of the user's customers or of that experience lists it.</summary>
        private static bool HasRight(JsonObject payload, string right, int experienceId)
        {
            JsonNode rights = payload["userRights"];
            if ((bool?)rights["isRoot"] == true)
            {
                return true;
            }
            IEnumerable<JsonNode> roles = (rights["identities"]?["customers"]?.AsArray() ?? new JsonArray())
                .Concat((rights["identities"]?["experiences"]?.AsArray() ?? new JsonArray()).Where(experience => (int)experience["id"] == experienceId));
            return roles.Any(identity => identity["role"]["rights"].AsArray().Any(name => (string)name == right));
        }

        /// <summary>The payload of the request's valid token that holds the right for the experience; else answers
        /// 401 or 403 and gives null.</summary>
        private JsonObject Authorize(string token, string right, int experienceId, HttpListenerResponse response, out int status)
        {
            JsonObject payload = tokens.Check(token);
            status = payload == null ? Json(response, 401, new { code = 2, msg = "Invalid token" })
                : !HasRight(payload, right, experienceId) ? Json(response, 403, new { code = 3, msg = "Missing right " + right + " for experience " + experienceId })
                : 200;
            return status == 200 ? payload : null;
        }

        #endregion

        #region Deployment (E4, E5, content zip)

        private int ActiveRelease(int channel, JsonNode parameters, HttpListenerResponse response)
        {
            int status;
            int experienceId = (int)parameters["experienceId"];
            JsonObject payload = Authorize((string)parameters["token"], "readExperience", experienceId, response, out status);
            if (payload == null)
            {
                return status;
            }
            if (channel == 1 ? !HasRight(payload, "readTestRelease", experienceId) : channel == 2 && (bool?)payload["userRights"]["isRoot"] != true)
            {
                return Json(response, 403, new { code = "3", msg = "Not allowed to use the " + Channels[channel] + " channel" });
            }
            string folder = Path.Combine(DataFolder, "channels", Channels[channel]);
            JsonObject release = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "release.json"))).AsObject();
            string application = (string)release["pathApplication"];
            release["platform"] = (string)parameters["platform"];
            release["pathApplication"] = Uri.IsWellFormedUriString(application, UriKind.Absolute) ? application : BaseUrl + "/" + application;
            release["pathContent"] = "files/" + Channels[channel];
            JsonArray files = new JsonArray();
            string content = Path.Combine(folder, "content");
            foreach (string file in Directory.Exists(content) ? Directory.GetFiles(content, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0])
            {
                files.Add(new JsonObject { ["name"] = Path.GetRelativePath(content, file).Replace('\\', '/'), ["hash"] = Md5(file) });
            }
            release["contentFiles"] = files;
            return Json(response, 200, new JsonObject { ["code"] = "0", ["msg"] = "", ["result"] = release });
        }

        private int ContentZip(HttpListenerResponse response)
        {
            using (MemoryStream zip = new MemoryStream())
            {
                ZipFile.CreateFromDirectory(Path.Combine(DataFolder, "channels", "Release", "content"), zip);
                return Send(response, 200, "application/zip", zip.ToArray());
            }
        }

        #endregion

        #region User files (E6, E7)

        private int UserFiles(HttpListenerRequest request, int experienceId, HttpListenerResponse response)
        {
            int status;
            JsonObject payload = Authorize(request.Headers["token"], "readExperience", experienceId, response, out status);
            if (payload == null)
            {
                return status;
            }
            string userId = (string)payload["userId"];
            string root = Path.Combine(DataFolder, "userfiles", userId);
            List<object> folders = new List<object>();
            if (Directory.Exists(root))
            {
                AddFolder(root, userId, 0, (int)payload["id"], request.QueryString["platform"], folders);
            }
            return Json(response, 200, new { result = folders, code = 0, msg = "" });
        }

        /// <summary>Adds the folder (ids counted from 1 in the order folders are met), then its subfolders.</summary>
        private void AddFolder(string folder, string name, int parentId, int userId, string platform, List<object> folders)
        {
            int id = folders.Count + 1;
            string basePath = Path.GetRelativePath(Path.Combine(DataFolder, "userfiles"), folder).Replace('\\', '/') + "/";
            List<object> assets = new List<object>();
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                string fileName = Path.GetFileName(file);
                assets.Add(new
                {
                    id = id * 1000 + assets.Count + 1, name = Path.GetFileNameWithoutExtension(file), uuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(basePath + fileName))).ToString(),
                    mimeType = "application/octet-stream", extension = Path.GetExtension(file), fileToken = "", languageCode = "",
                    userId, filebrowserFolderId = id, basePath, fileName, hashMd5 = Md5(file), fileSize = new FileInfo(file).Length
                });
            }
            folders.Add(new { id, name, platform, parentId, Assets = assets });
            foreach (string child in Directory.GetDirectories(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                AddFolder(child, Path.GetFileName(child), id, userId, platform, folders);
            }
        }

        #endregion

        #region Sessions and scenes (E8 to E10)

        /// <summary>Stores the multipart field sessionData under sessions/&lt;user&gt;/&lt;experience&gt;/ by its file name.</summary>
        private int StoreSession(HttpListenerRequest request, int experienceId, HttpListenerResponse response)
        {
            int status;
            JsonObject payload = Authorize(request.Headers["token"], "readExperience", experienceId, response, out status);
            if (payload == null)
            {
                return status;
            }
            byte[] body = ReadBody(request);
            string text = Encoding.Latin1.GetString(body);
            string delimiter = "\r\n--" + request.ContentType.Split("boundary=")[1].Trim('"');
            const string field = "name=\"sessionData\"; filename=\"";
            int part = text.IndexOf(field, StringComparison.Ordinal);
            int start = part < 0 ? -1 : text.IndexOf("\r\n\r\n", part, StringComparison.Ordinal);
            int end = start < 0 ? -1 : text.IndexOf(delimiter, start, StringComparison.Ordinal);
            if (end < 0)
            {
                return Json(response, 400, new { code = 2, msg = "No sessionData file" });
            }
            part += field.Length;
            string fileName = text.Substring(part, text.IndexOf('"', part) - part);
            start += 4;
            string folder = Path.Combine(DataFolder, "sessions", (string)payload["userId"], experienceId.ToString());
            string target = Inside(folder, fileName.Substring(fileName.LastIndexOfAny(new[] { '/', '\\' }) + 1));
            lock (writeLock)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(target, body.AsSpan(start, end - start).ToArray());
            }
            return Json(response, 200, new { code = 0, msg = "" });
        }

        private int Scenes(HttpListenerRequest request, int experienceId, HttpListenerResponse response)
        {
            int status;
            if (Authorize(request.Headers["token"], "readExperience", experienceId, response, out status) == null)
            {
                return status;
            }
            string file = Path.Combine(DataFolder, "scenes", experienceId + ".json");
            JsonNode scenes = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : new JsonArray();
            return Json(response, 200, new JsonObject { ["result"] = scenes, ["code"] = 0, ["msg"] = "" });
        }

        /// <summary>Replaces the stored scene that has the posted scene's id.</summary>
        private int UpdateScene(HttpListenerRequest request, HttpListenerResponse response)
        {
            JsonNode scene = ReadJson(request);
            string folder = Path.Combine(DataFolder, "scenes");
            lock (writeLock)
            {
                foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0])
                {
                    int status;
                    JsonArray scenes = JsonNode.Parse(File.ReadAllText(file)).AsArray();
                    int index = scenes.ToList().FindIndex(stored => (int)stored["id"] == (int)scene["id"]);
                    if (index < 0)
                    {
                        continue;
                    }
                    if (Authorize(request.Headers["token"], "readExperience", int.Parse(Path.GetFileNameWithoutExtension(file)), response, out status) == null)
                    {
                        return status;
                    }
                    scenes[index] = scene.DeepClone();
                    File.WriteAllText(file, scenes.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                    return Json(response, 200, new { code = 0, msg = "" });
                }
            }
            return Json(response, 404, new { code = 4, msg = "No scene " + scene["id"] });
        }

        #endregion

        #region Plain HTTP and files

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (MemoryStream body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                return body.ToArray();
            }
        }

        private static JsonNode ReadJson(HttpListenerRequest request)
        {
            return JsonNode.Parse(ReadBody(request)) ?? throw new FormatException("empty body");
        }

        private static int Json(HttpListenerResponse response, int status, object body)
        {
            return Send(response, status, "application/json", JsonSerializer.SerializeToUtf8Bytes(body));
        }

        private static int Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            return status;
        }

        private static int SendFile(HttpListenerResponse response, string file)
        {
            return file != null && File.Exists(file) ? Send(response, 200, "application/octet-stream", File.ReadAllBytes(file))
                : Json(response, 404, new { code = 4, msg = "No such file" });
        }

        /// <summary>The path of the relative name under the folder, or null when it leads outside.</summary>
        private static string Inside(string folder, string relative)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, relative));
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        private static string Rest(string[] parts, int start)
        {
            return string.Join("/", parts.Skip(start));
        }

        private static string Md5(string file)
        {
            return Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant();
        }

        #endregion
    }
}
