/*
 * Handles the button, pop-up and list actions of the main view controller of a mail backup window.
 * Users pick a mail source and log in, switch among three tabs, keep the from/to day pop-ups in
 * step with month and year, and start or stop a backup. The handlers share state with each other
 * and with background work through static fields on Constants, such as selectedSource,
 * selectedFiles, stopExport and stopLoad. A typical path runs from SourceListViewClick, which
 * records the source and shapes the login form, to LoginClick, which validates it and queues
 * GetInternetConnection. StartBackupClick then gathers the checked folder nodes and starts a
 * BackgroundWorker for either an IMAP upload or a file export, while StopExportClick and
 * stopLoadClick raise the stop flags.
 */
using System;
using AppKit;
using Foundation;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Drawing;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients;
using Aspose.Email.Mail;

namespace IxvaNex
{
    public partial class ViewController : NSViewController
    {
        #region IBActions

        /// <summary>
        /// Each Action attribute exports the partial method under the quoted Objective-C selector.
        /// The selector string, not the C# name, is what a control's action is matched against, so
        /// renaming a method is safe but changing the string breaks the connection. The bodies are
        /// the partial implementations further down.
        /// </summary>
        [Action("firstHelpClick:")]
        partial void firstHelpClick(NSObject sender);

        [Action("fromMonthClick:")]
        partial void fromMonthClick(NSObject sender);

        [Action("fromYearClick:")]
        partial void fromYearClick(NSObject sender);

        [Action("helpBtn:")]
        partial void helpBtn(NSObject sender);

        [Action("LoginClick:")]
        partial void LoginClick(NSObject sender);

        [Action("ReportTabClick:")]
        partial void ReportTabClick(NSObject sender);

        [Action("ResetClick:")]
        partial void ResetClick(NSObject sender);

        [Action("SelectiveFolderClick:")]
        partial void SelectiveFolderClick(NSObject sender);

        [Action("SelectSourceTabClick:")]
        partial void SelectSourceTabClick(NSObject sender);

        [Action("SourceListViewClick:")]
        partial void SourceListViewClick(NSObject sender);

        [Action("StartBackupClick:")]
        partial void StartBackupClick(NSObject sender);

        [Action("StartBackupTabClick:")]
        partial void StartBackupTabClick(NSObject sender);

        [Action("StopExportClick:")]
        partial void StopExportClick(NSObject sender);

        [Action("stopLoadClick:")]
        partial void stopLoadClick(NSObject sender);

        [Action("supportBtn:")]
        partial void supportBtn(NSObject sender);

        [Action("tomonthClick:")]
        partial void tomonthClick(NSObject sender);

        [Action("toYearClick:")]
        partial void toYearClick(NSObject sender);


        /// <summary>
        /// Picks the help page from Constants.selectedSource, which SourceListViewClick sets. Both
        /// Google entries share one link and both Yahoo entries another. Every source without its
        /// own case, including an unset null value, falls through to the generic IMAP help link.
        /// UseShellExecute is set so the URL goes to the system's default handler instead of being
        /// started as a program.
        /// </summary>
        partial void firstHelpClick(NSObject sender)
        {
            switch (Constants.selectedSource)
            {
                case "GMX":
                    Process.Start(new ProcessStartInfo(Constants.GMX_HELP_LINK) { UseShellExecute = true });
                    break;
                case "AOL":
                    Process.Start(new ProcessStartInfo(Constants.AOL_HELP_LINK) { UseShellExecute = true });
                    break;
                case "G Suite":
                case "Gmail":
                    Process.Start(new ProcessStartInfo(Constants.GMAIL_HELP_LINK) { UseShellExecute = true });
                    break;
                case "Proton Mail":
                    Process.Start(new ProcessStartInfo(Constants.PROTON_HELP_LINK) { UseShellExecute = true });
                    break;
                case "Yahoo Mail":
                    Process.Start(new ProcessStartInfo(Constants.YAHOO_HELP_LINK) { UseShellExecute = true });
                    break;
                case "Yahoo Small Business Mail":
                    Process.Start(new ProcessStartInfo(Constants.YAHOO_HELP_LINK) { UseShellExecute = true });
                    break;
                case "Yandex":
                    Process.Start(new ProcessStartInfo(Constants.YANDEX_HELP_LINK) { UseShellExecute = true });
                    break;
                default:
                    Process.Start(new ProcessStartInfo(Constants.IMAPHELPURL) { UseShellExecute = true });
                    break;
            }
        }

        /// <summary>
        /// Trims or restores the start-day pop-up fromdate when the start month changes. For Feb
        /// the year decides the last day: 2024 gives 2024 % 4 == 0 and 2024 % 100 != 0, so it is a
        /// leap year and 29 stays. For 1900 the % 100 test fails and 1900 % 400 is 300, so days
        /// stop at 28, while 2000 passes through % 400 and is leap. Any other month gets 29, 30 and
        /// 31 appended again. Titles are read with int.Parse, so the year and day pop-ups must hold
        /// only numeric titles.
        /// </summary>
        partial void fromMonthClick(NSObject sender)
        {
            if (frommonth.SelectedItem.Title == "Feb")
            {
                int year = int.Parse(fromyear.SelectedItem.Title);
                if ((year % 4 == 0) && ((year % 100 != 0) || (year % 400 == 0)))
                {
                    // The selection moves before the removals, so a chosen 30 or 31 is already on
                    // a day that stays. With days listed from 1 at index 0, index 28 is the entry
                    // 29.
                    if (int.Parse(fromdate.SelectedItem.Title) > 29)
                    {
                        fromdate.SelectItem(28);
                    }


                    // Each removal has its own try, so a title that is already gone does not skip
                    // the removals after it.
                    try
                    {
                        fromdate.RemoveItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.RemoveItem("31");
                    }
                    catch
                    {
                    }

                }
                else
                {

                    // In a common year 29 goes as well, so any chosen day above 28 falls back to
                    // index 27, the entry 28 in a list that starts at 1.
                    if (int.Parse(fromdate.SelectedItem.Title) > 28)
                    {
                        fromdate.SelectItem(27);
                    }

                    try
                    {
                        fromdate.RemoveItem("29");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.RemoveItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.RemoveItem("31");
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // The selected index is read before appending so the same position can be selected
                // again afterwards. AppKit removes an existing item with the same title before
                // adding the new one at the end. Appending 29, 30 and 31 in that order therefore
                // always leaves them at the tail in ascending order, whether or not they were
                // present.
                nint indexOfSelectedItem = fromdate.IndexOfSelectedItem;
                try
                {
                    fromdate.AddItem("29");
                }
                catch
                {
                }

                try
                {
                    fromdate.AddItem("30");
                }
                catch
                {
                }
                try
                {
                    fromdate.AddItem("31");
                }
                catch
                {
                }
                // The earlier selection is restored by position. Days 1 to 28 keep their places
                // when 29 to 31 are appended after them, so a day up to 28 stays the same day.
                fromdate.SelectItem(indexOfSelectedItem);
            }
        }

        /// <summary>
        /// Applies the same Feb rules as fromMonthClick when the start year changes, testing the
        /// year first and the month second. In a leap year Feb gets 29 back and loses 30 and 31,
        /// and other months get 30 and 31 back. In a common year Feb drops 29, 30 and 31, and other
        /// months get all three back. For example, moving from 2023 to 2024 while Feb is shown
        /// re-adds 29, and moving back removes it.
        /// </summary>
        partial void fromYearClick(NSObject sender)
        {
            int year = int.Parse(fromyear.SelectedItem.Title);
            if ((year % 4 == 0) && ((year % 100 != 0) || (year % 400 == 0)))
            {
                if (frommonth.SelectedItem.Title == "Feb")
                {
                    // A day above 29 can only be chosen while 30 or 31 are still listed, and then
                    // the selection moves to index 28. Otherwise 29 is appended, bringing it back
                    // after a common-year Feb had dropped it. An existing 29 is moved to the end,
                    // and removing 30 and 31 afterwards leaves 29 directly after 28 in either
                    // case.
                    if (int.Parse(fromdate.SelectedItem.Title) > 29)
                    {
                        try
                        {
                            fromdate.SelectItem(28);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            fromdate.AddItem("29");
                        }
                        catch
                        {
                        }
                    }


                    // These removals run for every leap-year Feb, whichever of the two branches
                    // above was taken.
                    try
                    {
                        fromdate.RemoveItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.RemoveItem("31");
                    }
                    catch
                    {
                    }

                }
                else
                {
                    // Only 30 and 31 are appended in this branch. The selection is restored by
                    // index afterwards, as in fromMonthClick.
                    nint selIndex = fromdate.IndexOfSelectedItem;
                    try
                    {
                        fromdate.AddItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.AddItem("31");
                    }
                    catch
                    {
                    }

                    fromdate.SelectItem(selIndex);
                }
            }
            else
            {
                // Common-year Feb: the same trimming as the common-year branch of fromMonthClick,
                // with a day above 28 falling back to index 27.
                if (frommonth.SelectedItem.Title == "Feb")
                {
                    if (int.Parse(fromdate.SelectedItem.Title) > 28)
                    {
                        fromdate.SelectItem(27);
                    }


                    try
                    {
                        fromdate.RemoveItem("29");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.RemoveItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.RemoveItem("31");
                    }
                    catch
                    {
                    }

                }
                else
                {
                    // Common-year months other than Feb get all three late days back, with the
                    // chosen position kept across the appends.
                    nint selIndex = fromdate.IndexOfSelectedItem;
                    try
                    {
                        fromdate.AddItem("29");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.AddItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        fromdate.AddItem("31");
                    }
                    catch
                    {
                    }

                    fromdate.SelectItem(selIndex);
                }
            }
        }

        /// <summary>
        /// Opens a fixed help page in the default browser, whatever source is selected.
        /// </summary>
        partial void helpBtn(NSObject sender)
        {
            Process.Start(new ProcessStartInfo("https://www.minenix.example/email-backup/") { UseShellExecute = true });
        }

        /// <summary>
        /// Validates the login form on the source tab. If every check passes, it shows the
        /// connection spinner and status label and queues GetInternetConnection on the main thread.
        /// The checks run in a fixed order: email, password, host (only while its field is
        /// visible), port (only while visible), then an @ in the email. Each failure shows a modal
        /// alert, re-enables the login button and returns, so a click produces at most one alert.
        /// </summary>
        partial void LoginClick(NSObject sender)
        {
            // The button is disabled first, so no second click reaches this handler while an alert
            // or the connection check is pending. Every early return below turns it back on.
            DisableTab1LoginButton();
            // The port is copied into Constants.sourcePort before any check, so it is updated even
            // when the click ends on an alert.
            Constants.sourcePort = sourceportText.StringValue;
            if (sourceemailText.StringValue.Length == 0)
            {
                NSAlert alert = new NSAlert();
                alert.MessageText = "Email Address is missing";
                alert.InformativeText = "You have not entered any email address, please enter email address.";
                alert.RunModal();
                // Re-enabling goes through BeginInvokeOnMainThread here and in each later failure
                // branch.
                BeginInvokeOnMainThread(() => { EnableTab1LoginButton(); });
                return;
            }
            if (sourcepassText.StringValue.Length == 0)
            {
                NSAlert alert = new NSAlert();
                alert.MessageText = "Password is missing";
                alert.InformativeText = "You have not entered password, please enter password.";
                alert.RunModal();
                BeginInvokeOnMainThread(() => { EnableTab1LoginButton(); });
                return;
            }


            // Hidden is read straight from the field, so an empty host or port blocks login only
            // while that field is visible.
            if (sourcehostText.Hidden == false)
            {
                if (sourcehostText.StringValue.Length == 0)
                {
                    NSAlert alert = new NSAlert();
                    alert.MessageText = "IMAP host is missing";
                    alert.InformativeText = "You have not entered host d etails, please enter IMAP host details.";
                    alert.RunModal();
                    BeginInvokeOnMainThread(() => { EnableTab1LoginButton(); });
                    return;
                }


            }
            if (sourceportText.Hidden == false)
            {
                if (sourceportText.StringValue.Length == 0)
                {
                    NSAlert alert = new NSAlert();
                    alert.MessageText = "IMAP port is missing";
                    alert.InformativeText = "You have not entered port details, please enter IMAP port details.";
                    alert.RunModal();
                    BeginInvokeOnMainThread(() => { EnableTab1LoginButton(); });
                    return;
                }


            }

            // Only the presence of an @ is tested: "name@" passes, while "name" fails with this
            // alert.
            if (sourceemailText.StringValue.LastIndexOf("@") == -1)
            {
                NSAlert alert = new NSAlert();
                alert.MessageText = "Incorret Email";
                alert.InformativeText = "Please enter full email address along with name (@yourdomain.com).";
                alert.RunModal();
                BeginInvokeOnMainThread(() => { EnableTab1LoginButton(); });
                return;
            }

            // Reaching this point means every check passed. This method does not re-enable the
            // login button on this path; the spinner and status label are shown before the
            // connection check is queued.
            ConnectionProgress.Hidden = false;
            ConnectionProgress.StartAnimation(this);
            ConnectionStatus.Hidden = false;
            BeginInvokeOnMainThread(() => { GetInternetConnection(); });
        }


        /// <summary>
        /// Switches to the export report page. The folder pane is shown, the Report tab loses its
        /// border and takes the highlight while the other two tabs get borders back, and TabView
        /// shows ExportTab. StartBackupClick also calls this directly after setting up the export
        /// table, so it runs without a user click too.
        /// </summary>
        partial void ReportTabClick(NSObject sender)
        {
            SourcePane.Hidden = true;
            FolderPane.Hidden = false;

            StartBackupTab.Bordered = true;
            SelectSourceTab.Bordered = true;
            ReportTab.Bordered = false;

            // Background and text tint are set together, with the same values SelectSourceTabClick
            // and StartBackupTabClick use for their own tabs.
            ReportTab.Cell.BackgroundColor = NSColor.FromCalibratedRgb(220, 233, 248);
            ReportTab.ContentTintColor = NSColor.FromCalibratedRgb(0, 0, 0);
            TabView.Select(ExportTab);
        }

        /// <summary>
        /// Clears the email, password and host fields and puts the port back to
        /// Constants.IMAP_PORT. The selected source, field visibility and help labels stay as they
        /// were.
        /// </summary>
        partial void ResetClick(NSObject sender)
        {
            sourceemailText.StringValue = "";
            sourcepassText.StringValue = "";
            sourcehostText.StringValue = "";
            sourceportText.StringValue = Constants.IMAP_PORT;
        }

        /// <summary>
        /// The two export options can be used only while SelectiveMailFolders is checked.
        /// Unchecking disables them but does not change their own on/off state.
        /// </summary>
        partial void SelectiveFolderClick(NSObject sender)
        {
            if (SelectiveMailFolders.State == NSCellStateValue.On)
            {
                excludeBodyAttachments.Enabled = true;
                onlyExportSent.Enabled = true;
            }
            else
            {
                excludeBodyAttachments.Enabled = false;
                onlyExportSent.Enabled = false;
            }
        }

        /// <summary>
        /// Mirror of ReportTabClick for the first tab: the source pane replaces the folder pane,
        /// only this tab loses its border, and TabView shows SourceTab.
        /// </summary>
        partial void SelectSourceTabClick(NSObject sender)
        {
            SourcePane.Hidden = false;
            FolderPane.Hidden = true;

            SelectSourceTab.Bordered = false;

            StartBackupTab.Bordered = true;
            ReportTab.Bordered = true;

            SelectSourceTab.Cell.BackgroundColor = NSColor.FromCalibratedRgb(220, 233, 248);
            SelectSourceTab.ContentTintColor = NSColor.FromCalibratedRgb(0, 0, 0);
            TabView.Select(SourceTab);
        }

        /// <summary>
        /// Records the chosen row's title in Constants.selectedSource, which firstHelpClick and
        /// StartBackupClick read later, and reshapes the login form for it. The cases follow three
        /// patterns. Most hide the host box, show the generic tutorial link and hide
        /// appPasswordHelp. AOL, both Yahoo entries and Yandex also hide the host box but show an
        /// app-password notice in both labels. FTP Email Accounts, ISP, IMAP Server and Webmail
        /// show the host box with an empty host and the default port.
        /// </summary>
        partial void SourceListViewClick(NSObject sender)
        {
            // The whole body is guarded and any exception is swallowed. A failure partway keeps
            // whatever was assigned before it, which can include the new selectedSource.
            try
            {
                // SelectedRow is an nint cast down to int; NSTableView reports -1 when no row is
                // selected.
                int selectedSourceIndex = (int)EmailSource.SelectedRow;
                // Case matching below is exact and case-sensitive, so a list title must be spelled
                // exactly as its case string to get its layout.
                Constants.selectedSource = EmailSource.Data.ItemForRow(selectedSourceIndex).Title;

                switch (Constants.selectedSource)
                {
                    case "1&1 Mail":
                        {
                            HideHostBox();

                            // SizeToFit after each title change resizes the link button to its new
                            // text; every later case repeats it for the same reason.
                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "126":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "163":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "AIM":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Amazon Workmail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "AOL":
                        {
                            HideHostBox();

                            // For the app-password sources the second label is made visible before
                            // its title is set, and the first label changes from a tutorial link
                            // into an app-password notice.
                            this.appPasswordHelp.Hidden = false;
                            this.firstHelp.Title = "[ You need to create third party app password to backup AOL emails ]";
                            firstHelp.SizeToFit();
                            this.appPasswordHelp.Title = "[ Your regular email a/c password will not work. Please create third party app password and use the same]";
                            this.appPasswordHelp.SizeToFit();
                            break;
                        }
                    case "Arcor":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Aruba":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "AT&T":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Axigen":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "BlueHost":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "BOL":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "BT Mail (btinternet)":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "BTOpenWorld Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "DreamHost":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Centurylink":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Charter Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Comcast":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Cox Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "EarthLink":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "FastMail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Fastweb Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "FTP Email Accounts":
                        {
                            // Sources where the user supplies the server show the host box, clear
                            // any host left from an earlier choice and reset the port to
                            // Constants.IMAP_PORT.
                            UnHideHostBox();
                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            sourcehostText.StringValue = "";
                            sourceportText.StringValue = Constants.IMAP_PORT;
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "G Suite":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Gmail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "GMX":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "GoDaddy":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Horde Webmail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "HostGator":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "HostMonster":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Hotmail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "IBM Verse":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "iCloud":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "IceWarp Cloud":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "ISP (Internet Service Provider)":
                        {
                            // Same host-entry layout as FTP Email Accounts: empty host, default
                            // port, no app-password notice.
                            UnHideHostBox();
                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            sourcehostText.StringValue = "";
                            sourceportText.StringValue = Constants.IMAP_PORT;
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Yahoo Mail":
                        {
                            HideHostBox();

                            // Both Yahoo entries and Yandex share the same second-label text and
                            // differ only in the service named by the first label.
                            this.appPasswordHelp.Hidden = false;
                            this.firstHelp.Title = "[ You need to create third party app password to backup Yahoo emails ]";
                            firstHelp.SizeToFit();
                            this.appPasswordHelp.Title = "[ Your regular email account pass will not work. Please create third party app pass and use the same ]";
                            this.appPasswordHelp.SizeToFit();
                            break;
                        }
                    case "Yahoo Small Business Mail":
                        {
                            HideHostBox();

                            this.appPasswordHelp.Hidden = false;
                            this.firstHelp.Title = "[ You need to create third party app password to backup Yahoo emails ]";
                            firstHelp.SizeToFit();
                            this.appPasswordHelp.Title = "[ Your regular email account pass will not work. Please create third party app pass and use the same ]";
                            this.appPasswordHelp.SizeToFit();
                            break;
                        }
                    case "Yandex":
                        {
                            HideHostBox();

                            this.appPasswordHelp.Hidden = false;
                            this.firstHelp.Title = "[ You need to create third party app password to backup Yandex emails ]";
                            firstHelp.SizeToFit();
                            this.appPasswordHelp.Title = "[ Your regular email account pass will not work. Please create third party app pass and use the same ]";
                            this.appPasswordHelp.SizeToFit();
                            break;
                        }
                    // Generic IMAP server entry, laid out like the other host-entry sources.
                    case "IMAP Server":
                        {
                            UnHideHostBox();
                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            sourcehostText.StringValue = "";
                            sourceportText.StringValue = Constants.IMAP_PORT;
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "KPN Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Libero Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Lycos Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Mail.ru":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Mail2World":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "MWEB Webmail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "NameCheap":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "NAVER":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Network Solutions":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "O2PL.com":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Office 365":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Outlook.com":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    // Proton Mail is the only case that fills the host box with preset values,
                    // Constants.PROTON_HOST and Constants.IMAP_PORT_PROTON, before showing it, so
                    // the user sees them and can edit them. It also shows the app-password notice,
                    // unlike the other host-entry sources.
                    case "Proton Mail":
                        {
                            sourcehostText.StringValue = Constants.PROTON_HOST;
                            sourceportText.StringValue = Constants.IMAP_PORT_PROTON;

                            this.firstHelp.Title = "[ You need to create third party app password to backup Proton emails ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = false;
                            this.appPasswordHelp.Title = "[ Your regular email account pass will not work. Please create third party app pass and use the same ]";
                            this.appPasswordHelp.SizeToFit();
                            UnHideHostBox();
                            break;
                        }
                    case "QQ.com":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Rackspace":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Rediffmail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Roundcube Webmail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Sapo":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Shaw Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Sky Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "SiteGround":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "SmarterMail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "SquirrelMail Webmail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Stofa Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Swisscom Bluewin":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Talk21 Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Telenet":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Telstra Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Telus Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Tiscali":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "T-Online Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Verizon Mail (AOL Users)":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Verizon Mail (Yahoo Users)":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Videotron":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Virgin Media":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Wanadoo Mail":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Web.de":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    // Webmail is handled as a host-entry source, not like the named webmail
                    // products above that hide the host box.
                    case "Webmail":
                        {
                            UnHideHostBox();
                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            sourcehostText.StringValue = "";
                            sourceportText.StringValue = Constants.IMAP_PORT;
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Windstream":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    // Same outcome as the generic cases, with the notice label hidden before the
                    // title is set instead of after.
                    case "Yeah":
                        {
                            HideHostBox();

                            this.appPasswordHelp.Hidden = true;
                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            break;
                        }
                    case "Zimbra Cloud":
                        {
                            HideHostBox();

                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            appPasswordHelp.Hidden = true;
                            break;
                        }
                    case "Zoho Mail":
                        {
                            HideHostBox();


                            this.appPasswordHelp.Hidden = true;
                            this.firstHelp.Title = "[ Visit settings and troubleshooting tutorial ]";
                            firstHelp.SizeToFit();
                            break;
                        }
                    // An unrecognised title leaves the form exactly as the previous source set it;
                    // only selectedSource has changed.
                    default:
                        {
                            break;
                        }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Starts a backup run in one of two modes, chosen by the exportType pop-up. Upload types
        /// (IMAP and the named mail services) are validated and resolved to a host, port and full
        /// address, then handed to Tab2_IMAPLoginThread on a BackgroundWorker. Every other type
        /// writes into a dated subfolder of destPath, switches to the report tab, may offer to
        /// resume a previous session, reads the filters and runs Exportbgw_DoWork on a
        /// BackgroundWorker. Folder selection and counters are reset and gathered first, and
        /// nothing starts when no folder is checked.
        /// </summary>
        partial void StartBackupClick (NSObject sender)
        {
            // Shared lists, counters and flags are cleared at the start of each run, so totals and
            // a stop or finish flag from the previous run do not carry over.
            Constants.selectedFiles.Clear ();
            
            Constants.totExportedCountlist.Clear ();
            Constants.totItemCountlist.Clear ();
            Constants.totFailedCountlist.Clear ();

            fileCount = 0;

            Constants.fileCountdisp = 0;

            // stopLoad and conversionFinish are cleared here; stopExport is cleared only on the
            // export path further down.
            Constants.stopLoad = false;
            Constants.conversionFinish = false;

            // This loop examines the roots and their direct children itself; each child is also
            // passed to getCheckedNodes.
            foreach (Node n in nodeTree.Tab2TableList) //Root
            {

                // State 2 is the value counted as selected here. Each selected node adds its
                // MSGCount to totItemCountlist in the same step, so within this loop the two lists
                // grow in parallel.
                if (n.State == 2)
                {

                    Constants.selectedFiles.Add(n);
                    Constants.totItemCountlist.Add(n.MSGCount);

                }
                if(n.IsItemGroup)
                {
                    foreach (Node n2 in n.Tab2TableList)
                    {

                        // Children use the same State 2 test and add their counts the same way as
                        // the roots.
                        if (n2.State == 2)
                        {

                            Constants.selectedFiles.Add(n2);
                            Constants.totItemCountlist.Add(n2.MSGCount);


                        }
                        getCheckedNodes(n2);

                    }
                }

                


            }

            // With nothing selected the run ends after this alert, but the lists and flags above
            // have already been reset.
            if (Constants.selectedFiles.Count==0)
            {
                NSAlert alert = new NSAlert();
                alert.AlertStyle = NSAlertStyle.Informational;
                alert.MessageText = "No Mail Folder Selected";
                alert.InformativeText = "Please select at least one Mail Folder and then press Next button.";
                alert.Icon = NSImage.ImageNamed(NSImageName.Info);
                alert.RunModal();
                return;
            }
            exportProgress.DoubleValue = 0;

            // Integer division gives each folder's share of a 100-point bar: 3 folders give 33, 7
            // give 14, and more than 100 give 0. The count cannot be zero here because of the
            // check above.
            Constants.ProgressValue = 100 / Constants.selectedFiles.Count;
            // Form values are copied into Constants for the background work. nameType stores the
            // position of the chosen file-name pattern in its pop-up, not its title.
            Constants.exportType = exportType.SelectedItem.Title;
            Constants.emailId = emailAddress.StringValue;
            Constants.password = passWord.StringValue;
            Constants.nameType = (int)fileNames.IndexOfSelectedItem;
            StopExport.Title = "Stop";

            // The stamp is the 16th entry of the formats the current culture returns for the
            // present moment, so its text follows the user's locale. It names both the upload root
            // and the export subfolder.
            string findate = DateTime.Now.GetDateTimeFormats()[15];

            // Upload mode: these exportType titles send mail to an account instead of writing
            // files, and the root folder name is built from the stamp.
            if (Constants.exportType == "IMAP" || Constants.exportType == "Gmail" || Constants.exportType == "G Suite" || Constants.exportType == "Office 365" || Constants.exportType == "Outlook.com" || Constants.exportType == "Rediffmail" || Constants.exportType == "Yahoo") // For All Email Account
            { 
                Constants.rootname = "MineNix_" + findate;

                // Email is checked before password, and only one alert is shown before returning.
                if (emailAddress.StringValue.Length == 0)
                {
                    NSAlert alert = new NSAlert();
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.Icon = NSImage.ImageNamed(NSImageName.Info);
                    // The alert text names the chosen exportType, so one message serves every
                    // service.
                    alert.InformativeText = "You have not entered " + Constants.exportType + " email address.";
                    alert.MessageText = "Email Address is missing";
                    alert.RunModal();
                    return;
                }

                if (passWord.StringValue.Length == 0)
                {
                    NSAlert alert = new NSAlert();
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.Icon = NSImage.ImageNamed(NSImageName.Info);
                    alert.InformativeText = "You have not entered " + Constants.exportType + " password.";
                    alert.MessageText = "Password not entered";
                    alert.RunModal();
                    return;
                }

                // Host and port are required only for the generic IMAP type; the named services
                // take theirs from Constants below.
                if (Constants.exportType == "IMAP")
                {
                    if (imaphostText.StringValue.Length == 0)
                    {
                        NSAlert alert = new NSAlert();
                        alert.AlertStyle = NSAlertStyle.Warning;
                        alert.Icon = NSImage.ImageNamed(NSImageName.Info);
                        alert.InformativeText = "You have not entered " + Constants.exportType + " host.";
                        alert.MessageText = "Missing Host";
                        alert.RunModal();
                        return;
                    }
                    if (imapPortText.StringValue.Length == 0)
                    {
                        NSAlert alert = new NSAlert();
                        alert.AlertStyle = NSAlertStyle.Warning;
                        alert.Icon = NSImage.ImageNamed(NSImageName.Info);
                        alert.InformativeText = "You have not entered " + Constants.exportType + " port.";
                        alert.MessageText = "Missing Port";
                        alert.RunModal();
                        return;
                    }

                   

                }



                // Email and password are stored again, trimmed, overwriting the untrimmed copies
                // saved above.
                Constants.emailId = emailAddress.StringValue.Trim();
                Constants.password = passWord.StringValue.Trim();

                // Each named service gets a fixed host and the standard IMAP port. A bare user
                // name gets that service's domain suffix, so "jane" becomes "jane" followed by
                // Constants.GMAIL_ID, while any address already holding an @ is left as typed.
                if (Constants.exportType == "Gmail")
                {
                    Constants.host = Constants.GMAIL_HOST;
                    Constants.port = Constants.IMAP_PORT;
                    if (Constants.emailId.LastIndexOf("@") == -1)
                    {
                        Constants.emailId = Constants.emailId + Constants.GMAIL_ID;
                    }
                }
                else if (Constants.exportType == "G Suite")
                {
                    Constants.host = Constants.GMAIL_HOST;
                    Constants.port = Constants.IMAP_PORT;
                    if (Constants.emailId.LastIndexOf("@") == -1)
                    {
                        Constants.emailId = Constants.emailId + Constants.GMAIL_ID;
                    }
                }
                else if (Constants.exportType == "Office 365")
                {
                    Constants.host = Constants.OUTLOOK_HOST;
                    Constants.port = Constants.IMAP_PORT;
                    if (Constants.emailId.LastIndexOf("@") == -1)
                    {
                        Constants.emailId = Constants.emailId + Constants.OUTLOOK_ID;
                    }
                }
                else if (Constants.exportType == "Outlook.com")
                {
                    Constants.host = Constants.OUTLOOK_HOST;
                    Constants.port = Constants.IMAP_PORT;
                    if (Constants.emailId.LastIndexOf("@") == -1)
                    {
                        Constants.emailId = Constants.emailId + Constants.OUTLOOK_ID;
                    }
                }
                else if (Constants.exportType == "Rediffmail")
                {
                    Constants.host = Constants.REDIFF_HOST;
                    Constants.port = Constants.IMAP_PORT;
                    if (Constants.emailId.LastIndexOf("@") == -1)
                    {
                        Constants.emailId = Constants.emailId + Constants.REDIFF_ID;
                    }
                }
                else if (Constants.exportType == "Yahoo")
                {
                    Constants.host = Constants.YAHOO_HOST;
                    Constants.port = Constants.IMAP_PORT;
                    if (Constants.emailId.LastIndexOf("@") == -1)
                    {
                        Constants.emailId = Constants.emailId + Constants.YAHOO_ID;
                    }
                }
                else
                {
                    // Only the generic IMAP type reaches this branch, which uses the trimmed host
                    // and port from the form.
                    Constants.host = imaphostText.StringValue.Trim();
                    Constants.port = imapPortText.StringValue.Trim();
                }




                // The spinner and status text appear before the worker starts. The worker runs
                // Tab2_IMAPLoginThread off the main thread, and this handler returns at once.
                LoadingFolderCursor.Hidden = false;
                LoadingFolderCursor.StartAnimation(this);
                FolderStatus.Hidden = true;
                this.LoadingStatus.StringValue= "Connecting to " + Constants.exportType + " server. Please wait...";
                HideXButton();
                BackgroundWorker tab2_IMAPLoginThread = new BackgroundWorker();
                tab2_IMAPLoginThread.DoWork += Tab2_IMAPLoginThread;
                tab2_IMAPLoginThread.RunWorkerAsync();

            }
            else
            {
                // Export mode needs a destination path; without one the alert at the end of this
                // block ends the run.
                if (destPath.StringValue.Length != 0)
                {
                    // The run writes into destPath followed by the stamp. If that folder cannot be
                    // created, the files go straight into destPath.
                    Constants.destination = destPath.StringValue + Path.DirectorySeparatorChar + findate;
                    try
                    {
                        Directory.CreateDirectory(Constants.destination);
                    }
                    catch
                    {
                        Constants.destination = destPath.StringValue;
                    }
                    // The export table is emptied, rebound with a fresh delegate and reloaded
                    // before the worker starts, then the report tab is shown through
                    // ReportTabClick.
                    exportTable.ExportList.Clear();
                    ExportTable.DataSource = exportTable;
                    ExportTable.Delegate = new ExportTableDelegate(exportTable);
                    ExportTable.ReloadData();
                    TabView.Select(ExportTab);
                    ReportTabClick(this);

                    // stopExport is cleared only here, once a destination is set, so a
                    // StopExportClick during this run starts from false.
                    Constants.stopExport = false;
                    try
                    {
						// Tab1NextThread_Login runs inline on the main thread only while
						// sourceLoginFlag is false. Any exception from it is swallowed, and the
						// export continues.
						if (!Constants.sourceLoginFlag)
						{
							Tab1NextThread_Login();
						}
					}
                    catch
                    {
                       

                    }
                    // Earlier sessions are looked up by the source title and the source email
                    // joined with a comma, together with the selected folders.
                    string findEmailAccountName = Constants.selectedSource + "," + Constants.sourceEmail;
                    bool hasPreviousScan = false;
                    Log.CheckForPrevScan(findEmailAccountName, Constants.selectedFiles,ref hasPreviousScan);
                    if (hasPreviousScan)
                    {
                        // resumefromlast defaults to false and becomes true only when Yes is
                        // pressed. Yes is added first, and RunModal returns 1000, the first-button
                        // result, for it.
                        Constants.resumefromlast = false;
                        NSAlert alertx = new NSAlert();
                        alertx.AlertStyle = NSAlertStyle.Warning;
                        alertx.Icon = NSImage.ImageNamed(NSImageName.Info);
                        alertx.InformativeText = "MineNix has detected previous email download session for this email account. In case previous download session was not completed, software can resume from last instance. Press YES to resume or press NO to start from beginning.";
                        alertx.MessageText = "Information";
                        alertx.AddButton("Yes");
                        alertx.AddButton("No");
                        if (alertx.RunModal() == 1000)
                        {
                            Constants.resumefromlast = true;
                        }
                    }
                    try
                    {
                        // Filter errors are written to the error log with their exception text,
                        // and the export still starts.
                        GetTab3Filters();
                    }
                    catch (Exception e)
                    {
                      
						string exceptionMsg = string.Format("{0} exception caught", e);
						Log.WriteErrorLog(" " + exceptionMsg + " in VC.T2SBC02");
						

                    }

                    HideXButton();
                    // The export body runs in Exportbgw_DoWork on a new BackgroundWorker; this
                    // handler returns without waiting for it.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += Exportbgw_DoWork;
                    if (bw.IsBusy != true)
                    {
                        bw.RunWorkerAsync();
                    }
                }
                else
                {
					// This alert has no informative text and ends the click without touching the
					// export table.
					NSAlert alert = new NSAlert();
					alert.MessageText = "You have not selected destination path.";
					alert.Icon = NSImage.ImageNamed(NSImageName.Info);
					alert.RunModal();
					return;
                }

            }
        }

        /// <summary>
        /// Shows the saving options page and highlights its tab. StartBackupButton is enabled only
        /// when Constants.foldersLoaded is set, so the button cannot start a run before folders are
        /// loaded.
        /// </summary>
        partial void StartBackupTabClick(NSObject sender)
        {

            SourcePane.Hidden = true;
            FolderPane.Hidden = false;

            StartBackupTab.Bordered = false;
            SelectSourceTab.Bordered = true;
            ReportTab.Bordered = true;

            StartBackupTab.Cell.BackgroundColor = NSColor.FromCalibratedRgb(220, 233, 248);
            StartBackupTab.ContentTintColor = NSColor.FromCalibratedRgb(0, 0, 0);

            TabView.Select(SavingTab);
            if (Constants.foldersLoaded)
                StartBackupButton.Enabled = true;
            else
                StartBackupButton.Enabled = false;
        }

        /// <summary>
        /// One button with two roles, chosen by Constants.conversionFinish. After a run has
        /// finished, it opens SavingLog.txt under the Desktop backup folder with the default app.
        /// During a run, it asks for confirmation and, on Yes, only sets Constants.stopExport;
        /// nothing here stops the worker directly.
        /// </summary>
        partial void StopExportClick(NSObject sender)
        {
            if (Constants.conversionFinish)
            {
                // The log path is built from the Desktop folder with '/' separators, the macOS
                // path form.
                Process.Start(new ProcessStartInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/MineNix/EmailBackup/SavingLog.txt") { UseShellExecute = true });
            }
            else
            {
                var alert = new NSAlert()
                {
                    InformativeText = "Are you sure to stop the backup process?",
                    Icon = NSImage.ImageNamed(NSImageName.Info)
                };
                alert.AddButton("Yes");
                alert.AddButton("No");

                // 1000 is the result for the first button added, which is Yes.
                if (alert.RunModal() == 1000)
                {
                    Constants.stopExport = true;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and, on Yes, only sets Constants.stopLoad. StartBackupClick clears
        /// the flag again at the start of the next run.
        /// </summary>
        partial void stopLoadClick(NSObject sender)
        {
            var alert = new NSAlert()
            {
                MessageText = "Are you sure to stop the loading process?",
                Icon = NSImage.ImageNamed(NSImageName.Info)
            };
            alert.AddButton("Yes");
            alert.AddButton("No");

            if (alert.RunModal() == 1000)
            {
                Constants.stopLoad = true;
            }

        }

        /// <summary>
        /// Opens a fixed support page in the default browser.
        /// </summary>
        partial void supportBtn(NSObject sender)
        {
            Process.Start(new ProcessStartInfo("https://www.minenix.example/support.html") { UseShellExecute = true });
        }

        /// <summary>
        /// Same rules as fromMonthClick, applied to the end-date pop-ups todate, tomonth and
        /// toyear. The two sets of handlers are independent, so a change to one leaves the other as
        /// it is.
        /// </summary>
        partial void tomonthClick(NSObject sender)
        {
            if (tomonth.SelectedItem.Title == "Feb")
            {
                int year = int.Parse(toyear.SelectedItem.Title);
                if ((year % 4 == 0) && ((year % 100 != 0) || (year % 400 == 0)))
                {
                    // Leap-year Feb: a chosen 30 or 31 falls back to index 28 before those two
                    // days are removed.
                    if (int.Parse(todate.SelectedItem.Title) > 29)
                    {
                        todate.SelectItem(28);
                    }


                    try
                    {
                        todate.RemoveItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.RemoveItem("31");
                    }
                    catch
                    {
                    }

                }
                else
                {

                    // Common-year Feb: a chosen 29, 30 or 31 falls back to index 27 before the
                    // three late days are removed.
                    if (int.Parse(todate.SelectedItem.Title) > 28)
                    {
                        todate.SelectItem(27);
                    }

                    try
                    {
                        todate.RemoveItem("29");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.RemoveItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.RemoveItem("31");
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // The position is kept across the appends so a day up to 28 stays selected after
                // 29 to 31 return to the tail.
                nint indexOfSelectedItem = todate.IndexOfSelectedItem;
                try
                {
                    todate.AddItem("29");
                }
                catch
                {
                }

                try
                {
                    todate.AddItem("30");
                }
                catch
                {
                }
                try
                {
                    todate.AddItem("31");
                }
                catch
                {
                }
                todate.SelectItem(indexOfSelectedItem);
            }
        }

        /// <summary>
        /// Same rules as fromYearClick, applied to the end-date pop-ups. For example, moving toyear
        /// from 2100 to 2000 while Feb is shown re-adds 29, because 2100 % 400 is 100 while 2000 %
        /// 400 is 0.
        /// </summary>
        partial void toYearClick(NSObject sender)
        {
            int year = int.Parse(toyear.SelectedItem.Title);
            if ((year % 4 == 0) && ((year % 100 != 0) || (year % 400 == 0)))
            {
                if (tomonth.SelectedItem.Title == "Feb")
                {
                    // As in fromYearClick, a day above 29 moves to index 28; otherwise 29 is
                    // appended, and removing 30 and 31 afterwards leaves it directly after 28.
                    if (int.Parse(todate.SelectedItem.Title) > 29)
                    {
                        try
                        {
                            todate.SelectItem(28);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            todate.AddItem("29");
                        }
                        catch
                        {
                        }
                    }


                    try
                    {
                        todate.RemoveItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.RemoveItem("31");
                    }
                    catch
                    {
                    }

                }
                else
                {
                    // Non-Feb months in a leap year get 30 and 31 back, with the chosen position
                    // restored afterwards.
                    nint selIndex = todate.IndexOfSelectedItem;
                    try
                    {
                        todate.AddItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.AddItem("31");
                    }
                    catch
                    {
                    }

                    todate.SelectItem(selIndex);
                }
            }
            else
            {
                if (tomonth.SelectedItem.Title == "Feb")
                {
                    // Common-year Feb trims the end-date list to 28 days, with a later choice
                    // falling back to index 27.
                    if (int.Parse(todate.SelectedItem.Title) > 28)
                    {
                        todate.SelectItem(27);
                    }


                    try
                    {
                        todate.RemoveItem("29");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.RemoveItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.RemoveItem("31");
                    }
                    catch
                    {
                    }

                }
                else
                {
                    // Common-year months other than Feb get 29, 30 and 31 back in ascending order
                    // at the tail.
                    nint selIndex = todate.IndexOfSelectedItem;
                    try
                    {
                        todate.AddItem("29");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.AddItem("30");
                    }
                    catch
                    {
                    }

                    try
                    {
                        todate.AddItem("31");
                    }
                    catch
                    {
                    }

                    todate.SelectItem(selIndex);
                }
            }
        }

        #endregion



    }
}
