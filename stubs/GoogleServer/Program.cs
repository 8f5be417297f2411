// Stands in for Google's sign-in servers (the OAuth 2.0 authorise and token endpoints) and the Google Drive v3 server.
// It answers on 127.0.0.1:<port> the calls that
// src/GoogleDrive.cs makes through the Google client libraries, and keeps the drive as real folders and files under
// <storeDir>. The sign-in approves at once: the authorise address redirects straight back with a code.
// Start: dotnet run --project stubs/GoogleServer -- <port> <storeDir>
// and point the program at it with IXVANEX_GOOGLE_SERVER=http://127.0.0.1:<port>/
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

const string FolderType = "application/vnd.google-apps.folder";
int port = int.Parse(args[0]);
string store = Path.GetFullPath(args[1]);
string self = "http://127.0.0.1:" + port + "/";
Directory.CreateDirectory(store);
var codes = new ConcurrentDictionary<string, bool>();
var sessions = new ConcurrentDictionary<string, (string Path, MemoryStream Data)>();
var listener = new HttpListener();
listener.Prefixes.Add(self);
listener.Start();
Console.WriteLine("GoogleServer on " + self + ", drive in " + store);
while (true)
{
	var ctx = listener.GetContext();
	ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
}

void Handle(HttpListenerContext ctx)
{
	var req = ctx.Request;
	string path = req.Url.AbsolutePath;
	Console.WriteLine(req.HttpMethod + " " + req.Url.PathAndQuery);
	try
	{
		if (path == "/o/oauth2/v2/auth")
		{
			// The user "approves" at once: back to the program's redirect address with a one-time code.
			string redirect = req.QueryString["redirect_uri"];
			if (string.IsNullOrEmpty(redirect)) { Reply(ctx, 400, new { error = "invalid_request" }); return; }
			string code = "4/stub-" + Guid.NewGuid().ToString("N");
			codes[code] = true;
			ctx.Response.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + Uri.EscapeDataString(code) + "&state=" + Uri.EscapeDataString(req.QueryString["state"] ?? "") + "&scope=" + Uri.EscapeDataString(req.QueryString["scope"] ?? ""));
			ctx.Response.Close();
		}
		else if (path == "/token" && req.HttpMethod == "POST")
		{
			var form = HttpUtility.ParseQueryString(Body(req));
			string grant = form["grant_type"];
			bool ok = grant == "authorization_code" ? codes.TryRemove(form["code"] ?? "", out _) : grant == "refresh_token" && (form["refresh_token"] ?? "").StartsWith("1//stub-");
			if (!ok) { Reply(ctx, 400, new { error = "invalid_grant" }); return; }
			var token = new Dictionary<string, object> { ["access_token"] = "ya29.stub-" + Guid.NewGuid().ToString("N"), ["expires_in"] = 3599, ["token_type"] = "Bearer", ["scope"] = "https://www.googleapis.com/auth/drive.file" };
			if (grant == "authorization_code") token["refresh_token"] = "1//stub-" + Guid.NewGuid().ToString("N");
			Reply(ctx, 200, token);
		}
		else if (!(req.Headers["Authorization"] ?? "").StartsWith("Bearer ya29.stub-"))
			Error(ctx, 401, "Request is missing valid authentication credential.");
		else if (path == "/drive/v3/files" && req.HttpMethod == "GET")
			Reply(ctx, 200, new { files = List(req.QueryString["q"] ?? "") });
		else if (path == "/drive/v3/files" && req.HttpMethod == "POST")
		{
			var meta = JsonDocument.Parse(Body(req)).RootElement;
			string rel = Target(meta);
			if (Str(meta, "mimeType") == FolderType) Directory.CreateDirectory(Full(rel));
			else File.WriteAllBytes(Full(rel), new byte[0]);
			Reply(ctx, 200, Entry(rel));
		}
		else if (path == "/upload/drive/v3/files" && req.HttpMethod == "POST" && req.QueryString["uploadType"] == "resumable")
		{
			// Starting a resumable upload: the metadata names the file; the content follows in PUTs to the session address.
			string rel = Target(JsonDocument.Parse(Body(req)).RootElement);
			string id = Guid.NewGuid().ToString("N");
			sessions[id] = (rel, new MemoryStream());
			ctx.Response.AddHeader("Location", self + "upload/drive/v3/files?uploadType=resumable&upload_id=" + id);
			Reply(ctx, 200, new { });
		}
		else if (path == "/upload/drive/v3/files" && req.HttpMethod == "PUT" && sessions.TryGetValue(req.QueryString["upload_id"] ?? "", out var session))
		{
			// Content-Range "bytes FIRST-LAST/TOTAL" (or "bytes */TOTAL"); the last chunk completes the file.
			var m = Regex.Match(req.Headers["Content-Range"] ?? "", @"bytes (\*|(\d+)-(\d+))/(\d+|\*)");
			using (var body = req.InputStream) body.CopyTo(session.Data);
			long total = m.Success && m.Groups[4].Value != "*" ? long.Parse(m.Groups[4].Value) : session.Data.Length;
			if (session.Data.Length < total)
			{
				ctx.Response.AddHeader("Range", "bytes=0-" + (session.Data.Length - 1));
				ctx.Response.StatusCode = 308;
				ctx.Response.Close();
				return;
			}
			sessions.TryRemove(req.QueryString["upload_id"], out _);
			File.WriteAllBytes(Full(session.Path), session.Data.ToArray());
			Reply(ctx, 200, Entry(session.Path));
		}
		else
			Error(ctx, 404, "Not found: " + req.HttpMethod + " " + path);
	}
	catch (Exception ex)
	{
		Console.WriteLine(ex);
		try { Error(ctx, 400, ex.Message); } catch { }
	}
}

// Folder ids name their path under the store ("root" is the store itself), so they stay valid across restarts.
string Id(string rel) => rel == "" ? "root" : (Directory.Exists(Full(rel)) ? "d" : "f") + Convert.ToBase64String(Encoding.UTF8.GetBytes(rel)).Replace('/', '_').Replace('+', '-');
string Rel(string id) => id == "root" ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(id.Substring(1).Replace('_', '/').Replace('-', '+')));
string Full(string rel) => Path.Combine(store, rel);
string Str(JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.GetString() : null;
object Entry(string rel) => new { kind = "drive#file", id = Id(rel), name = Path.GetFileName(rel), mimeType = Directory.Exists(Full(rel)) ? FolderType : "application/octet-stream" };

// The path of a new entry: its name (a '/' in it kept out of the path) in its first parent, My Drive without one.
string Target(JsonElement meta)
{
	string parent = meta.TryGetProperty("parents", out var ps) && ps.GetArrayLength() > 0 ? ps[0].GetString() : "root";
	string dir = Rel(parent);
	if (!Directory.Exists(Full(dir))) throw new Exception("File not found: " + parent);
	return Path.Combine(dir, (Str(meta, "name") ?? "Untitled").Replace('/', '_'));
}

// files.list for the queries upload makes: "name='N'", "'ID' in parents", "mimeType='...'" joined by "and".
IEnumerable<object> List(string q)
{
	string Unquote(string s) => Regex.Replace(s, @"\\(.)", "$1");
	var parent = Regex.Match(q, @"'((?:[^'\\]|\\.)*)' in parents");
	var name = Regex.Match(q, @"name\s*=\s*'((?:[^'\\]|\\.)*)'");
	var type = Regex.Match(q, @"mimeType\s*=\s*'([^']*)'");
	string dir = Full(Rel(parent.Success ? Unquote(parent.Groups[1].Value) : "root"));
	if (!Directory.Exists(dir)) return Enumerable.Empty<object>();
	return Directory.EnumerateFileSystemEntries(dir)
		.Where(e => !name.Success || Path.GetFileName(e) == Unquote(name.Groups[1].Value))
		.Where(e => !type.Success || (type.Groups[1].Value == FolderType) == Directory.Exists(e))
		.Select(e => Entry(Path.GetRelativePath(store, e))).ToList();
}

string Body(HttpListenerRequest req)
{
	Stream s = req.InputStream;
	if ((req.Headers["Content-Encoding"] ?? "").Contains("gzip")) s = new GZipStream(s, CompressionMode.Decompress);
	using (var r = new StreamReader(s, Encoding.UTF8)) return r.ReadToEnd();
}

void Error(HttpListenerContext ctx, int code, string message) => Reply(ctx, code, new { error = new { code, message, errors = new[] { new { message, reason = code == 401 ? "authError" : "notFound" } } } });

void Reply(HttpListenerContext ctx, int code, object body)
{
	byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(body);
	ctx.Response.StatusCode = code;
	ctx.Response.ContentType = "application/json; charset=UTF-8";
	ctx.Response.ContentLength64 = bytes.Length;
	ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
	ctx.Response.Close();
}
