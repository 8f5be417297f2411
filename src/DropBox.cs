using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dropbox.Api;
using Dropbox.Api.Files;

namespace IxvaNex
{
	// Dropbox: sign-in by the PKCE code flow (the browser, then a redirect to a loopback listener), and the upload of the
	// messages the backup saved as .eml, kept under a folder named for the run.
	public static class DropBox
	{
		// Sets Constants.DAccessCode to the access token when Dropbox grants access within five minutes; otherwise it
		// stays as it was ("none" until a sign-in succeeds).
		public static void GetDropBoxAuth()
		{
			var listener = new HttpListener();
			try
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				string redirect = "http://127.0.0.1:" + port + "/authorize/";
				listener.Prefixes.Add(redirect);
				listener.Start();
				string state = Guid.NewGuid().ToString("N");
				var flow = new PKCEOAuthFlow();
				Uri authorizeUri = flow.GetAuthorizeUri(OAuthResponseType.Code, Constants.DBAppKey, redirect, state, tokenAccessType: TokenAccessType.Offline);
				using (Process.Start(new ProcessStartInfo(authorizeUri.ToString()) { UseShellExecute = true }))
				{
				}
				var wait = Task.Run(() => listener.GetContextAsync());
				if (!wait.Wait(TimeSpan.FromMinutes(5)))
					return;
				HttpListenerContext context = wait.Result;
				string code = context.Request.QueryString["code"];
				bool sameState = context.Request.QueryString["state"] == state;
				byte[] page = Encoding.UTF8.GetBytes("<html><body>" + (code != null && sameState ? "IxvaNex is authorized. You may close this page." : "IxvaNex was not authorized.") + "</body></html>");
				context.Response.ContentType = "text/html; charset=utf-8";
				context.Response.ContentLength64 = page.Length;
				context.Response.OutputStream.Write(page, 0, page.Length);
				context.Response.Close();
				if (code == null || !sameState)
					return;
				OAuth2Response response = Task.Run(() => flow.ProcessCodeFlowAsync(code, Constants.DBAppKey, redirect)).Result;
				if (!string.IsNullOrEmpty(response.AccessToken))
					Constants.DAccessCode = response.AccessToken;
			}
			catch (Exception ex)
			{
				String strResult = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strResult + " in DB.GDBA01");
			}
			finally
			{
				listener.Close();
			}
		}

		// Uploads the files through CloudUpload.Each (the final upload of a folder: every .eml still under
		// PathForDropBox) to "/<run folder>/<path below PathForDropBox>".
		public static void StartDropBoxSaving()
		{
			string root = Constants.PathForDropBox.TrimEnd('/');
			using (var client = new DropboxClient(Constants.DAccessCode))
			{
				CloudUpload.Each(Constants.PathForDropBox, file =>
				{
					string path = "/" + Path.GetFileName(root) + "/" + Path.GetRelativePath(root, file);
					using (var stream = File.OpenRead(file))
					{
						client.Files.UploadAsync(path, WriteMode.Overwrite.Instance, body: stream).Wait();
					}
				}, "DB.SDBS");
			}
		}
	}
}
