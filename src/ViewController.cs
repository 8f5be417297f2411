/*
 * Runs the main window of an email backup tool: it fills the source-account list, listens for
 * progress notifications from export threads, keeps a per-folder report table and a progress bar
 * up to date, and ends each run with alerts, log totals and an optional OLM archive step. Most
 * shared state lives in static Constants fields, such as parallel per-folder count lists indexed
 * by fileCount and flags like stopExport and stopLoad. Background workers write these fields and
 * main-thread code reads them. Notification handlers run on the posting thread, so they change
 * counters there and use BeginInvokeOnMainThread for every UI change. The observers are added in
 * ViewDidLoad, so that must run before any export posts progress.
 */
using System;
using System.ComponentModel;
using Foundation;
using AppKit;
using Aspose.Email.Storage.Pst;
using MailBee.ImapMail;
using System.Net;
using System.Collections.Generic;
using System.Timers;

namespace IxvaNex
{
    [Register("ViewController")]
    public partial class ViewController : NSViewController
    {
        List<string> files = new List<string>();
        /// <summary>
        /// Report-table data source; updateexporttable clears and refills its ExportList on every
        /// call rather than editing single rows.
        /// </summary>
        ExportTableDataSource exportTable = new ExportTableDataSource();
        Tab2TableDataSource Tab2DataSourceObj;
        protected Node nodeTreeRoot;
        bool downButton = false;
        /// <summary>
        /// Index of the folder being exported; the progress handlers use it to pick the slot in
        /// each Constants count list, and updateexporttable compares it with the number of selected
        /// folders to tell when every folder is done.
        /// </summary>
        int fileCount = 0;
        System.Timers.Timer exportTimer = new System.Timers.Timer();
        System.Timers.Timer treeloadTimer = new System.Timers.Timer();
        List<Node> filenodes = new List<Node>();
        /// <summary>
        /// Root of the folder tree shown in Tab2Table; treeloadTimer_Elapsed expands it and its
        /// direct children.
        /// </summary>
        protected Node nodeTree;
        bool connect = false;
        /// <summary>
        /// Set to 1 by the first connection alert; both connection alert methods do nothing while
        /// it is 1, so the user sees at most one such alert until it is set to another value.
        /// </summary>
        public int Connection1AlertResponse = 0;
        /// <summary>
        /// True when the user picked Ok in Connection1Alert or when that alert threw; false when
        /// the user picked Cancel.
        /// </summary>
        public static bool Connection1AlertFlag = false;
        public static bool bGoogleDriveAuth = false;
        public static bool bDropBoxAuth = false;
        PathTableDataSource DataSource = new PathTableDataSource();
        PersonalStorage pst;
        FolderInfo fi;
        List<FolderInfo> folds;

        bool filtersOn;
        bool dateFilterOn;
        bool fromFilterOn;
        bool toFilterOn;
        bool subjectFilterOn;
        bool selectiveMailFoldersOn;
        bool onlyExportSentOn;
        bool excludeBodyAttachmentsOn;

        DateTime filterStartDate;
        DateTime filterEndDate;
        string strFromCtrl;
        string strToCtrl;
        string strSubCtrl;
        string[] Tab3Message = new string[4];
        /// <summary>
        /// Expression-bodied, so each read of this property builds a new popup bound to this
        /// controller.
        /// </summary>
        Connection1Popup Connection1PopupWindow => new Connection1Popup(this);

        /// <summary>
        /// Used by the native runtime when it loads the controller registered as "ViewController";
        /// it only passes the native handle to the base class.
        /// </summary>
        public ViewController(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// SetProductType runs after the base call, each time the view is about to appear.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            SetProductType();
        }

        public override void ViewDidLoad()
        {
            // The tree starts as one Root node with no parent and State 2; nodeTreeRoot holds the
            // same instance.
            nodeTree = new Node("Root", "Root", "Root", 0);
            nodeTreeRoot = nodeTree;
            nodeTree.Parent = null;
            nodeTree.State = 2;

            // Each observer is added in its own try block, so a failure in one still lets the next
            // ones be added; all three log the same tag.
            try
            {
                // The string must match exactly the name the export code posts, or the handler is
                // never called.
                NSNotificationCenter.DefaultCenter.AddObserver((NSString)"UpdateProgressBarFromThread1", UpdateProgressBarFromThread1);
            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in VC.VDL0202");
            }

            try
            {
                NSNotificationCenter.DefaultCenter.AddObserver((NSString)"UpdateFailedProgressBarFromGDThread1", UpdateFailedProgressBarFromGDThread1);
            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in VC.VDL0202");
            }


            try
            {
                NSNotificationCenter.DefaultCenter.AddObserver((NSString)"UpdateProgressBarFromGDThread1", UpdateProgressBarFromGDThread1);
            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in VC.VDL0202");
            }

            base.ViewDidLoad();
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        #region UI Updation and Common methods

        /// <summary>
        /// Hides both the host and port labels and their fields; UnHideHostBox shows the same four
        /// controls again.
        /// </summary>
        public void HideHostBox()
        {
            sourceportText.Hidden = true;
            sourcePort.Hidden = true;
            sourcehostText.Hidden = true;
            sourceHost.Hidden = true;
        }

        public void UnHideHostBox()
        {
            sourceportText.Hidden = false;
            sourcePort.Hidden = false;
            sourcehostText.Hidden = false;
            sourceHost.Hidden = false;
        }

        public void EnableTab1LoginButton()
        {
            LoginButton.Enabled = true;
        }

        public void DisableTab1LoginButton()
        {
            LoginButton.Enabled = false;
        }

        public void EnableAuthButton()
        {
            Authorise.Enabled = true;
        }

        public void DisableAuthButton()
        {
            Authorise.Enabled = false;
        }

        public void BringWindowFront()
        {
            View.Window.MakeKeyAndOrderFront(this);
        }

        public void gettitle(string productName)
        {
            View.Window.Title = productName;
        }

        /// <summary>
        /// The sign-in starts only when the system has a network. A server that cannot be reached
        /// is reported by the sign-in itself.
        /// </summary>
        public void GetInternetConnection()
        {
            // GetIsNetworkAvailable only reports that some network interface is up, not that any
            // server responds.
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                LoginCheck();
                return;
            }
            // On failure the bar stops and the status shows failure before a modal alert; the
            // login button is re-enabled afterwards so the user can retry.
            StopTab1ProgressBar();
            ChangeTab1StatusTextFailure();
            var alert = new NSAlert()
            {
                MessageText = "No Internet Connection",
                InformativeText = "Please check your internet connection and try again."
            };
            alert.RunModal();
            EnableTab1LoginButton();
        }

        /// <summary>
        /// Returns the profile folder path, or "Not Found", as set by FindThunderbirdPath.
        /// </summary>
        public string isthunderbirdinstalled()
        {
            FindThunderbirdPath();
            return Constants.tbPathDisp;
        }

        /// <summary>
        /// This ends every export run on the main thread: the report table shows each folder's
        /// counts, then FinishExport gives the alerts, the log totals and the report button.
        /// </summary>
        public void resetFunctiononMainUI()
        {
            updateexporttable();
            FinishExport();
        }

        /// <summary>
        /// Rebuilds the whole report table from five parallel Constants lists (selected folders,
        /// item counts, exported, failed, status) and switches the spinners as the run moves on.
        /// </summary>
        public void updateexporttable()
        {
            // When at least one folder has been counted, the first spinner is replaced by the
            // second.
            if (Constants.fileCountdisp > 0)
            {
                HideExportCursor();
                ShowExport2Cursor();
            }

            // When fileCount equals the number of selected folders, every folder has been handled,
            // so the second spinner is hidden too.
            if (fileCount == Constants.selectedFiles.Count)
            {
                HideExport2Cursor();
            }

            totalFolders.StringValue = "Total Exported Folders : " + Constants.iCurMsgFilesCount.ToString();
            try
            {
                exportTable.ExportList.Clear();
                // Before any exported count exists, one row is shown for the first folder with 0
                // exported and 0 failed; this needs index 0 in selectedFiles, totItemCountlist and
                // exportStatlist, or the exception is caught, no row is added and the table is not
                // reloaded.
                if (Constants.totExportedCountlist.Count == 0)
                {
                    exportTable.ExportList.Add(new ExportTable(Constants.sourceEmail + "/" + Constants.selectedFiles[0].FullPath, Constants.totItemCountlist[0].ToString(), "0", "0", Constants.exportStatlist[0]));
                }
                else
                {
                    // Row i is added only when all five lists reach index i; for example, with
                    // fileCountdisp 3 and only two failed counts, rows 0 and 1 are shown.
                    for (int i = 0; i < Constants.fileCountdisp; i++)
                    {
                        if (Constants.selectedFiles.Count >= i + 1 && Constants.totItemCountlist.Count >= i + 1 && Constants.totExportedCountlist.Count >= i + 1 && Constants.totFailedCountlist.Count >= i + 1 && Constants.exportStatlist.Count >= i + 1)
                        {
                            exportTable.ExportList.Add(new ExportTable(Constants.sourceEmail + "/" + Constants.selectedFiles[i].FullPath, Constants.totItemCountlist[i].ToString(), Constants.totExportedCountlist[i].ToString(), Constants.totFailedCountlist[i].ToString(), Constants.exportStatlist[i]));
                        }
                    }
                }
                // The delegate is rebuilt with the refilled data source before reloading, so the
                // table and delegate read the same list.
                this.ExportTable.DataSource = exportTable;
                this.ExportTable.Delegate = new ExportTableDelegate(exportTable);
                this.ExportTable.ReloadData();
                // Scrolls to the newest row, index fileCountdisp - 1.
                this.ExportTable.ScrollRowToVisible(Constants.fileCountdisp - 1);

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Builds the source list of account types as one section, adds it, then expands it and
        /// selects an entry; any exception leaves the list as far as it was built.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            try
            {
                //-----------------SourceList Email Accounts------------------------//
                EmailSource.Initialize();
                // create a single section
                var acct = new SourceListItem("Email Source");
                // Entries appear in this order; some icon files are shared by several entries, and
                // generic server choices use the same imap icon.
                acct.AddItem("1&1 Mail", "one&1.png");
                acct.AddItem("163", "onesixthree.png");
                acct.AddItem("AIM", "aim.png");
                acct.AddItem("Amazon Workmail", "amazon.png");
                acct.AddItem("AOL", "aol.png");
                acct.AddItem("Arcor", "arcor.png");
                acct.AddItem("Aruba", "arcor.png");
                acct.AddItem("AT&T", "atnt.png");
                acct.AddItem("Axigen", "axigen.png");
                acct.AddItem("BOL", "bol.png");
                acct.AddItem("BlueHost", "bluehost.png");
                acct.AddItem("BT Mail (btinternet)", "bt.png");
                acct.AddItem("BTOpenWorld Mail", "talk21.png");
                acct.AddItem("Centurylink", "century.png");
                acct.AddItem("Charter Mail", "charter.png");
                acct.AddItem("Comcast", "Comcast.png");
                acct.AddItem("Cox Mail", "cox.png");
                acct.AddItem("DreamHost", "dreamhost.png");
                acct.AddItem("EarthLink", "arcor.png");
                acct.AddItem("FastMail", "fastmail.png");
                acct.AddItem("Fastweb Mail", "fastweb.png");
                acct.AddItem("FTP Email Accounts", "imap.png");
                acct.AddItem("IBM Verse", "ibmv.png");
                acct.AddItem("IceWarp Cloud", "icewarp.png");
                acct.AddItem("iCloud", "icloud.png");
                acct.AddItem("IMAP Server", "imap.png");
                acct.AddItem("ISP (Internet Service Provider)", "imap.png");
                acct.AddItem("Gmail", "gmail.png");
                acct.AddItem("GMX", "gmx.png");
                acct.AddItem("GoDaddy", "godaddy.png");
                acct.AddItem("G Suite", "g-suite.png");
                acct.AddItem("Horde Webmail", "horde.png");
                acct.AddItem("HostGator", "hostgator.png");
                acct.AddItem("HostMonster", "hostmonster.png");
                acct.AddItem("Hotmail", "outlook.png");
                acct.AddItem("KPN Mail", "kpn.png");
                acct.AddItem("Libero Mail", "libero.png");
                acct.AddItem("Lycos Mail", "lycos.png");
                acct.AddItem("Mail.ru", "mailRU.png");
                acct.AddItem("Mail2World", "mail2world.png");
                acct.AddItem("MWEB Webmail", "mweb.png");
                acct.AddItem("NameCheap", "arcor.png");
                acct.AddItem("NAVER", "naver.png");
                acct.AddItem("Network Solutions", "arcor.png");
                acct.AddItem("O2PL.com", "o2pl.png");
                acct.AddItem("Office 365", "office365.png");
                acct.AddItem("Outlook.com", "outlook.png");
                acct.AddItem("Proton Mail", "proton.png");
                acct.AddItem("QQ.com", "qqCom.png");
                acct.AddItem("Rackspace", "rackspace.png");
                acct.AddItem("Rediffmail", "rediffmail.png");
                acct.AddItem("Roundcube Webmail", "roundcube.png");
                acct.AddItem("Sapo", "sapo.png");
                acct.AddItem("Shaw Mail", "shaw.png");
                acct.AddItem("SiteGround", "siteground.png");
                acct.AddItem("Sky Mail", "skymail.png");
                acct.AddItem("SmarterMail", "smarter.png");
                acct.AddItem("SquirrelMail Webmail", "squirrel.png");
                acct.AddItem("Stofa Mail", "stofa.png");
                acct.AddItem("Swisscom Bluewin", "swisscombluewin.png");
                acct.AddItem("Talk21 Mail", "talk21.png");
                acct.AddItem("Telenet", "telenet.png");
                acct.AddItem("Telstra Mail", "telstra.png");
                acct.AddItem("Telus Mail", "telus.png");
                acct.AddItem("Tiscali", "tiscali.png");
                acct.AddItem("T-Online Mail", "tonline.png");
                acct.AddItem("Verizon Mail (AOL Users)", "vaol.png");
                acct.AddItem("Verizon Mail (Yahoo Users)", "vyahoo.png");
                acct.AddItem("Videotron", "videotron.png");
                acct.AddItem("Virgin Media", "virgin.png");
                acct.AddItem("Wanadoo Mail", "wanadoo.png");
                acct.AddItem("Web.de", "webDE.png");
                acct.AddItem("Webmail", "imap.png");
                acct.AddItem("Windstream", "windstream.png");
                acct.AddItem("Yahoo Mail", "yahoo.png");
                acct.AddItem("Yahoo Small Business Mail", "yahoo-sb.png");
                acct.AddItem("Yandex", "yandex.png");
                acct.AddItem("Yeah", "yeah.png");
                acct.AddItem("Zimbra Cloud", "zimbra.png");
                acct.AddItem("Zoho Mail", "zoho.png");

                EmailSource.AddItem(acct);
                EmailSource.ReloadData();
                // A null item with true expands every top-level item and its children, which opens
                // the single section.
                EmailSource.ExpandItem(null, true);
                // With the section expanded, row 0 is the section header and row 1 is the first
                // account entry.
                EmailSource.SelectRow(1, true);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Timer Elapsed events arrive on a worker thread, so the reload and expansion run on the
        /// main thread; only the root and its direct children are expanded, because expandChildren
        /// is false.
        /// </summary>
        private void treeloadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Tab2Table.ReloadData();
                    Tab2Table.ExpandItem(nodeTree, false);
                    // A root that is not a group has no leaf list to walk, so the method stops
                    // after expanding the root.
                    if (nodeTree.IsItemGroup == false)
                    {
                        return;
                    }
                    foreach (Node child in nodeTree.leaf)
                    {
                        Tab2Table.ExpandItem(child, false);
                    }
                }
                catch
                {

                }
            });
        }

        /// <summary>
        /// Sorts IMAP folder names into Constants.firstlist by depth, so parents come before
        /// children. For example, with delimiter "/" and folders Inbox, Inbox/Work and
        /// Inbox/Work/Old, the first pass adds Inbox to firstlist. Then num 2 moves Inbox/Work and
        /// num 3 moves Inbox/Work/Old. The lists are appended to without being cleared here.
        /// </summary>
        public void OrganizeFolder(FolderCollection imapFolderInfoCollection, ref string strDelimiter)
        {
            try
            {
                // Starts as "/" and keeps that value when the collection is empty; otherwise it
                // ends as the delimiter of the last folder, which is also returned through
                // strDelimiter.
                string strdelimiter = "/";
                foreach (Folder imapFolderInfo in imapFolderInfoCollection)
                {
                    // A name that contains its delimiter is nested and waits in secondlist; a name
                    // without it is top level and goes straight to firstlist.
                    if (imapFolderInfo.Name.IndexOf(imapFolderInfo.Delimiter) != -1)
                    {
                        Constants.secondlist.Add(imapFolderInfo.Name);
                    }
                    else
                    {
                        Constants.firstlist.Add(imapFolderInfo.Name);
                    }
                    strdelimiter = imapFolderInfo.Delimiter;
                    strDelimiter = imapFolderInfo.Delimiter;
                }

                int num = 2;
                while (Constants.secondlist.Count > 0)
                {
                    // thirdlist is a snapshot, because removing items from secondlist while
                    // looping over it would throw.
                    Constants.thirdlist.Clear();
                    foreach (string sNames in Constants.secondlist)
                    {
                        Constants.thirdlist.Add(sNames);
                    }

                    foreach (string sNames in Constants.thirdlist)
                    {
                        // Every name is split with the one delimiter kept from the loop above, not
                        // with its own folder's delimiter.
                        string[] parts = (sNames.Split(strdelimiter));
                        if (parts.Length == num)
                        {
                            Constants.firstlist.Add(sNames);
                            Constants.secondlist.Remove(sNames);
                        }
                    }
                    num++;
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// BackgroundWorker DoWork body: getTreeview runs on the worker thread, then the UI is
        /// updated on the main thread. Both branches stop the spinner, re-enable the backup button
        /// and set foldersLoaded; only the status text tells an abort from a finished analysis.
        /// </summary>
        private void treeload_DoWork(object sender, DoWorkEventArgs e)
        {
            getTreeview();
            if (Constants.stopLoad == true)
            {
                BeginInvokeOnMainThread(() =>
                {
                    LoadingFolderCursor.StopAnimation(this);
                    LoadingFolderCursor.Hidden = true;
                    LoadingStatus.StringValue = "Folder analysis is aborted.";
                    stopLoad.Hidden = true;
                    StartBackupButton.Enabled = true;
                    Constants.foldersLoaded = true;
                });
            }
            else
            {
                BeginInvokeOnMainThread(() =>
                {
                    LoadingFolderCursor.StopAnimation(this);
                    LoadingFolderCursor.Hidden = true;
                    LoadingStatus.StringValue = "Analysis Complete.";
                    stopLoad.Hidden = true;
                    StartBackupButton.Enabled = true;
                    Constants.foldersLoaded = true;
                });
            }
        }

        /// <summary>
        /// Checks for the Thunderbird profile folder under the user's home Library and stores the
        /// result in tbPathDisp and tbisInstalled; it also resets applemailPath to "Not Found".
        /// </summary>
        public void FindThunderbirdPath()
        {
            try
            {
                Constants.applemailPath = "Not Found";
                string tbPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                tbPath = tbPath + "/Library/Thunderbird/Profiles";
                try
                {
                    if (System.IO.Directory.Exists(tbPath))
                    {
                        Constants.tbPathDisp = tbPath;
                        Constants.tbisInstalled = true;

                    }
                    else
                    {
                        Constants.tbPathDisp = "Not Found";
                        Constants.tbisInstalled = false;
                    }
                }
                catch
                {
                    Constants.tbPathDisp = "Not Found";
                    Constants.tbisInstalled = false;
                }
            }
            catch
            {
                Constants.tbPathDisp = "Not Found";
                Constants.tbisInstalled = false;
            }
        }

        /// <summary>
        /// Closes an export run. It builds the OLM archive if that format was chosen, shows the
        /// result alert and the trial notice, writes totals to the log, opens the destination for
        /// file exports and sets the final UI state.
        /// </summary>
        public void FinishExport()
        {
            try
            {
                ShowXButton();

                if (Constants.exportType == "OLM")
                {
                    try
                    {
                        // The archive name carries the time as day-month-year hour-minute, so runs
                        // in different minutes get different names.
                        string timeAppend = DateTime.Now.ToString("dd-MM-yyyy HH-mm");
                        string olmFileName = "Outlook for Mac Archive_" + timeAppend + ".olm";
                        string olmPath = Constants.destination + "/" + olmFileName;
                        CreateOLMFile(Constants.destination, olmPath);

                    }
                    catch (Exception ed)
                    {
                        string str = string.Format("{0} exception caught", ed);
                        Log.WriteErrorLog(" " + str + " in VC.MTCP01");
                    }

                    // Deleting the Local subfolder is in its own try block, so it is attempted
                    // even when building the archive failed.
                    try
                    {
                        System.IO.Directory.Delete(Constants.destination + "/Local", true);
                    }
                    catch (Exception ed)
                    {
                        string str = string.Format("{0} exception caught", ed);
                        Log.WriteErrorLog(" " + str + " in VC.MTCP02");
                    }
                }

                var report = new NSAlert();
                // stopExport decides between the aborted and completed texts; both point to the
                // destination folder.
                if (Constants.stopExport)
                {
                    report.MessageText = "Conversion Aborted";
                    report.InformativeText = "Email Backup process is aborted. Please check the destination folder : " + Constants.destination;
                    report.Icon = NSImage.ImageNamed(NSImageName.Caution);
                }
                else
                {
                    report.MessageText = "Conversion Completed";
                    report.InformativeText = "Email Backup process is completed. Please check the destination folder : " + Constants.destination;
                    report.Icon = NSImage.ImageNamed(NSImageName.Caution);
                }
                report.AddButton("Ok");
                report.AddButton("Cancel");
                var result = report.RunModal();
                // productType "1" adds the trial notice after the report alert, whatever button
                // was pressed.
                if (Constants.productType == "1")
                {
                    var alert = new NSAlert()
                    {
                        MessageText = "Trial Version",
                        InformativeText = "Demo version will only convert first 25 emails. To perform full conversion, purchase full version of the software.",
                        Icon = NSImage.ImageNamed(NSImageName.Caution)

                    };
                    alert.RunModal();
                }
                // 1000 is the first button's return code, here "Ok", which opens the saving log on
                // the Desktop with its default application.
                if (result == 1000)
                {

                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "/MineNix/EmailBackup/SavingLog.txt") { UseShellExecute = true });

                }

                // Processed folders are selected minus skipped; for example, 10 selected and 2
                // skipped logs "8/10".
                int totalFolder = 0;
                try
                {
                    totalFolder = Constants.selectedFiles.Count - Constants.skippedCount;
                }
                catch
                {

                }
                try
                {
                    Log.WriteLog("Total Folders Processed :" + totalFolder.ToString() + "/" + Constants.selectedFiles.Count.ToString());
                    Log.WriteLog("Total Folders Skipped :" + Constants.skippedCount.ToString());
                    Log.WriteLog("Total Messages Converted : " + Constants.emailCount.ToString());
                    Log.WriteLog("Total Messages Failed : " + Constants.FailedemailCount.ToString());
                    Log.WriteLog("\n");
                    if (Constants.stopExport)
                    {
                        Log.WriteLog("Conversion aborted.");
                    }
                    else
                    {
                        Log.WriteLog("Conversion completed successfully");
                    }
                    Log.WriteLog("----------------------------------------------");
                }
                catch (Exception ex)
                {
                    string str = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + str + " in VC.MTCP05");
                }


                // For the listed account and cloud export types the destination is not opened; for
                // any other type it is opened through the shell.
                if ((Constants.exportType != "Gmail" && Constants.exportType != "Yahoo" && Constants.exportType != "G Suite" && Constants.exportType != "Outlook.com" && Constants.exportType != "Office 365" && Constants.exportType != "GoogleDrive" && Constants.exportType != "Dropbox" && Constants.exportType != "IMAP" && Constants.exportType != "Rediffmail"))
                {

                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Constants.destination) { UseShellExecute = true });

                }
                // The destination is cleared, so the next run must set it again; the stop button
                // becomes "View Report" and the bar is set to full.
                Constants.destination = null;
                StopExport.Title = "View Report";
                HideExport2Cursor();
                exportProgress.DoubleValue = 100.00;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Asks once whether to retry after a lost connection; button codes 1000 and 1001 are the
        /// first ("Ok") and second ("Cancel") buttons. An exception here sets the flag to true, the
        /// same as Ok.
        /// </summary>
        public void Connection1Alert()
        {
            try
            {
                if (Connection1AlertResponse != 1)
                {
                    var con = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        InformativeText = "Connection lost. Please make sure your system is connected to internet. Try Again?",
                        MessageText = "Connection lost"
                    };
                    con.AddButton("Ok");
                    con.AddButton("Cancel");
                    var result = con.RunModal();
                    Connection1AlertResponse = 1;
                    if (result == 1000)
                    {
                        Connection1AlertFlag = true;
                    }
                    if (result == 1001)
                    {
                        Connection1AlertFlag = false;
                    }
                }
            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in VC.C1A01");
                Connection1AlertFlag = true;
            }
        }

        /// <summary>
        /// Shows a one-button warning with no choice; failures are only logged.
        /// </summary>
        public void MboxErrorAlert()
        {
            try
            {
                var con = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),

                    MessageText = "Error in creating mbox file."
                };
                con.RunModal();

            }
            catch (Exception ex)
            {
                string str = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + str + " in VC.MEA01");
            }
        }

        /// <summary>
        /// Uses the same one-alert gate as Connection1Alert but offers no choice and leaves
        /// Connection1AlertFlag unchanged.
        /// </summary>
        public void Connection1Alert1()
        {
            try
            {
                if (Connection1AlertResponse != 1)
                {
                    var con = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),

                        InformativeText = "Server connection failure. Couldn't not connect to server.",
                        MessageText = "Connection lost"
                    };
                    con.RunModal();
                    Connection1AlertResponse = 1;

                }
            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in VC.C1A01");
            }
        }
        /// <summary>
        /// Opens a stream to a public web site and returns true if that succeeds, disposing the
        /// stream and client; any exception is logged and gives false. The call blocks until the
        /// response or the error arrives.
        /// </summary>
        public bool CheckForInternetConnection1()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (client.OpenRead("http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in VC.CFIC1.01");
                return false;
            }
        }

        /// <summary>
        /// Called once for each exported message. It adds to the folder's exported count and to the
        /// global totals on the posting thread, then refreshes the table and bar on the main
        /// thread. For example, with ProgressValue 20, fileCount 1, iFileIndexForProgress 5 and 10
        /// items in the folder, the bar is set to 20 + 5 * (20 / 10) = 30.
        /// </summary>
        public void UpdateProgressBarFromThread1(NSNotification nSNotification)
        {
            try
            {
                Constants.totExportedCountlist[fileCount]++;
                Constants.emailCount++;
                Constants.iTotCountG++;
                BeginInvokeOnMainThread(() =>
                {
                    updateexporttable();
                });
                // Whole folders already done give fileCount * ProgressValue; the share of the
                // current folder is added in proportion to the items handled.
                Constants.IntermediateProgress = fileCount * Constants.ProgressValue + Constants.iFileIndexForProgress * ((double)(Constants.ProgressValue / Constants.totItemCountlist[fileCount]));
                BeginInvokeOnMainThread(() =>
                {
                    UpdateIntermediateProgressBar();
                });

            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in UPBFT1.01");
            }

        }

        /// <summary>
        /// Same steps as UpdateProgressBarFromThread1 for a different notification name, plus a
        /// console trace.
        /// </summary>
        public void UpdateProgressBarFromGDThread1(NSNotification nSNotification)
        {
            try
            {
                Console.WriteLine("1");
                Constants.totExportedCountlist[fileCount]++;
                Constants.emailCount++;
                Constants.iTotCountG++;
                BeginInvokeOnMainThread(() =>
                {
                    updateexporttable();
                });
                Constants.IntermediateProgress = fileCount * Constants.ProgressValue + Constants.iFileIndexForProgress * ((double)(Constants.ProgressValue / Constants.totItemCountlist[fileCount]));
                BeginInvokeOnMainThread(() =>
                {
                    UpdateIntermediateProgressBar();
                });

            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in UPBFGDT.01");
            }

        }

        /// <summary>
        /// Failure counterpart: it adds to the folder's failed count and FailedemailCount but not
        /// to emailCount or iTotCountG, then moves the bar with the same formula.
        /// </summary>
        public void UpdateFailedProgressBarFromGDThread1(NSNotification nSNotification)
        {
            try
            {
                Constants.totFailedCountlist[fileCount]++;
                Constants.FailedemailCount++;
                BeginInvokeOnMainThread(() =>
                {
                    updateexporttable();
                });
                Constants.IntermediateProgress = fileCount * Constants.ProgressValue + Constants.iFileIndexForProgress * ((double)(Constants.ProgressValue / Constants.totItemCountlist[fileCount]));
                BeginInvokeOnMainThread(() =>
                {
                    UpdateIntermediateProgressBar();
                });

            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in UPBFGDT.01");
            }

        }

        /// <summary>
        /// Copies Constants.dProgress to the bar; it does not switch threads itself, so it must be
        /// called on the main thread.
        /// </summary>
        public void UpdateProgressBarFromThread2()
        {
            try
            {
                exportProgress.DoubleValue = Constants.dProgress;
            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in UPBFT2.01");
            }
        }

        /// <summary>
        /// Copies the value computed by the progress handlers to the bar; they call it through
        /// BeginInvokeOnMainThread for that reason.
        /// </summary>
        public void UpdateIntermediateProgressBar()
        {
            try
            {
                exportProgress.DoubleValue = Constants.IntermediateProgress;
            }
            catch (Exception ex2)
            {
                string str = string.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + str + " in UpdateIntermediateProgressBar func");
            }
        }

        #endregion
    }
}
