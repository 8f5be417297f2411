/*
 * Runs the license activation dialog. applyBtn reads the email and key fields and derives two
 * candidate keys from the email with getencryptedstring and GetMD5Hash. On a match it calls
 * activate with license type 2 or 3. activate writes the type into a config file under
 * Constants.configfilepath through createconfigwithkey, CreateConfigFile and
 * AddEntryInToConfigFile, then shows an alert, raises HideActButton and dismisses itself through
 * Presentor. Presentor must therefore be set before the user can press Apply or Cancel.
 */
using System;
using System.IO;
using Foundation;
using AppKit;
using System.Security.Cryptography;

namespace IxvaNex
{
	[Register("ActivationDialogue")]
	public partial class ActivationDialogue : NSViewController
	{
		/// <summary>
		/// Controller that presented this dialog; cancelBtn and a successful activate both call
		/// DismissViewController on it, so a null value throws there.
		/// </summary>
		private NSViewController _presentor;
		/// <summary>
		/// Raised through RaiseHideActButton just after a successful activation, before the dialog
		/// is dismissed.
		/// </summary>
		public EventHandler HideActButton;

		public ActivationDialogue(IntPtr handle) : base (handle)
		{
		}

		internal void RaiseHideActButton()
		{
			// Null when no handler has been attached, in which case nothing is raised.
			if (HideActButton != null)
				HideActButton(this, EventArgs.Empty);
		}

		public NSViewController Presentor
		{
			get { return _presentor; }
			set { _presentor = value; }
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			// Hides the window's zoom button each time the view appears; the empty catch ignores
			// any failure, such as View.Window not being set yet.
			try{
				(View.Window.StandardWindowButton (NSWindowButton.ZoomButton)).Hidden = true;
			}
			catch{
			}
		}

		partial void applyBtn (NSObject sender)
		{
			string emailAdd = emailAddress.StringValue.ToString();

			// Length <= 0 catches only an empty field; a field holding only spaces passes on to
			// the key check.
			if (emailAdd.Length <= 0)
			{
				NSAlert alert = new NSAlert ();
				alert.AlertStyle = NSAlertStyle.Warning;
				alert.Icon = NSImage.ImageNamed (NSImageName.Caution);
				alert.MessageText = "Email Address is missing.";
				alert.InformativeText = "Please enter email address and proceed";
				alert.RunModal();
				return;
			}

			string key = licenseKey.StringValue.ToString();

			if (key.Length <= 0)
			{
				NSAlert alert = new NSAlert ();
				alert.AlertStyle = NSAlertStyle.Warning;
				alert.Icon = NSImage.ImageNamed (NSImageName.Caution);
				alert.MessageText = "License Key is missing.";
				alert.InformativeText = "Please enter license key and proceed";
				alert.RunModal();
				return;
			}

			// The typed key is upper-cased because GetMD5Hash emits upper-case hex, so the
			// comparison ignores case. LICPIN1 gives license type 2 and LICPIN2 gives type 3, and
			// the first match wins.
			string mPin = key.ToUpper ();
			if (getencryptedstring (emailAdd, Constants.LICPIN1) == mPin) {
				activate (2);
				return;
			} else if (getencryptedstring (emailAdd, Constants.LICPIN2) == mPin) {
				activate (3);
				return;
			}

			// Reached when neither derived key matches, including when getencryptedstring returned
			// "" after a hash failure.
			NSAlert alert1 = new NSAlert ();
			alert1.AlertStyle = NSAlertStyle.Warning;
			alert1.Icon = NSImage.ImageNamed (NSImageName.Caution);
			alert1.MessageText = "Activation Failed";
			alert1.InformativeText = "Wrong Email ID or License Key. Please enter correct details";
			alert1.RunModal();
		}

		/// <summary>
		/// Derives an expected key from an email: each char is XORed with the low 16 bits of
		/// iHashCode, the result is UTF-8 encoded and MD5-hashed. Whatever the email's length, the
		/// key is 32 upper-case hex characters; a 10-char email gives a 10-char array and still a
		/// 32-char key.
		/// </summary>
		public string getencryptedstring (string strEmailAdd, int iHashCode) {
			char iHash = (char)iHashCode;
			int len = strEmailAdd.Length;
			char[] cArray = new char[len];

			for (int Cnt = 0; Cnt < len; Cnt++) {
				cArray [Cnt] = (char)(strEmailAdd [Cnt] ^ iHash);
			}

			byte[] cByteArr = System.Text.Encoding.UTF8.GetBytes (cArray);

			string strPin = GetMD5Hash (cByteArr);

			// GetMD5Hash(byte[]) returns "" only after catching and logging an exception, so an
			// empty result means the hash failed.
			if (strPin.Length <= 0) {
				NSAlert alert = new NSAlert ();
				alert.AlertStyle = NSAlertStyle.Critical;
				alert.Icon = NSImage.ImageNamed (NSImageName.Caution);
				alert.MessageText = "Error in product activation.";
				alert.RunModal ();
				return "";
			}
			return strPin;
		}

		partial void cancelBtn (Foundation.NSObject sender) {
			Presentor.DismissViewController (this);
		}

		/// <summary>
		/// With no config file present, it writes the real file directly. Otherwise it writes
		/// Config1.plist first, removes any old .bkp, renames the live file to .bkp and moves
		/// Config1.plist into its place, so the previous config survives as a backup.
		/// </summary>
		public void activate (int iLicType) {
			if (!File.Exists (Constants.configfilepathwithname)) {
				// createconfigwithkey has already shown any error alert, so this path exits
				// without another one.
				if (createconfigwithkey (Constants.configfile, iLicType) == 1) {
					return;
				}
			} else if (createconfigwithkey ("Config1.plist", iLicType) == 0) {
				try {
					// The old backup is removed first because File.Move throws when its
					// destination exists; if the delete fails, activation stops without an alert.
					if (File.Exists (Constants.configfilepathwithname + ".bkp")) {
						File.Delete (Constants.configfilepathwithname + ".bkp");
					}
				} catch {
					return;
				}
				File.Move (Constants.configfilepathwithname, Constants.configfilepathwithname + ".bkp");
				// After the rename the live path should be free; if a file is still there, it is
				// deleted and the config is rewritten in place instead of moving Config1.plist.
				if (!File.Exists (Constants.configfilepathwithname)) {
					File.Move (Constants.configfilepath + "/Config1.plist", Constants.configfilepathwithname);
				} else {
					try {
						File.Delete (Constants.configfilepathwithname);
					} catch {
						NSAlert alert = new NSAlert ();
						alert.AlertStyle = NSAlertStyle.Warning;
						alert.MessageText = "Error in product activation.";
						alert.Icon = NSImage.ImageNamed (NSImageName.Caution);
						alert.RunModal ();
						return;
					}
					if (createconfigwithkey (Constants.configfile, iLicType) != 0) {
						NSAlert alert = new NSAlert ();
						alert.AlertStyle = NSAlertStyle.Warning;
						alert.MessageText = "Error in product activation.";
						alert.Icon = NSImage.ImageNamed (NSImageName.Caution);
						alert.RunModal ();
						return;
					}
				}
			}

			NSAlert alert1 = new NSAlert ();
			alert1.AlertStyle = NSAlertStyle.Informational;
			alert1.Icon = NSImage.ImageNamed (NSImageName.StatusAvailable);
			alert1.MessageText = "Your product activation is successful.";
			alert1.RunModal ();

			// Handlers run while the dialog is still shown, just before it is dismissed.
			RaiseHideActButton ();
			Presentor.DismissViewController (this);

		}

		/// <summary>
		/// Formats each of the 16 MD5 bytes as two upper-case hex digits, for example 0x0a becomes
		/// "0A", giving 32 characters. On an exception it logs through Log.WriteErrorLog and
		/// returns "".
		/// </summary>
		public string GetMD5Hash(byte[] byteInput)
		{
			try {
				MD5 md5 = new MD5CryptoServiceProvider ();
				byte[] hashBytes = md5.ComputeHash (byteInput);
				System.Text.StringBuilder sb = new System.Text.StringBuilder ();

				for (int i = 0; i < hashBytes.Length; i++)
				{
					sb.Append(hashBytes[i].ToString("X2"));
				}
				return sb.ToString();
			}
			catch (Exception e)
			{
				string result = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + result + " in activateDlg.GetHashByte");
				return "";
			}
		}

		/// <summary>
		/// Gives the same 32-char hex form as the byte overload, but encodes the input as ASCII
		/// first, so chars above 0x7F hash as '?'. Errors return "" without logging.
		/// </summary>
		public string GetMD5Hash(string strInput)
		{
			try {
				byte[] byteInput = System.Text.Encoding.ASCII.GetBytes (strInput);
				MD5 md5 = new MD5CryptoServiceProvider ();
				byte[] hashBytes = md5.ComputeHash(byteInput);

				System.Text.StringBuilder sb = new System.Text.StringBuilder ();

				for (int i = 0; i < hashBytes.Length; i++)
				{
					sb.Append(hashBytes[i].ToString("X2"));
				}
					return sb.ToString();
			}
			catch {
					return "";
			}
		}

		/// <summary>
		/// Creates strFile with its encrypted header line, then appends one encrypted "ProType:n"
		/// line for iLicType. Returns 0 on success and 1 on any failure.
		/// </summary>
		public int createconfigwithkey (string strFile, int iLicType) {
			try{
				if (CreateConfigFile (strFile) == 1) {
					NSAlert alert = new NSAlert ();
					alert.AlertStyle = NSAlertStyle.Warning;
					alert.MessageText = "Error in product activation.";
					alert.Icon = NSImage.ImageNamed (NSImageName.Caution);
					alert.RunModal();
					return 1;
				}
				string mData = "";
				if (iLicType == 1) {
					mData = "ProType:1";
				}
				// The test for type 1 sits apart from this chain, but the values exclude each
				// other, so at most one branch sets mData.
				if (iLicType == 2) {
					mData = "ProType:2";
				} else if (iLicType == 3) {
					mData = "ProType:3";
				}

				if (AddEntryInToConfigFile (strFile, mData) == 1) {
					NSAlert alert = new NSAlert ();
					alert.AlertStyle = NSAlertStyle.Warning;
					alert.MessageText = "ErrorCode006: Error in product activation.";
					alert.Icon = NSImage.ImageNamed (NSImageName.Caution);
					alert.RunModal();
					return 1;
				}
				return 0;
			}
			catch {
				return 1;
			}
		}

		/// <summary>
		/// FileMode.Create truncates an existing file, so rewriting Constants.configfile replaces
		/// its old content. The folder is created when missing, and the header is encrypted text
		/// built from Constants.configdir.
		/// </summary>
		public int CreateConfigFile(string strFileName)
		{
			try {
				string privateDir = Constants.configfilepath;
				if (!Directory.Exists (privateDir)) {
					Directory.CreateDirectory (privateDir);
				}
				FileStream fs = new FileStream (privateDir + "/" + strFileName, FileMode.Create, FileAccess.ReadWrite);

				StreamWriter sw = new StreamWriter (fs);

				string str = Security.Encrypt (Constants.configdir + " config File", Constants.encdeckey);

				sw.WriteLine (str);
				sw.Close ();
				fs.Close ();

			} catch {
				return 1;
			}
			return 0;
		}

		//For adding entries in Config File
		public int AddEntryInToConfigFile(string strFileName, string strData)
		{
			// FileMode.Append opens the file, or creates it, and writes at its end, so each call
			// adds one encrypted line after the header written by CreateConfigFile. Returns 1 on
			// any exception.
			try {
				FileStream fs = new FileStream (Constants.configfilepath + "/" + strFileName, FileMode.Append, FileAccess.Write);

				StreamWriter sw = new StreamWriter (fs);

				string str = Security.Encrypt (strData, Constants.encdeckey);

				sw.WriteLine (str);
				sw.Close ();
				fs.Close ();

			} catch {
				return 1;
			}
			return 0;
		}

	}
}
