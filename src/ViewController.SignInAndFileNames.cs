/*
 * Signs in to the source IMAP account on a worker thread, shows alerts on the main thread when
 * sign-in fails, and builds file paths for saved messages. NextButtonClick_Tab1_Thread runs as a
 * BackgroundWorker handler and calls IMAPLogin. On success it sets up the root row of the folder
 * table and starts a second worker that loads the tree; every view change from a worker goes
 * through BeginInvokeOnMainThread. Tab1NextThread_Login picks a connection scheme from
 * Constants.selectedSource, tries up to three hosts, and reports through a 0/1 return code and
 * Constants.sourceLoginFlag. get_email_file_path_using_message and get_email_file_name turn a
 * message's sender, subject and delivery time into a name sized against a 259-character budget, in
 * the layout chosen by Constants.nameType, while SetProductType and readfromconfigfile read the
 * product type from an encrypted config file and adjust the title, activation button and export
 * list.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using System.Drawing;
using System.Threading;
using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;

namespace IxvaNex
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Outlet property that the interface file connects to a text field when the view loads.
        /// </summary>
        [Outlet]
        NSTextField accounDetails { get; set; }

        /// <summary>
        /// Returns 0 after a client has been built, leaving it in the caller's variable through
        /// ref. Returns 1 after logging the failure and posting an alert to the main thread. Each
        /// named group of source labels gets a first host plus two fallbacks, tried in order, and
        /// the code moves to the next host only when constructing the client throws. Success also
        /// sets Constants.sourceLoginFlag to true; nothing here sets it back to false on failure.
        /// </summary>
        public int Tab1NextThread_Login(ref ImapClient imapClient)
        {
            try
            {
                // The default of 993 is overwritten at once. If Constants.sourcePort is not a
                // whole number, int.Parse throws, the outer catch picks an alert and returns 1,
                // and no host is tried.
                int port = 993;
                port = int.Parse(Constants.sourcePort);
                // Source labels are compared with ==, which is exact and case-sensitive. A label
                // that matches none of the listed groups falls to the final else, which makes a
                // single attempt with automatic security options.
                if (Constants.selectedSource == "Amazon Workmail")
                {
                        try
                        {
                            // The first attempt uses the host the user entered, with a Timeout of
                            // 10000. The two retries below keep the port, email and password and
                            // change only the host.
                            imapClient = new ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                        }
                        catch (Exception exp)
                        {
                            // Exception.ToString includes the exception's type name, message and
                            // stack trace. So the later check for "TimeoutException" can match the
                            // type name as well as any message text.
                            string errorMsg = string.Format("{0} exception caught", exp);
                            // Each log call carries its own tag, so log lines show which attempt
                            // in which branch failed.
                            Log.WriteErrorLog(" " + errorMsg + " in VC.T1NT_L01001");
                            try
                            {
                                // If the first constructor threw, imapClient still holds whatever
                                // the caller passed in, so this Dispose acts on that object, if any.
                                imapClient?.Dispose();
                                // Second attempt: a fixed regional host for this source label,
                                // used only after the entered host failed.
                                imapClient = new ImapClient("imap.mail.us-west-2.awsapps.com", port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                            }
                            catch (Exception exp1)
                            {
                                string errorMsg1 = string.Format("{0} exception caught", exp1);
                                Log.WriteErrorLog(" " + errorMsg1 + " in VC.T1NT_L01002");
                                try
                                {
                                    imapClient?.Dispose();
                                    // Third and last attempt for this label. If it throws too, the
                                    // branch gives up and returns 1.
                                    imapClient = new ImapClient("imap.mail.us-west-1.awsapps.com", port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                                }
                                catch (Exception exp2)
                                {
                                    string errorMsg2 = string.Format("{0} exception caught", exp2);
                                    Log.WriteErrorLog(" " + errorMsg2 + " in VC.T1NT_L01003");
                                    imapClient?.Dispose();
                                    // The alert is chosen from errorMsg, the text of the first
                                    // attempt's failure, not from errorMsg1 or errorMsg2. Matching
                                    // ignores case, and the first check that matches wins. For
                                    // example, a first failure whose text holds "NO LOGIN failed"
                                    // gives the credentials alert, whatever the two later hosts
                                    // reported.
                                    if (errorMsg.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        // This code runs on a worker thread, and AppKit views must
                                        // be used on the main thread, so the modal alert is posted
                                        // there. BeginInvokeOnMainThread returns at once, and the
                                        // method returns 1 without waiting for the user to close
                                        // the alert.
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            IMAPLoginAlert();
                                        });
                                    }
                                    else if (errorMsg.IndexOf("NO LOGIN failed", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            IMAPLoginAlert();
                                        });
                                    }
                                    else if (errorMsg.IndexOf("TimeoutException", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            IMAPTimeOutAlert();
                                        });
                                    }
                                    else
                                    {
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            IMAPLoginError();
                                        });
                                    }
                                    // 1 tells IMAPLogin that this login path failed.
                                    return 1;
                                }
                            }
                        }
                }

                else if (Constants.selectedSource == "GoDaddy")
                {
                        try
                        {
                            // Same three-step scheme as the branch above: the entered host, then
                            // two fixed regional hosts, each with a Timeout of 10000.
                            imapClient = new ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                        }
                        catch (Exception exp)
                        {
                            string errorMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errorMsg + " in VC.T1NT_L01004");
                            try
                            {
                                imapClient?.Dispose();
                                // Second attempt, only reached if the entered host threw.
                                imapClient = new ImapClient("imap.europe.secureserver.net", port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                            }
                            catch (Exception exp1)
                            {
                                string errorMsg1 = string.Format("{0} exception caught", exp1);
                                Log.WriteErrorLog(" " + errorMsg1 + " in VC.T1NT_L01005");
                                try
                                {
                                    imapClient?.Dispose();
                                    // Third attempt. Its failure ends the branch with an alert and
                                    // a return of 1.
                                    imapClient = new ImapClient("imap.asia.secureserver.net", port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                                }
                                catch (Exception exp2)
                                {
                                    string errorMsg2 = string.Format("{0} exception caught", exp2);
                                    Log.WriteErrorLog(" " + errorMsg2 + " in VC.T1NT_L01006");
                                    imapClient?.Dispose();
                                    // As above, the alert follows the first failure's text
                                    // (errorMsg), with the same order of checks.
                                    if (errorMsg.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            IMAPLoginAlert();
                                        });
                                    }
                                    else if (errorMsg.IndexOf("NO LOGIN failed", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            IMAPLoginAlert();
                                        });
                                    }
                                    else if (errorMsg.IndexOf("TimeoutException", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            IMAPTimeOutAlert();
                                        });
                                    }
                                    else
                                    {
                                        BeginInvokeOnMainThread(delegate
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
                            try
                            {
                                // This branch uses a Timeout of 15000, longer than the 10000 used
                                // by the fixed-host branches. The fallbacks are derived from the
                                // entered host and the email address rather than fixed names.
                                imapClient = new ImapClient(Constants.sourceHost,port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 15000 };
                            }
                            catch(Exception exp)
                            {
                                string errorMsg = string.Format("{0} exception caught", exp);
                                Log.WriteErrorLog(" " + errorMsg + " in VC.T1NT_L01007");
                                try
                                {
                                    imapClient?.Dispose();
                                    // hostStr is read fresh from Constants.sourceHost, so each
                                    // retry starts from the host the user typed.
                                    string hostStr = Constants.sourceHost;
                                    // Only a leading "mail." is removed. For example,
                                    // "mail.example.com" becomes "example.com". If the host has no
                                    // leading "mail.", this retry goes to the same host again.
                                    hostStr = hostStr.StartsWith("mail.") ? hostStr.Substring(5) : hostStr;
                                    // Second attempt with the trimmed host from the line above.
                                    imapClient = new ImapClient(hostStr,port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 15000 };
                                }
                                catch (Exception exp1)
                                {
                                    string errorMsg1 = string.Format("{0} exception caught", exp1);
                                    Log.WriteErrorLog(" " + errorMsg1 + " in VC.T1NT_L01008");
                                    try
                                    {
                                        imapClient?.Dispose();
                                        string hostStr = Constants.sourceHost;
                                        int domainIndex = Constants.sourceEmail.IndexOf("@");
                                        if (domainIndex != -1)
                                        {
                                            hostStr = Constants.sourceEmail.Substring(domainIndex + 1);
                                        }
                                        imapClient = new ImapClient(hostStr,port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 15000 };
                                    }
                                    catch (Exception exp2)
                                    {
                                        string errorMsg2 = string.Format("{0} exception caught", exp2);
                                        Log.WriteErrorLog(" " + errorMsg2 + " in VC.T1NT_L01009");
                                        imapClient?.Dispose();
                                        // The alert again follows the first attempt's failure
                                        // text, after all three hosts have failed.
                                        if (errorMsg.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            BeginInvokeOnMainThread(delegate
                                            {
                                                IMAPLoginAlert();
                                            });
                                        }
                                        else if (errorMsg.IndexOf("NO LOGIN failed", StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            BeginInvokeOnMainThread(delegate
                                            {
                                                IMAPLoginAlert();
                                            });
                                        }
                                        else if (errorMsg.IndexOf("TimeoutException", StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            BeginInvokeOnMainThread(delegate
                                            {
                                                IMAPTimeOutAlert();
                                            });
                                        }
                                        else
                                        {
                                            BeginInvokeOnMainThread(delegate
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
                        // The first attempt uses the entered host with a Timeout of 10000. The two
                        // fixed hosts below are the fallbacks, in order.
                        imapClient = new ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                    }
                    catch(Exception exp)
                    {
                        string errorMsg = string.Format("{0} exception caught",exp);
                        Log.WriteErrorLog(" " + errorMsg + " in VC.T1NT_L010010");
                        try
                        {
                            imapClient?.Dispose();
                            // Second attempt: the first fixed fallback host for this label.
                            imapClient = new ImapClient("imap.notes.ap.collabserv.com", port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                        }
                        catch(Exception exp1)
                        {
                            string errorMsg1 = string.Format("{0} exception caught", exp1);
                            Log.WriteErrorLog(" " + errorMsg1 + " in VC.T1NT_L010011");
                            try
                            {
                                imapClient?.Dispose();
                                // Third attempt: the second fixed fallback host. Its failure ends
                                // the branch.
                                imapClient = new ImapClient("imap.notes.ce.collabserv.com", port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 10000 };
                            }
                            catch (Exception exp2)
                            {
                                string errorMsg2 = string.Format("{0} exception caught", exp2);
                                Log.WriteErrorLog(" " + errorMsg2 + " in VC.T1NT_L010012");
                                imapClient?.Dispose();
                                // Same alert choice as the other branches, made from errorMsg of
                                // the first attempt.
                                if(errorMsg.IndexOf("Invalid Credentials",StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    BeginInvokeOnMainThread(delegate
                                    {
                                        IMAPLoginAlert();
                                    });
                                }
                                else if(errorMsg.IndexOf("NO LOGIN failed",StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                     BeginInvokeOnMainThread(delegate
                                     {
                                         IMAPLoginAlert();
                                     });
                                }
                                else if(errorMsg.IndexOf("TimeoutException",StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    BeginInvokeOnMainThread(delegate
                                    {
                                        IMAPTimeOutAlert();
                                    });
                                }
                                else
                                {
                                    BeginInvokeOnMainThread(delegate
                                    {
                                        IMAPLoginError();
                                    });
                                }
                                return 1;
                            }
                        }
                    }
                }

                else if (Constants.selectedSource == "EarthLink" || Constants.selectedSource == "BlueHost" || Constants.selectedSource == "HostGator" || Constants.selectedSource == "HostMonster" || Constants.selectedSource == "DreamHost" || Constants.selectedSource == "SiteGround" || Constants.selectedSource == "IceWarp Cloud" || Constants.selectedSource == "Roundcube Webmail" || Constants.selectedSource == "SquirrelMail Webmail" || Constants.selectedSource == "Zimbra Cloud" || Constants.selectedSource == "Axigen" || Constants.selectedSource == "SmarterMail" || Constants.selectedSource == "Network Solutions")
                {
                    // This group of labels shares one scheme: the entered host, then that host
                    // without a leading "mail.", then the email domain, each with a Timeout of
                    // 15000.
                    try
                    {
                        imapClient = new ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 15000 };
                    }
                    catch(Exception exp)
                    {
                        string errorMsg = string.Format("{0} exception caught", exp);
                        Log.WriteErrorLog(" " + errorMsg + " in VC.T1NT_L010013");
                        try
                        {
                            imapClient?.Dispose();
                            string hostStr = Constants.sourceHost;
                            // For example, "mail.example.com" becomes "example.com". A host
                            // without that prefix is tried again unchanged.
                            hostStr = hostStr.StartsWith("mail.") ? hostStr.Substring(5) : hostStr;
                            imapClient = new ImapClient(hostStr, port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 15000 };
                        }
                        catch (Exception exp1)
                        {
                            string errorMsg1 = string.Format("{0} exception caught", exp1);
                            Log.WriteErrorLog(" " + errorMsg1 + " in VC.T1NT_L010014");
                            try
                            {
                                imapClient?.Dispose();
                                string hostStr = Constants.sourceHost;
                                // "@" splits the address, and the part after it becomes the host.
                                // If there is no "@", the entered host is kept.
                                int domainIndex = Constants.sourceEmail.IndexOf("@");
                                if (domainIndex != -1)
                                {
                                    hostStr = Constants.sourceEmail.Substring(domainIndex + 1);
                                }
                                imapClient = new ImapClient(hostStr, port, Constants.sourceEmail, Constants.sourcePass) { Timeout = 15000 };
                            }
                            catch (Exception exp2)
                            {
                                string errorMsg2 = string.Format("{0} exception caught", exp2);
                                Log.WriteErrorLog(" " + errorMsg2 + " in VC.T1NT_L010015");
                                imapClient?.Dispose();
                                // The alert choice again reads the first attempt's text, not the
                                // last one's.
                                if (errorMsg.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    BeginInvokeOnMainThread(delegate
                                    {
                                        IMAPLoginAlert();
                                    });
                                }
                                else if (errorMsg.IndexOf("NO LOGIN failed", StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    BeginInvokeOnMainThread(delegate
                                    {
                                        IMAPLoginAlert();
                                    });
                                }
                                else if (errorMsg.IndexOf("TimeoutException", StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    BeginInvokeOnMainThread(delegate
                                    {
                                        IMAPTimeOutAlert();
                                    });
                                }
                                else
                                {
                                    BeginInvokeOnMainThread(delegate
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
                    try
                    {
                        // Fallback for any unlisted label: one attempt only. SecurityOptions.Auto
                        // lets the library choose the connection security, and no Timeout is set
                        // here, so the client's default applies.
                        imapClient = new ImapClient(Constants.sourceHost, port, Constants.sourceEmail, Constants.sourcePass) { SecurityOptions = SecurityOptions.Auto };
                    }
                       catch (Exception exp1)
                       {
                           // With only one attempt, the alert follows this attempt's own text. The
                           // last-resort alert here is IMAPAlert (connection or host), not the
                           // IMAPLoginError that the named branches use.
                           string errorMsg1 = string.Format("{0} exception caught", exp1);
                           Log.WriteErrorLog(" " + errorMsg1 + " in VC.T1NT_L01");
                           if (errorMsg1.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) != -1)
                           {
                               BeginInvokeOnMainThread(delegate
                               {
                                   IMAPLoginAlert();
                               });
                           }
                           else if (errorMsg1.IndexOf("NO LOGIN failed", StringComparison.OrdinalIgnoreCase) != -1)
                           {
                               BeginInvokeOnMainThread(delegate
                               {
                                   IMAPLoginAlert();
                               });
                           }
                           else if (errorMsg1.IndexOf("TimeoutException", StringComparison.OrdinalIgnoreCase) != -1)
                           {
                               BeginInvokeOnMainThread(delegate
                               {
                                   IMAPTimeOutAlert();
                               });
                           }
                           else
                           {
                               BeginInvokeOnMainThread(delegate
                               {
                                   IMAPAlert();
                               });
                           }
                           return 1;
                       }
                }
                // This check runs before success is reported. A null client is logged and returned
                // as 1, with no alert posted.
                if (imapClient == null)
                {
                    Log.WriteErrorLog("imapclient is null in VC.T1NT_L02");
                    return 1;
                }

                // Only this path sets the flag. Other code reads it from Constants.
                Constants.sourceLoginFlag = true;
                return 0;
            }
            catch (Exception exp)
            {
                // This catches failures outside the per-host try blocks, for example a bad port
                // string. It uses the same text-matching rules to
                // pick an alert.
                string errorMsg = string.Format("{0} exception caught", exp);
                // Failures outside the per-host try blocks use the tag for this outer catch.
                Log.WriteErrorLog(" " + errorMsg + " in VC.T1NT_L03");
                if (errorMsg.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    BeginInvokeOnMainThread(delegate
                    {
                        IMAPLoginAlert();
                    });
                }
                else if (errorMsg.IndexOf("NO LOGIN failed", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    BeginInvokeOnMainThread(delegate
                    {
                        IMAPLoginAlert();
                    });
                }
                else if (errorMsg.IndexOf("TimeoutException", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    BeginInvokeOnMainThread(delegate
                    {
                        IMAPTimeOutAlert();
                    });
                }
                else
                {
                    BeginInvokeOnMainThread(delegate
                    {
                        // For an unmatched outer failure the last-resort alert is IMAPAlert.
                        IMAPAlert();
                    });
                }
                return 1;
            }
        }

        /// <summary>
        /// Modal warning for wrong credentials, chosen when the failure text contains "Invalid
        /// Credentials" or "NO LOGIN failed". RunModal blocks the main thread until the user closes
        /// the alert, which is why the login code posts this call rather than calling it from the
        /// worker. Any exception while building or showing the alert is logged under its own tag
        /// and not rethrown.
        /// </summary>
        public void IMAPLoginAlert()
        {
            try
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Email or password is wrong. Please enter valid Email Address or Password.",
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch (Exception exp)
            {
                string errorMsg = string.Format("{0} exception caught", exp);
                Log.WriteErrorLog(" " + errorMsg + " in VC.ILA01");
            }
        }

        /// <summary>
        /// Shown when the failure text contains "TimeoutException"; its text points the user at the
        /// host address. It uses the same modal pattern and catch-and-log handling as the other
        /// alerts.
        /// </summary>
        public void IMAPTimeOutAlert()
        {
            try
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Please enter valid host address.",
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch (Exception exp)
            {
                string errorMsg = string.Format("{0} exception caught", exp);
                Log.WriteErrorLog(" " + errorMsg + " in VC.ITOA01");
            }
        }

        /// <summary>
        /// Last-resort alert for the unlisted-label branch and for the outer catch of
        /// Tab1NextThread_Login. Its text mentions both the internet connection and the host
        /// address.
        /// </summary>
        public void IMAPAlert()
        {
            try
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Please check your internet connection or host address.",
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch(Exception exp)
            {
                string errorMsg = string.Format("{0} exception caught", exp);
                Log.WriteErrorLog(" " + errorMsg + " in VC.IA01");
            }
        }

        /// <summary>
        /// Last-resort alert for the named label branches after all three hosts fail. Its text asks
        /// for the full address with its domain and for IMAP access to be turned on.
        /// </summary>
        public void IMAPLoginError()
        {
            try
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Error in authenticating. Please enter full email address along with domain name (@yourdomain.com) and its password. Make sure its IMAP setting should be turn on.",
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch (Exception exp)
            {
                string errorMsg = string.Format("{0} exception caught",exp);
                Log.WriteErrorLog(" " + errorMsg + " in VC.ILE01");
            }
        }

        /// <summary>
        /// Tries Tab1NextThread_LoginForLib1 first and calls the parameterless Tab1NextThread_Login
        /// overload only if that reports 1. Constants.iLibFlag records which one succeeded: 1 for
        /// the first, 2 for the second. When both report 1, the method returns 1 and leaves
        /// iLibFlag unchanged.
        /// </summary>
        public int IMAPLogin()
        {                       
            if (Tab1NextThread_LoginForLib1() == 1)
            {
                if (Tab1NextThread_Login() == 1)
                {
                    return 1;
                }
                Constants.iLibFlag = 2;
                return 0;
            }
            Constants.iLibFlag = 1;
            return 0;
        }

        /// <summary>
        /// Stops the connection progress indicator. It touches a view, so the worker thread posts
        /// it to the main thread instead of calling it directly.
        /// </summary>
        public void StopTab1ProgressBar()
        {
            ConnectionProgress.StopAnimation(this);
        }

        /// <summary>
        /// Status text setters for the first tab; like the other view helpers here, they run on the
        /// main thread.
        /// </summary>
        public void ChangeTab1StatusTextFailure()
        {
            ConnectionStatus.StringValue = "Unable to connect.";
        }

        public void ChangeTab1StatusTextSuccess()
        {
            ConnectionStatus.StringValue = "Connected";
        }

        /// <summary>
        /// Hides the four controls of the folder-loading status area. UnHideTab2TreeStatusUI below
        /// shows the same four controls.
        /// </summary>
        public void HideTab2TreeStatusUI()
        {
            stopLoad.Hidden = true;
            LoadingFolderCursor.Hidden = true;
            LoadingStatus.Hidden = true;
            FolderStatus.Hidden = true;
        }

        public void UnHideTab2TreeStatusUI()
        {
            stopLoad.Hidden = false;
            LoadingFolderCursor.Hidden = false;
            LoadingStatus.Hidden = false;
            FolderStatus.Hidden = false;
        }

        /// <summary>
        /// Prepares the folder view after a fresh sign-in. It shows and animates the loading
        /// indicator, disables StartBackupButton while folders are analysed, enables stopLoad,
        /// clears FolderStatus and switches to SavingTab.
        /// </summary>
        public void ChangeTab1ToTab2Status()
        {
            UnHideTab2TreeStatusUI();
            LoadingFolderCursor.Hidden = false;
            LoadingFolderCursor.StartAnimation(this);
            StartBackupButton.Enabled = false;
            LoadingStatus.StringValue = "Folder analysing is in progress. Please wait...";
            FolderStatus.StringValue = "";
            stopLoad.Enabled = true;
            TabView.Select(SavingTab);
        }

        /// <summary>
        /// Swaps the source pane for the folder pane, shows the status controls, runs
        /// StartBackupTabClick with this controller as sender, then selects SavingTab. The worker
        /// posts it right after ChangeTab1ToTab2Status, so the two run in that order on the main
        /// thread.
        /// </summary>
        public void CallTab2()
        {
            SourcePane.Hidden = true;
            FolderPane.Hidden = false;
            UnHideTab2TreeStatusUI();
            StartBackupTabClick(this);
            TabView.Select(SavingTab);
        }

        /// <summary>
        /// Used when Constants.connected is already true: it opens the folder pane with no new
        /// login and no new tree load.
        /// </summary>
        public void CallTab2WithoutLogin()
        {
            SourcePane.Hidden = true;
            FolderPane.Hidden = false;
            LoadingFolderCursor.Hidden = false;
            LoadingFolderCursor.StartAnimation(this);
            stopLoad.Hidden = false;
            StartBackupButton.Enabled = false;
            HideTab2TreeStatusUI();
            TabView.Select(SavingTab);
        }

        /// <summary>
        /// DoWork handler of a BackgroundWorker, so it runs off the main thread. Each view change
        /// is posted with BeginInvokeOnMainThread, and the posted blocks run in the order they were
        /// posted. Constants.connected decides between a full sign-in and simply reopening the
        /// folder pane.
        /// </summary>
        private void NextButtonClick_Tab1_Thread(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (Constants.connected == false)
            {
                // On failure the handler sets the status text, stops the progress bar and
                // re-enables the login button so the user can try again; connected stays false.
                if (IMAPLogin() == 1)
                {            
                    BeginInvokeOnMainThread(delegate
                    {
                        ChangeTab1StatusTextFailure();
                    });
                    BeginInvokeOnMainThread(delegate
                    {
                        StopTab1ProgressBar();
                    });
                    Constants.connected = false;
                    BeginInvokeOnMainThread(delegate
                    {
                        EnableTab1LoginButton();
                    });
                    return;
                }
                else
                {
                    // The root tree node takes the email address as its file name, tag and full
                    // path before the table is built from it.
                    nodeTree.Files = Constants.sourceEmail;
                    nodeTree.Tag = Constants.sourceEmail;
                    nodeTree.FullPath = Constants.sourceEmail;
                    BeginInvokeOnMainThread(delegate
                    {
                        ChangeTab1StatusTextSuccess();
                    });
                    BeginInvokeOnMainThread(delegate
                    {
                        StopTab1ProgressBar();
                    });
                    // connected is set on the worker thread, possibly before the posted view
                    // changes run. A later Next click then takes the else branch and skips the
                    // login.
                    Constants.connected = true;
                    BeginInvokeOnMainThread(delegate
                    {
                        ChangeTab1ToTab2Status();
                    });
                    BeginInvokeOnMainThread(delegate
                    {
                        CallTab2();
                    });
                    try
                    {                       
                        // The table's data source and delegate are replaced with ones holding only
                        // the root node. This block is posted to the main thread, and the worker
                        // below starts without waiting for it to run.
                        BeginInvokeOnMainThread(delegate
                        {
                            Tab2DataSourceObj = new Tab2TableDataSource();
                            Tab2DataSourceObj.Tab2TableList.Add(nodeTree);
                            Tab2Table.DataSource = Tab2DataSourceObj;
                            Tab2Table.Delegate = new Tab2TableDelegate(Tab2DataSourceObj);
                        });
                        // A second BackgroundWorker runs treeload_DoWork to load the folders, so
                        // this handler can finish while loading continues.
                        System.ComponentModel.BackgroundWorker treeload = new System.ComponentModel.BackgroundWorker();
                        treeload.DoWork += treeload_DoWork;
                        treeload.RunWorkerAsync();
                        // The login button is re-enabled right away, while the tree load may still
                        // be running.
                        BeginInvokeOnMainThread(delegate
                        {
                            EnableTab1LoginButton();
                        });
                        }
                    catch (Exception exp)
                    {
                        // Only exceptions thrown while posting blocks or starting the worker land
                        // here, and they are printed to the console. The posted blocks run later
                        // on the main thread, outside this try.
                        Console.WriteLine(exp);
                    }
                }
            }
            else
            {
                BeginInvokeOnMainThread(delegate
                {
                    CallTab2WithoutLogin();
                });
                BeginInvokeOnMainThread(delegate
                {
                    EnableTab1LoginButton();
                });
            }

        }

        /// <summary>
        /// Returns folder_name, a directory separator, the name, then "[n]" plus Constants.ext. A
        /// null sender or subject becomes an empty string before the name is built. Only the name
        /// part has invalid characters replaced; folder_name and the suffix are used as given.
        /// </summary>
        public static string get_email_file_path_using_message(MapiMessage msg, int message_num, string folder_name)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            // For example, message_num 7 gives "[7]" followed by Constants.ext. This suffix's
            // length, plus 1 for the separator, is passed as pad_len.
            string pad_with_zero = "[" + message_num + "]" + Constants.ext;
            string from = "";
            string subject = "";
            if (msg.SenderSmtpAddress != null)
            {
                from = msg.SenderSmtpAddress;
            }
            if (msg.Subject != null)
            {
                subject = msg.Subject;
            }

            // folder_name.Length and the suffix length go into the length budget, so
            // get_email_file_name can shorten the subject to fit them.
            var email_file_name = get_email_file_name(from, subject, msg.DeliveryTime, folder_name.Length, (pad_with_zero.Length) + 1, message_num);
            // The character set comes from Path.GetInvalidFileNameChars and depends on the
            // platform. Each such character in the name, such as "/" in a subject, becomes "_".
            foreach (var ch in invalidChars)
            {
                email_file_name = email_file_name.Replace(ch.ToString(), "_");
            }

            // Path.DirectorySeparatorChar joins the folder and the file name, so the separator
            // matches the platform.
            return folder_name + Path.DirectorySeparatorChar + email_file_name + pad_with_zero;
        }

        /// <summary>
        /// This function returns the email file name depanding upon nameformat selected
        /// </summary>
        public static string get_email_file_name(string msg_from, string msg_subject, DateTime msg_date, int folder_name_len, int pad_len, int count)
        {
            // An empty name is returned for nameType 9 and for any value not handled below.
            string file_name = "";
            int msg_subject_len = msg_subject.Length;
            // A fixed allowance for the sender. nameType 1 counts it in place of the sender's real
            // length, while nameType 2 to 8 add it on top of msg_from.Length.
            int msg_from_len = 10;
            // The folder, suffix, subject and sender allowance are measured against this number.
            // When extra_length is positive, only the subject is shortened.
            int MAX_AL_FILE_NAME_LEN = 259;

            // Type 0 gives the subject, "-", then the day-month-year date. Example: a
            // 100-character folder, suffix "[12]" with a 4-character extension (pad_len 9) and a
            // 200-character subject give extra_length = 100+9+200-259 = 50, so the subject keeps
            // its first 150 characters. The date and its "-" are not counted in extra_length.
            if (Constants.nameType == 0)
            {
                int extra_length = folder_name_len + pad_len + msg_subject_len - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                date_str = msg_date.ToString("dd-MM-yyyy");
                if (extra_length <= 0)
                {
                    file_name = msg_subject + "-" + date_str;
                }
                else
                {
                    // The cut applies only to the subject. If the other parts alone go over 259,
                    // the whole subject is cut.
                    file_name = msg_subject.Substring(0, Math.Max(0, msg_subject_len - extra_length)) + "-" + date_str;
                }
            }

            else if (Constants.nameType == 1)
            {
                // Type 1 gives the sender, the subject, then the year-month-day date. The budget
                // counts 11 for the sender (10 plus a separator), whatever its real length.
                int extra_length = folder_name_len + pad_len + msg_subject_len + (msg_from_len + 1) - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                date_str = msg_date.ToString("yyyy-MM-dd");
                if (extra_length <= 0)
                {
                    file_name = msg_from + "-" + msg_subject  + "-" + date_str;
                }
                else
                {
                    file_name = msg_from + "-" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - extra_length)) + "-" + date_str;
                }
            }

            else if (Constants.nameType == 2)
            {
                // Type 2 gives the same layout as type 1 with a day-month-year date. It counts the
                // real sender length plus 12. Example: folder 50, pad_len 9, sender 20, subject
                // 200 give extra_length = 50+9+20+200+12-259 = 32, so the subject keeps 168
                // characters.
                int extra_length = folder_name_len + pad_len + msg_from.Length + msg_subject_len + (msg_from_len + 2) - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                date_str = msg_date.ToString("dd-MM-yyyy");
                if (extra_length <= 0)
                {
                    file_name = msg_from + "-" + msg_subject + "-" + date_str;
                }
                else
                {
                    file_name = msg_from + "-" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - extra_length)) + "-" + date_str;
                }
            }

            else if (Constants.nameType == 3)
            {
                // Type 3 puts the date first, then the sender and subject, with the same budget as
                // type 2.
                int extra_length = folder_name_len + pad_len + msg_from.Length + msg_subject_len + (msg_from_len + 2) - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                date_str = msg_date.ToString("dd-MM-yyyy");
                if (extra_length <= 0)
                {
                    file_name = date_str + "-" + msg_from + "-" + msg_subject;
                }
                else
                {
                    file_name = date_str + "-" + msg_from + "-" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - extra_length));
                }
            }

            else if (Constants.nameType == 4)
            {
                // Type 4 has the same order and budget as type 3, but the date carries the 24-hour
                // time with seconds.
                int extra_length = folder_name_len + pad_len + msg_from.Length + msg_subject_len + (msg_from_len + 2) - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                // The ":" characters are replaced with "_" later by the invalid-character pass.
                date_str = msg_date.ToString("yyyy-MM-dd HH:mm:ss");
                if (extra_length <= 0)
                {
                    file_name = date_str + "-" + msg_from + "-" + msg_subject;
                }
                else
                {
                    file_name = date_str + "-" + msg_from + "-" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - extra_length));
                }
            }

            else if (Constants.nameType == 5)
            {
                int extra_length = folder_name_len + pad_len + msg_from.Length + msg_subject_len + (msg_from_len + 2) - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                // Type 5 makes the name from the delivery time alone: year-month-day, then hour
                // and minute with no seconds. extra_length does not change the result.
                date_str = msg_date.ToString("yyyy-MM-dd-HHmm");
                if (extra_length <= 0)
                {
                    file_name = date_str;
                }
                else
                {
                    file_name = date_str;
                }
            }

            else if (Constants.nameType == 6)
            {
                int extra_length = folder_name_len + pad_len + msg_from.Length + msg_subject_len + (msg_from_len + 2) - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                // Type 6 gives the sender, then the same date-and-time text as type 5. Neither
                // part is shortened.
                date_str = msg_date.ToString("yyyy-MM-dd-HHmm");
                if (extra_length <= 0)
                {
                    file_name = msg_from + "-" + date_str;
                }
                else
                {
                    file_name = msg_from + "-" + date_str;
                }
            }

            else if (Constants.nameType == 7)
            {
                int extra_length = folder_name_len + pad_len + msg_from.Length + msg_subject_len + (msg_from_len + 2) - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                // Type 7 gives a month-day-year date, then the subject, with the sender last. When
                // the name is too long, only the subject in the middle is shortened.
                date_str = msg_date.ToString("MM-dd-yyyy");
                if (extra_length <= 0)
                {
                    file_name = date_str + "-" + msg_subject + "-" + msg_from;
                }
                else
                {
                    file_name = date_str + "-" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - extra_length)) + "-" + msg_from;
                }
            }

            else if (Constants.nameType == 8)
            {
                int extra_length = folder_name_len + pad_len + msg_from.Length + msg_subject_len + (msg_from_len + 2) - MAX_AL_FILE_NAME_LEN;
                string date_str = "";
                // Type 8 follows type 3's order with a year-month-day date.
                date_str = msg_date.ToString("yyyy-MM-dd");
                if (extra_length <= 0)
                {
                    file_name = date_str + "-" + msg_from + "-" + msg_subject;
                }
                else
                {
                    file_name = date_str + "-" + msg_from + "-" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - extra_length));
                }
            }

            else if (Constants.nameType == 9)
            {
                // Type 9 gives an empty name, so the path ends in the separator followed directly
                // by "[n]" and the extension.
                file_name = "";
            }

            return file_name;
        }

        /// <summary>
        /// Sets up dialogs opened by storyboard segues. "aboutus" gets this controller as
        /// Presentor. "activation" also subscribes to HideActButton, so when the dialog raises it,
        /// ActLic is hidden and the product type is read again. Other identifiers get nothing
        /// beyond the base call.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            // A segue with no identifier gives null, which matches neither case.
            string id = segue.Identifier;
            switch (id)
            {
                case "aboutus":
                    (segue.DestinationController as AboutUsDialogue).Presentor = this;
                    break;
                case "activation":
                    var ad = (segue.DestinationController as ActivationDialogue);
                    ad.HideActButton += (object e, EventArgs i) =>
                    {
                        ActLic.Hidden = true;
                        SetProductType();
                    };
                    ad.Presentor = this;
                    break;
            }
        }

        /// <summary>
        /// This reads the product type from the encrypted config and sets the title, the activation
        /// button and the export list to match. It runs at start and after an activation.
        /// </summary>
        public void SetProductType()
        {
            // readfromconfigfile returns "1" when the file is missing or reading fails, and ""
            // when no line holds the key. Both fall to the demo branch below.
            Constants.productType = readfromconfigfile(Constants.configfile, "ProType:");
            if (Constants.productType == "2")
            {
                gettitle(Constants.personalProductName);
                ActLic.Hidden = true;
                ActLic.Enabled = false;
                // The list is cleared before the 14 formats are added, so calling this method
                // again does not duplicate entries. The "3" branch leaves exportType as it is.
                exportType.RemoveAllItems();
                exportType.AddItem("PST");
                exportType.AddItem("EML");
                exportType.AddItem("EMLx");
                exportType.AddItem("MSG");
                exportType.AddItem("HTML");
                exportType.AddItem("MHT");
                exportType.AddItem("CSV");
                exportType.AddItem("MBOX");
                exportType.AddItem("OLM");
                exportType.AddItem("DOC");
                exportType.AddItem("TXT");
                exportType.AddItem("Gmail");
                exportType.AddItem("Outlook.com");
                exportType.AddItem("Yahoo");
            }
            else if (Constants.productType == "3")
            {
                // Business type: business title and hidden, disabled activation button, with the
                // export list left unchanged.
                gettitle(Constants.businessProductName);
                ActLic.Hidden = true;
                ActLic.Enabled = false;
            }
            else
            {
                // Any other value, including "1" from a missing file, shows the demo title and
                // enables the activation button.
                gettitle(Constants.demoProductName);
                ActLic.Hidden = false;
                ActLic.Enabled = true;
            }
        }

        /// <summary>
        /// Opens strFileName under Constants.configfilepath, decrypts each line with
        /// Constants.encdeckey, and returns the text that follows the key from the first decrypted
        /// line containing it. For example, a decrypted "ProType:2" with key "ProType:" gives "2".
        /// The value is cut at the key's length from the start of the line, so the key is expected
        /// at the start of the line.
        /// </summary>
        public string readfromconfigfile(string strFileName, string strDataToRead)
        {
            string strTemp = "";
            string strFilePath = "";
            StreamReader sr;
            string sLine = "";

            try
            {
                // The folder and file name are joined with "/" rather than Path.Combine.
                strFilePath = Constants.configfilepath + "/" + strFileName + "";
                if (File.Exists(strFilePath))
                {
                    // The file is opened for reading only.
                    sr = new StreamReader(new FileStream(strFilePath, FileMode.Open, FileAccess.Read));
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        // Each line is decrypted on its own, so the file holds one encrypted entry
                        // per line.
                        string DecString = Security.Decrypt(sLine, Constants.encdeckey);
                        if (DecString.Contains(strDataToRead))
                        {
                            strTemp = DecString.Substring(strDataToRead.Length);
                            return (strTemp);
                        }
                    }
                    // No line contained the key, so strTemp is still "".
                    return (strTemp);
                }
                else
                {
                    // A missing file gives "1", which SetProductType treats as the demo product.
                    return ("1");
                }
            }
            catch
            {
                // Any exception from opening, reading or decrypting shows a critical modal alert
                // and returns "1". RunModal is an AppKit call, so this path needs the main thread.
                var alert1 = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Critical,
                    MessageText = "Error in reading product config file. ",
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert1.RunModal();
                return ("1");
            }
        }
    }
}
