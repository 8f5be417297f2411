// Stands in for Dropbox.Api, the Dropbox .NET SDK (not served): only the members src/DropBox.cs calls, under their
// real names. The account is the local folder named by
// the environment variable IXVANEX_DROPBOX_DIR; an upload is written there under its Dropbox path. There is no Dropbox
// sign-in here: while that folder exists, the authorise address handed out is the caller's own redirect address
// carrying a code (as if the user had approved at once), and that code is exchanged for a token the uploads accept;
// without the folder the address is Dropbox's own, and no code is ever accepted.
using System;
using System.IO;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Dropbox.Api.Files.Routes;

namespace Dropbox.Api
{
	public enum OAuthResponseType { Code }

	public enum TokenAccessType { Legacy, Offline }

	public sealed class OAuth2Response
	{
		public string AccessToken { get; internal set; }
	}

	// Authorisation by the code flow with a PKCE verifier; one object per sign-in.
	public class PKCEOAuthFlow
	{
		internal const string TokenPrefix = "sl.stub-";
		string issued;

		internal static string AccountDir
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("IXVANEX_DROPBOX_DIR");
				return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? dir : null;
			}
		}

		public Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, string redirectUri = null, string state = null, TokenAccessType tokenAccessType = TokenAccessType.Legacy)
		{
			string query = "?response_type=" + oauthResponseType.ToString().ToLower() + "&client_id=" + Uri.EscapeDataString(clientId) + "&redirect_uri=" + Uri.EscapeDataString(redirectUri ?? "") + "&state=" + Uri.EscapeDataString(state ?? "");
			if (AccountDir == null || redirectUri == null)
				return new Uri("https://www.dropbox.com/oauth2/authorize" + query);
			issued = Guid.NewGuid().ToString("N");
			return new Uri(redirectUri + "?code=" + issued + "&state=" + Uri.EscapeDataString(state ?? ""));
		}

		public Task<OAuth2Response> ProcessCodeFlowAsync(string code, string appKey, string redirectUri = null)
		{
			return Task.Run(() =>
			{
				if (AccountDir == null || issued == null || code != issued)
					throw new InvalidOperationException("invalid_grant: the code was not issued or was already used");
				issued = null;
				return new OAuth2Response { AccessToken = TokenPrefix + Guid.NewGuid().ToString("N") };
			});
		}
	}

	public class DropboxClient : IDisposable
	{
		public DropboxClient(string oauth2AccessToken)
		{
			Files = new FilesUserRoutes(oauth2AccessToken);
		}

		public FilesUserRoutes Files { get; }

		public void Dispose() { }
	}
}

namespace Dropbox.Api.Files
{
	public class WriteMode
	{
		public sealed class Overwrite : WriteMode
		{
			public static readonly Overwrite Instance = new Overwrite();
		}
	}

	public class FileMetadata
	{
	}
}

namespace Dropbox.Api.Files.Routes
{
	public class FilesUserRoutes
	{
		readonly string token;

		internal FilesUserRoutes(string token)
		{
			this.token = token;
		}

		// Writes the body to the account folder under the path; without a mode an existing file is a conflict.
		public Task<FileMetadata> UploadAsync(string path, WriteMode mode = null, Stream body = null)
		{
			return Task.Run(() =>
			{
				if (token == null || !token.StartsWith(PKCEOAuthFlow.TokenPrefix))
					throw new UnauthorizedAccessException("invalid_access_token");
				string dir = PKCEOAuthFlow.AccountDir ?? throw new IOException("The Dropbox account folder (IXVANEX_DROPBOX_DIR) is not there");
				if (string.IsNullOrEmpty(path) || !path.StartsWith("/") || path.Contains("/../"))
					throw new ArgumentException("malformed_path: " + path);
				string target = Path.Combine(dir, path.Substring(1));
				if (File.Exists(target) && !(mode is WriteMode.Overwrite))
					throw new IOException("path/conflict/file: " + path);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				using (var file = File.Create(target))
					body?.CopyTo(file);
				return new FileMetadata();
			});
		}
	}
}

namespace Dropbox.Api.Sharing
{
	// Placeholder: src imports the namespace but calls nothing in it.
	public class SharedLinkMetadata { }
}

namespace Dropbox.Api.Users
{
	// Placeholder: src imports the namespace but calls nothing in it.
	public class FullAccount { }
}
