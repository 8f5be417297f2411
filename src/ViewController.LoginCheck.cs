/*
 * Reads the source account's email and password from the form and uses the provider name in
 * Constants.selectedSource to fill in the IMAP host, the port and, for many providers, a default
 * domain for a bare username. All results go into static fields on Constants, which act as shared
 * state between this UI step and later work. Once the switch has set those fields, the method
 * starts the progress indicator, sets a status message, clears Constants.connected and runs
 * NextButtonClick_Tab1_Thread on a BackgroundWorker so the user interface is not blocked. Because
 * of this order, host, port and email are already set when the background handler starts.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Aspose.Email.Imap;
using Aspose.Email.Mapi;
using MailBee.ImapMail;
using MailBee.Mime;
using MailBee.Security;
using MailBee;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Aspose.Email;
using System.Security;
using Foundation;
using AppKit;
using Aspose.Words;
using Aspose.Words.Saving;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;

namespace IxvaNex
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Runs on the UI thread, because it reads text fields and drives the progress indicator.
		/// It does not connect by itself. It only prepares Constants and starts the background
		/// handler, then returns at once.
		/// </summary>
		public void LoginCheck()
		{
			// Trimming strips stray spaces so that the '@' tests below see the real input. An
			// empty field gives an empty string, which contains no '@', so in the providers that
			// append a domain it becomes the domain suffix alone.
			Constants.sourceEmail = sourceemailText.StringValue.Trim();
			// The password is only trimmed and stored. No branch of the switch changes it.
			Constants.sourcePass = sourcepassText.StringValue.Trim();
			// Matching is exact and case-sensitive on the display name. With no default branch, a
			// name not listed here leaves sourceHost and sourcePort holding whatever an earlier
			// call stored. The email is then used as typed.
			switch (Constants.selectedSource)
			{
				// The typical provider branch sets a fixed host and the shared IMAP port, then
				// completes a bare username. Typing "alice" gives "alice" followed by ONEAND1_ID,
				// while "alice@anything" is kept as entered.
				case "1&1 Mail":
					Constants.sourceHost = Constants.ONEAND1_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					// LastIndexOf returns -1 only when there is no '@' at all. Any '@' leaves the
					// address untouched, even one on another domain, so the suffix is never added
					// twice.
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.ONEAND1_ID;
					break;
				case "126":
					Constants.sourceHost = Constants.ONE26_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.ONE26_ID;
					break;
				case "163":
					Constants.sourceHost = Constants.ONE63_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.ONE63_ID;
					break;
				case "AIM":
					Constants.sourceHost = Constants.AIM_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.AIM_ID;
					break;
				// No suffix is appended here, so the user must type the full address for this
				// provider.
				case "Amazon Workmail":
					Constants.sourceHost = Constants.AMAZON_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "AOL":
					// In this branch the suffix is added before the host is set. The steps do not
					// depend on each other, so their order changes nothing.
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.AOL_ID;
					Constants.sourceHost = Constants.AOL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Arcor":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.ARCOR_ID;
					Constants.sourceHost = Constants.ARCOR_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Aruba":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.ARUBA_ID;
					Constants.sourceHost = Constants.ARUBA_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "AT&T":
					Constants.sourceHost = Constants.ATNT_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.ATNT_ID;
					break;
				case "BOL":
					Constants.sourceHost = Constants.BOL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.BOL_ID;
					break;
				case "BT Mail (btinternet)":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.BTMAIL_ID;
					Constants.sourceHost = Constants.BTMAIL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "BTOpenWorld Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.BTOPENWORLDMAIL_ID;
					Constants.sourceHost = Constants.BTOPENWORLDMAIL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Centurylink":
					Constants.sourceHost = Constants.CENTURY_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.CENTURY_ID;
					break;
				case "Charter Mail":
					Constants.sourceHost = Constants.CHARTER_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.CHARTER_ID;
					break;
				case "Comcast":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.COMCAST_ID;
					Constants.sourceHost = Constants.COMCAST_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Cox Mail":
					Constants.sourceHost = Constants.COX_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.COX_ID;
					break;
				// These hosted-domain providers have no fixed server. The host comes from the
				// domain part of the address, and sourcePort is not assigned, so it keeps its
				// earlier value.
				case "Axigen":
				case "BlueHost":
				case "DreamHost":
				case "EarthLink":
				case "Horde Webmail":
				case "HostGator":
				case "HostMonster":
				case "IceWarp Cloud":
				case "Network Solutions":
				case "Roundcube Webmail":
				case "SiteGround":
				case "SmarterMail":
				case "SquirrelMail Webmail":
				case "Zimbra Cloud":
					int index = Constants.sourceEmail.IndexOf('@');
					string mailServer = "";
					// The host is cleared first, so an address without '@' leaves it empty rather
					// than keeping a host from another provider.
					Constants.sourceHost = "";
					if (index != -1)
					{
						mailServer = Constants.sourceEmail.Substring(index + 1);
						Constants.sourceHost = "mail." + mailServer;
					}
					break;
				case "FastMail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.FASTMAIL_ID;
					Constants.sourceHost = Constants.FASTMAIL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Fastweb Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.FAST_WEBNET_ID;
					Constants.sourceHost = Constants.FAST_WEBNET_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				// Like the other branches without a suffix, this one expects the full address as
				// typed.
				case "IBM Verse":
					Constants.sourceHost = Constants.IBMV_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "iCloud":
					Constants.sourceHost = Constants.ICLOUD_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.ICLOUD_ID;
					break;
				// For generic or self-hosted servers, host and port come from the form fields as
				// trimmed text, with no parsing or range check here. Empty fields give empty
				// strings, and the username is not completed.
				case "FTP Email Accounts":
				case "ISP (Internet Service Provider)":
				case "Webmail":
				case "IMAP Server":
				case "Proton Mail":
					Constants.sourceHost = sourcehostText.StringValue.Trim();
					Constants.sourcePort = sourceportText.StringValue.Trim();
					break;
				// A bare username gets GMAIL_ID, and the address is then used with GMAIL_HOST.
				case "Gmail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.GMAIL_ID;
					Constants.sourceHost = Constants.GMAIL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "GMX":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.GMX_ID;
					Constants.sourceHost = Constants.GMX_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				// GoDaddy sets its host and port but does not complete a bare username.
				case "GoDaddy":
					Constants.sourceHost = Constants.GODADDY_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				// Uses the same host and the same default suffix as the Gmail branch, so the two
				// choices lead to the same settings here.
				case "G Suite":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.GMAIL_ID;
					Constants.sourceHost = Constants.GMAIL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				// Hotmail, Office 365 and Outlook.com all use OUTLOOK_HOST and OUTLOOK_ID, so they
				// differ only in the name shown in the list.
				case "Hotmail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.OUTLOOK_ID;
					Constants.sourceHost = Constants.OUTLOOK_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "KPN Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.KPN_ID;
					Constants.sourceHost = Constants.KPN_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Libero Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.LIBERO_ID;
					Constants.sourceHost = Constants.LIBERO_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Lycos Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.LYCOS_ID;
					Constants.sourceHost = Constants.LYCOS_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Mail.ru":
					Constants.sourceHost = Constants.MAILRU_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.MAILRU_ID;
					break;
				case "Mail2World":
					Constants.sourceHost = Constants.MAIL2WORLD_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.MAIL2WORLD_ID;
					break;
				case "MWEB Webmail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.MWEB_ID;
					Constants.sourceHost = Constants.MWEB_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				// NameCheap sets a fixed host but adds no suffix, so a bare username stays bare.
				case "NameCheap":
					Constants.sourceHost = Constants.NAMECHEAP_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "NAVER":
					Constants.sourceHost = Constants.NAVER_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.NAVER_ID;
					break;
				case "O2PL.com":
					Constants.sourceHost = Constants.O2PL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.O2PL_ID;
					break;
				case "Office 365":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.OUTLOOK_ID;
					Constants.sourceHost = Constants.OUTLOOK_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Outlook.com":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.OUTLOOK_ID;
					Constants.sourceHost = Constants.OUTLOOK_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "QQ.com":
					Constants.sourceHost = Constants.QQCOM_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.QQCOM_ID;
					break;
				case "Rackspace":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.RACKSPACE_ID;
					Constants.sourceHost = Constants.RACKSPACE_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Rediffmail":
					Constants.sourceHost = Constants.REDIFF_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.REDIFF_ID;
					break;
				case "Sapo":
					Constants.sourceHost = Constants.SAPO_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.SAPO_ID;
					break;
				case "Shaw Mail":
					Constants.sourceHost = Constants.SHAW_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.SHAW_ID;
					break;
				case "Sky Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.SKY_ID;
					Constants.sourceHost = Constants.SKY_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Stofa Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.STOFA_ID;
					Constants.sourceHost = Constants.STOFA_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Swisscom Bluewin":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.SWISSCOM_ID;
					Constants.sourceHost = Constants.SWISSCOM_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Talk21 Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.TALK21_ID;
					Constants.sourceHost = Constants.TALK21_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Telenet":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.TELENET_ID;
					Constants.sourceHost = Constants.TELENET_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Telstra Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.TELSTRA_ID;
					Constants.sourceHost = Constants.TELSTRA_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Telus Mail":
					Constants.sourceHost = Constants.TELUS_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.TELUS_ID;
					break;
				case "Tiscali":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.TISCALI_ID;
					Constants.sourceHost = Constants.TISCALI_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "T-Online Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.T_ONLINE_ID;
					Constants.sourceHost = Constants.T_ONLINE_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				// The two Verizon choices use separate host and suffix constants, keyed by the
				// account type in the display name.
				case "Verizon Mail (AOL Users)":
					Constants.sourceHost = Constants.VAOL_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.VAOL_ID;
					break;
				case "Verizon Mail (Yahoo Users)":
					Constants.sourceHost = Constants.VYAHOO_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.VYAHOO_ID;
					break;
				case "Videotron":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.VIDEOTRON_ID;
					Constants.sourceHost = Constants.VIDEOTRON_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Virgin Media":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.VIRGIN_ID;
					Constants.sourceHost = Constants.VIRGIN_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Wanadoo Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.WANADOO_ID;
					Constants.sourceHost = Constants.WANADOO_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Web.de":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.WEB_DE_ID;
					Constants.sourceHost = Constants.WEB_DE_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Windstream":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.WINDSTREAM_ID;
					Constants.sourceHost = Constants.WINDSTREAM_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Yahoo Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.YAHOO_ID;
					Constants.sourceHost = Constants.YAHOO_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				// Shares YAHOO_HOST and YAHOO_ID with the plain Yahoo Mail branch.
				case "Yahoo Small Business Mail":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.YAHOO_ID;
					Constants.sourceHost = Constants.YAHOO_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Yandex":
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.YANDEX_ID;
					Constants.sourceHost = Constants.YANDEX_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					break;
				case "Yeah":
					Constants.sourceHost = Constants.YEAH_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.YEAH_ID;
					break;
				// Zoho Mail is the last case. Every branch above leaves control here with the
				// shared fields in their final state for this attempt.
				case "Zoho Mail":
					Constants.sourceHost = Constants.ZOHO_HOST;
					Constants.sourcePort = Constants.IMAP_PORT;
					if (Constants.sourceEmail.LastIndexOf('@') == -1) Constants.sourceEmail += Constants.ZOHO_ID;
					break;
			}

			// These UI changes happen on the main thread before the worker starts, so the user
			// sees feedback at once, while the connection may take a long time.
			ConnectionProgress.StartAnimation(this);
			ConnectionStatus.StringValue = "Connecting. Please wait...";
			// Clearing the flag here means a true value left by an earlier attempt cannot be taken
			// as the result of this one.
			Constants.connected = false;
			// A new worker is created on every call, and no reference to it is kept. Calling again
			// while an attempt is running starts a second worker alongside the first.
			BackgroundWorker bw = new BackgroundWorker();
			// Only DoWork is wired up. No completion or progress handler is attached here, so any
			// reporting back to the screen depends on NextButtonClick_Tab1_Thread itself.
			bw.DoWork += new DoWorkEventHandler(NextButtonClick_Tab1_Thread);
			// RunWorkerAsync returns at once and the handler runs on a thread-pool thread, so
			// LoginCheck finishes before the connection attempt does.
			bw.RunWorkerAsync();
		}
	}
}
