/*
 * Logs in to the source IMAP account by building an Aspose.Email ImapClient from the host, port,
 * email and password held in Constants, and keeps it in the shared Constants.sourceClient field.
 * For most named providers it tries up to three hosts in turn: the configured one, then two
 * alternates that are either fixed or derived from the host or email address. It disposes whatever
 * client the field holds before each retry. When every attempt fails, it logs each failure and
 * picks an alert from the first attempt's exception text. That alert is queued on the main thread
 * and the method returns 1; on success it sets Constants.sourceLoginFlag and returns 0.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using Foundation;
using AppKit;

namespace IxvaNex
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Returns 0 after a client is stored and sourceLoginFlag is set, or 1 after a failure has
		/// been logged and an alert queued. Exceptions from anywhere in the body, including ones
		/// thrown inside the inner catch blocks, end up in the outer catch at the bottom.
		/// </summary>
		public int Tab1NextThread_Login()
		{
			try
			{
				int port = 993;
				// The 993 default is replaced at once. int.Parse throws on a null, empty or
				// non-numeric sourcePort, so control jumps to the outer catch, which returns 1
				// with an alert chosen from that exception's text.
				port = int.Parse(Constants.sourcePort);
				// Provider names are matched by exact, case-sensitive equality. Any selectedSource
				// that matches no branch falls through to the single-attempt else branch near the
				// end.
				if (Constants.selectedSource == "Amazon Workmail")
				{
					try
					{
						// First attempt uses the configured host. The timeout is set only after
						// construction succeeds, and a throw from either step moves on to the next
						// host.
						Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass);
						Constants.sourceClient.Timeout = 10000;
					}
					catch (Exception exp)
					{
						string errormsg = string.Format("{0} exception caught", exp);
						Log.WriteErrorLog(" " + errormsg + " in VC.T1NT_L01001");
						try
						{
							// The field may hold the client from the failed attempt or one left
							// from an earlier login. The ?. operator skips disposal when the field
							// is null.
							Constants.sourceClient?.Dispose();
							// Second attempt swaps the configured host for a fixed alternate,
							// keeping the same port, credentials and timeout.
							Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient("imap.mail.us-west-2.awsapps.com", port, Constants.sourceEmail, Constants.sourcePass);
							Constants.sourceClient.Timeout = 10000;
						}
						catch (Exception exp1)
						{
							string errormsg1 = string.Format("{0} exception caught", exp1);
							Log.WriteErrorLog(" " + errormsg1 + " in VC.T1NT_L01002");
							try
							{
								Constants.sourceClient?.Dispose();
								// Third and last attempt for this provider, with another fixed
								// host; its failure ends the branch.
								Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient("imap.mail.us-west-1.awsapps.com", port, Constants.sourceEmail, Constants.sourcePass);
								Constants.sourceClient.Timeout = 10000;
							}
							catch (Exception exp2)
							{
								string errormsg2 = string.Format("{0} exception caught", exp2);
								Log.WriteErrorLog(" " + errormsg2 + " in VC.T1NT_L01003");
								Constants.sourceClient?.Dispose();
								// The alert is chosen from errormsg, the first attempt's text, not
								// from exp1 or exp2. string.Format calls the exception's ToString,
								// so the text holds the exception type name as well as the
								// message, and "TimeoutException" can match on the type name. Both
								// login-failure phrases lead to the same credentials alert, and
								// they are checked before the timeout case.
								if (errormsg.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									// The alert methods drive AppKit UI, which must run on the
									// main thread, so they are queued there. This method returns
									// without waiting for the alert.
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPTimeOutAlert();
									});
								}
								else
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginError();
									});
								}
								// Failure exit: sourceLoginFlag is left unchanged and the caller
								// gets 1.
								return 1;
							}
						}
					}
				}
				else if (Constants.selectedSource == "GoDaddy")
				{
					// Same three-step pattern as the branch above, with a different pair of fixed
					// fallback hosts and log tags 01004 to 01006. Each attempt logs under its own
					// tag, so the log shows which attempt failed.
					try
					{
						Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass);
						Constants.sourceClient.Timeout = 10000;
					}
					catch (Exception exp)
					{
						string errormsg = string.Format("{0} exception caught", exp);
						Log.WriteErrorLog(" " + errormsg + " in VC.T1NT_L01004");
						try
						{
							Constants.sourceClient?.Dispose();
							Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient("imap.europe.secureserver.net", port, Constants.sourceEmail, Constants.sourcePass);
							Constants.sourceClient.Timeout = 10000;
						}
						catch (Exception exp1)
						{
							string errormsg1 = string.Format("{0} exception caught", exp1);
							Log.WriteErrorLog(" " + errormsg1 + " in VC.T1NT_L01005");
							try
							{
								Constants.sourceClient?.Dispose();
								Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient("imap.asia.secureserver.net", port, Constants.sourceEmail, Constants.sourcePass);
								Constants.sourceClient.Timeout = 10000;
							}
							catch (Exception exp2)
							{
								string errormsg2 = string.Format("{0} exception caught", exp2);
								Log.WriteErrorLog(" " + errormsg2 + " in VC.T1NT_L01006");
								Constants.sourceClient?.Dispose();
								if (errormsg.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPTimeOutAlert();
									});
								}
								else
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginError();
									});
								}
								return 1;
							}
						}
					}
				}
				else if (Constants.selectedSource == "Horde Webmail")
				{
					// The fallbacks here are derived from the user's own values instead of fixed
					// hosts, and every attempt gets a 15000 timeout rather than 10000.
					try
					{
						Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass);
						Constants.sourceClient.Timeout = 15000;
					}
					catch (Exception exp)
					{
						string errormsg = string.Format("{0} exception caught", exp);
						Log.WriteErrorLog(" " + errormsg + " in VC.T1NT_L01007");
						try
						{
							Constants.sourceClient?.Dispose();
							// Second try with a leading "mail." removed from the host, e.g.
							// "mail.example.com" becomes "example.com".
							Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient((Constants.sourceHost.StartsWith("mail.") ? Constants.sourceHost.Substring(5) : Constants.sourceHost), port, Constants.sourceEmail, Constants.sourcePass);
							Constants.sourceClient.Timeout = 15000;
						}
						catch (Exception exp1)
						{
							string errormsg1 = string.Format("{0} exception caught", exp1);
							Log.WriteErrorLog(" " + errormsg1 + " in VC.T1NT_L01008");
							try
							{
								Constants.sourceClient?.Dispose();
								var sourceemail_domain = Constants.sourceHost;
								var index = Constants.sourceEmail.IndexOf("@");
								if (index != -1)
								{
									sourceemail_domain = Constants.sourceEmail.Substring(index + 1);
								}
								Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient(sourceemail_domain, port, Constants.sourceEmail, Constants.sourcePass);
								Constants.sourceClient.Timeout = 15000;
							}
							catch (Exception exp2)
							{
								string errormsg2 = string.Format("{0} exception caught", exp2);
								Log.WriteErrorLog(" " + errormsg2 + " in VC.T1NT_L01009");
								Constants.sourceClient?.Dispose();
								// As in the other branches, only the first attempt's message
								// decides which alert is shown, even though three attempts were
								// logged.
								if (errormsg.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPTimeOutAlert();
									});
								}
								else
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginError();
									});
								}
								return 1;
							}
						}
					}
				}
				else if (Constants.selectedSource == "IBM Verse")
				{
					try
					{
						// Same fixed-fallback pattern as the first two branches, with its own pair
						// of alternate hosts and a 10000 timeout.
						Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass);
						Constants.sourceClient.Timeout = 10000;
					}
					catch (Exception exp)
					{
						string errormsg = string.Format("{0} exception caught", exp);
						Log.WriteErrorLog(" " + errormsg + " in VC.T1NT_L010010");
						try
						{
							Constants.sourceClient?.Dispose();
							Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient("imap.notes.ap.collabserv.com", port, Constants.sourceEmail, Constants.sourcePass);
							Constants.sourceClient.Timeout = 10000;
						}
						catch (Exception exp1)
						{
							string errormsg1 = string.Format("{0} exception caught", exp1);
							Log.WriteErrorLog(" " + errormsg1 + " in VC.T1NT_L010011");
							try
							{
								Constants.sourceClient?.Dispose();
								Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient("imap.notes.ce.collabserv.com", port, Constants.sourceEmail, Constants.sourcePass);
								Constants.sourceClient.Timeout = 10000;
							}
							catch (Exception exp2)
							{
								string errormsg2 = string.Format("{0} exception caught", exp2);
								Log.WriteErrorLog(" " + errormsg2 + " in VC.T1NT_L010012");
								Constants.sourceClient?.Dispose();
								if (errormsg.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPTimeOutAlert();
									});
								}
								else
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginError();
									});
								}
								return 1;
							}
						}
					}
				}
				else if (Constants.selectedSource == "EarthLink" || Constants.selectedSource == "BlueHost" || Constants.selectedSource == "HostGator" || Constants.selectedSource == "HostMonster"
					|| Constants.selectedSource == "DreamHost" || Constants.selectedSource == "SiteGround" || Constants.selectedSource == "IceWarp Cloud" || Constants.selectedSource == "Roundcube Webmail"
					 || Constants.selectedSource == "SquirrelMail Webmail" || Constants.selectedSource == "Zimbra Cloud" || Constants.selectedSource == "Axigen" || Constants.selectedSource == "SmarterMail" || Constants.selectedSource == "Network Solutions")
				{
					try
					{
						Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass);
						Constants.sourceClient.Timeout = 15000;
					}
					catch (Exception exp)
					{
						string errormsg = string.Format("{0} exception caught", exp);
						Log.WriteErrorLog(" " + errormsg + " in VC.T1NT_L010013");
						try
						{
							Constants.sourceClient?.Dispose();
							Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient((Constants.sourceHost.StartsWith("mail.") ? Constants.sourceHost.Substring(5) : Constants.sourceHost), port, Constants.sourceEmail, Constants.sourcePass);
							Constants.sourceClient.Timeout = 15000;
						}
						catch (Exception exp1)
						{
							string errormsg1 = string.Format("{0} exception caught", exp1);
							Log.WriteErrorLog(" " + errormsg1 + " in VC.T1NT_L010014");
							try
							{
								Constants.sourceClient?.Dispose();
								var sourceemail_domain = Constants.sourceHost;
								// A second "@" stays in the result, since only the first one
								// splits the string: "a@b@c" yields "b@c".
								var index = Constants.sourceEmail.IndexOf("@");
								if (index != -1)
								{
									sourceemail_domain = Constants.sourceEmail.Substring(index + 1);
								}
								Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient(sourceemail_domain, port, Constants.sourceEmail, Constants.sourcePass);
								Constants.sourceClient.Timeout = 15000;
							}
							catch (Exception exp2)
							{
								string errormsg2 = string.Format("{0} exception caught", exp2);
								Log.WriteErrorLog(" " + errormsg2 + " in VC.T1NT_L010015");
								Constants.sourceClient?.Dispose();
								if (errormsg.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if (errormsg.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPTimeOutAlert();
									});
								}
								else
								{
									this.BeginInvokeOnMainThread(() =>
									{
										IMAPLoginError();
									});
								}
								return 1;
							}
						}
					}
				}
				else
				{
					// Any other source gets a single attempt with the explicit SSL security option
					// and no timeout set here. There are no alternate hosts.
					try
					{
						Constants.sourceClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass);
						// SecurityOptions is set after construction, so a throw here is handled
						// the same way as a failed constructor.
						Constants.sourceClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.SSLExplicit;
					}
					catch (Exception exp)
					{
						string errormsg = string.Format("{0} exception caught", exp);
						Log.WriteErrorLog(" " + errormsg + " in VC.T1NT_L01");
						// The classification matches the other branches except for the final case,
						// which shows IMAPAlert instead of IMAPLoginError.
						if (errormsg.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
						{
							this.BeginInvokeOnMainThread(() =>
							{
								IMAPLoginAlert();
							});
						}
						else if (errormsg.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
						{
							this.BeginInvokeOnMainThread(() =>
							{
								IMAPLoginAlert();
							});
						}
						else if (errormsg.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
						{
							this.BeginInvokeOnMainThread(() =>
							{
								IMAPTimeOutAlert();
							});
						}
						else
						{
							Console.WriteLine("hi");
							this.BeginInvokeOnMainThread(() =>
							{
								IMAPAlert();
							});
						}
						return 1;
					}
					// A null client is logged and reported as a failure with 1, but unlike the
					// other failure paths it queues no alert.
					if (Constants.sourceClient == null)
					{
						Console.WriteLine("hi i am here");
						Log.WriteErrorLog("imapclient is null in VC.T1NT_L02");
						return 1;
					}
				}
				// Reached only when the chosen branch stored a client without its last attempt
				// throwing. For the default branch the null check above must also pass.
				Constants.sourceLoginFlag = true;
				return 0;
			}
			catch (Exception exp)
			{
				// Catches throws from outside the inner tries, such as the port parse or a null
				// selectedSource comparison source field, as well as anything thrown inside the
				// inner catch blocks, e.g. a Substring or Dispose call failing there.
				string errormsg = string.Format("{0} exception caught", exp);
				Log.WriteErrorLog(" " + errormsg + " in VC.T1NT_L03");
				// Here errormsg describes the exception that reached this catch, so a parse error
				// or other unexpected exception usually ends in the generic IMAPAlert.
				if (errormsg.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
				{
					this.BeginInvokeOnMainThread(() =>
					{
						IMAPLoginAlert();
					});
				}
				else if (errormsg.IndexOf("NO LOGIN failed", StringComparison.CurrentCultureIgnoreCase) != -1)
				{
					this.BeginInvokeOnMainThread(() =>
					{
						IMAPLoginAlert();
					});
				}
				else if (errormsg.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
				{
					this.BeginInvokeOnMainThread(() =>
					{
						IMAPTimeOutAlert();
					});
				}
				else
				{
					this.BeginInvokeOnMainThread(() =>
					{
						IMAPAlert();
					});
				}
				// Same failure result as the inner handlers: 1, with sourceLoginFlag not set.
				return 1;
			}
		}
	}
}
