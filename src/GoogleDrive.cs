using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace IxvaNex
{
	// Google Drive: the installed-app sign-in, and the upload of the messages the backup saved as .eml. The environment
	// variable IXVANEX_GOOGLE_SERVER (for example http://127.0.0.1:8790/) points the sign-in and Drive at a stand-in
	// server; unset, Google's own endpoints are used.
	public static class GoogleDrive
	{
		const string FolderType = "application/vnd.google-apps.folder";
		static string Server
		{
			get { return (Environment.GetEnvironmentVariable("IXVANEX_GOOGLE_SERVER") ?? "").TrimEnd('/'); }
		}
		static UserCredential credential;

		// Signs in through the browser (a loopback receiver takes the code), or silently with a stored token. The data
		// store keeps one active token file under a fixed user key: AuthorizeClick parks it as "<profile>___<name>" after
		// a sign-in and moves a profile's file back before the next one. Gives up after five minutes.
		public static bool GetAuth()
		{
			try
			{
				string server = Server;
				var init = server.Length == 0 ? new GoogleAuthorizationCodeFlow.Initializer() : new ServerInitializer(server);
				init.ClientSecrets = new ClientSecrets { ClientId = Constants.GDClientId, ClientSecret = Constants.GDClientSecret };
				string tokenDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/IxvaNex/" + Constants.TokFile;
				using (var cancel = new CancellationTokenSource(TimeSpan.FromMinutes(5)))
				{
					// Run off the calling (main) thread's context, so the blocking wait cannot deadlock it.
					credential = Task.Run(() => GoogleWebAuthorizationBroker.AuthorizeAsync(init, new[] { DriveService.Scope.DriveFile }, "user", cancel.Token, new FileDataStore(tokenDir, true), new LocalServerCodeReceiver())).Result;
				}
				return credential != null;
			}
			catch (Exception ex)
			{
				String strResult = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strResult + " in GD.GA01");
				return false;
			}
		}

		// Uploads the files through CloudUpload.Each (the final upload of a folder: every .eml still under destination)
		// into "<run folder>/<subfolders>" of My Drive.
		public static void upload()
		{
			DriveService service = null;
			if (credential != null)
			{
				var init = new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "IxvaNex" };
				if (Server.Length > 0)
					init.BaseUri = Server + "/drive/v3/";
				service = new DriveService(init);
			}
			var folders = new Dictionary<string, string>();
			string root = Constants.destination.TrimEnd('/');
			CloudUpload.Each(Constants.destination, file =>
			{
				if (service == null)
					throw new InvalidOperationException("Google Drive is not authorized");
				string sub = Path.GetRelativePath(root, Path.GetDirectoryName(file));
				string parent = Folder(service, folders, Path.GetFileName(root) + (sub == "." ? "" : "/" + sub));
				using (var stream = File.OpenRead(file))
				{
					var request = service.Files.Create(new DriveFile { Name = Path.GetFileName(file), Parents = new List<string> { parent } }, stream, MimeTypes.GetMimeType(file));
					request.Fields = "id";
					IUploadProgress progress = request.Upload();
					if (progress.Status != UploadStatus.Completed)
						throw progress.Exception ?? new IOException("upload " + progress.Status);
				}
			}, "GD.UP");
			if (service != null)
				service.Dispose();
		}

		// The sign-in endpoints on the server named by IXVANEX_GOOGLE_SERVER (only a subclass may set them).
		class ServerInitializer : GoogleAuthorizationCodeFlow.Initializer
		{
			public ServerInitializer(string url) : base(url + "/o/oauth2/v2/auth", url + "/token", url + "/revoke")
			{
			}
		}

		// The id of the folder at path ("a/b/c" from My Drive), each missing level created; known keeps the ids found.
		static string Folder(DriveService service, Dictionary<string, string> known, string path)
		{
			string id;
			if (known.TryGetValue(path, out id))
				return id;
			int cut = path.LastIndexOf('/');
			string parent = cut < 0 ? "root" : Folder(service, known, path.Substring(0, cut));
			string name = path.Substring(cut + 1);
			var list = service.Files.List();
			list.Q = "mimeType='" + FolderType + "' and name='" + name.Replace("\\", "\\\\").Replace("'", "\\'") + "' and '" + parent + "' in parents and trashed=false";
			list.Fields = "files(id)";
			var found = list.Execute().Files;
			if (found != null && found.Count > 0)
			{
				id = found[0].Id;
			}
			else
			{
				var create = service.Files.Create(new DriveFile { Name = name, MimeType = FolderType, Parents = new List<string> { parent } });
				create.Fields = "id";
				id = create.Execute().Id;
			}
			known[path] = id;
			return id;
		}
	}
}
