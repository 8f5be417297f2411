/*
 * Sets up the backup-options screen of the view controller: outlet properties connect interface
 * controls by name, and action methods respond to clicks. exportTypeClicked matches the chosen
 * export type's title against groups of titles and shows or hides the destination, file-name,
 * login and cloud boxes, resetting the destination path for most types. AuthorizeClick runs the
 * Dropbox or Google Drive sign-in. For Google Drive it keeps one token file per profile in a token
 * folder: it strips the email prefix from the chosen profile's file before GoogleDrive.GetAuth
 * runs, and after success it prefixes the first bare-named file again. The bGoogleDriveAuth and
 * bDropBoxAuth flags and the Authorise button's enabled state record a successful authorization,
 * and AuthResetClick re-enables the controls.
 */
using Foundation;
using System;
using AppKit;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Net.Mail;
using System.Net;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Requests;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using MailBee;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Kernel.Pdf.Canvas.Parser.Listener;
using iText.Kernel.Pdf.Canvas.Parser;
using iText.Layout.Element;
using Dropbox.Api;
using Dropbox.Api.Files;
using Paragraph = iText.Layout.Element.Paragraph;
using MailBee.Mime;

namespace IxvaNex
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Each outlet property is connected from the interface file by its exact name when the
        /// view loads, so renaming one here needs the same rename there; the action methods below
        /// read and toggle these controls.
        /// </summary>
        [Outlet]
        NSTextField AccountLabel { get; set; }

        [Outlet]
        NSButton ActLic { get; set; }

        [Outlet]
        NSButton appPasswordHelp { get; set; }

        /// <summary>
        /// Holds Google Drive profile emails; AuthorizeClick reads either its typed text or its
        /// selected item, adds newly authorized emails, and treats its prompt text as no profile.
        /// </summary>
        [Outlet]
        NSComboBox AuthCombo { get; set; }

        /// <summary>
        /// Shared authorize button: exportTypeClicked retitles it for Dropbox or Google Drive, and
        /// AuthorizeClick disables it once authorization succeeds.
        /// </summary>
        [Outlet]
        NSButton Authorise { get; set; }

        /// <summary>
        /// Shown only for the Google Drive type; its action re-enables Authorise and AuthCombo.
        /// </summary>
        [Outlet]
        NSButton AuthReset { get; set; }

        [Outlet]
        NSButton Back { get; set; }

        [Outlet]
        NSButtonCell BackButtonClick { get; set; }

        [Outlet]
        NSProgressIndicator BusyCursor { get; set; }

        [Outlet]
        NSButton calendarOption { get; set; }

        [Outlet]
        NSTextField checkingText { get; set; }

        [Outlet]
        NSButton configuredMail { get; set; }

        [Outlet]
        NSTextField configuredTip { get; set; }

        [Outlet]
        NSProgressIndicator ConnectionProgress { get; set; }

        [Outlet]
        NSTextField ConnectionStatus { get; set; }

        [Outlet]
        NSButton contactOrphaned { get; set; }

        [Outlet]
        NSTextField contactPath { get; set; }

        [Outlet]
        NSButton datefilter { get; set; }

        /// <summary>
        /// Holds the destination folder; visible for the file export types, hidden for account and
        /// cloud types.
        /// </summary>
        [Outlet]
        NSBox destBox { get; set; }

        [Outlet]
        NSButton destimapHelp { get; set; }

        /// <summary>
        /// Destination folder text: exportTypeClicked resets it to the Desktop for most types,
        /// browseButtonClick replaces it with a picked folder, and the branch using
        /// isthunderbirdinstalled fills it with the detected path or clears it.
        /// </summary>
        [Outlet]
        NSTextField destPath { get; set; }

        /// <summary>
        /// Cloud authorization box, shown only for the Dropbox and Google Drive types.
        /// </summary>
        [Outlet]
        NSBox drivebox { get; set; }

        [Outlet]
        NSButton DriveHelp { get; set; }

        [Outlet]
        NSTextField DriveLabel { get; set; }

        [Outlet]
        NSTextField emailAddress { get; set; }

        [Outlet]
        NSBox emailBox { get; set; }

        [Outlet]
        NSTextField emailNum { get; set; }

        [Outlet]
        NSButton emailOption { get; set; }

        [Outlet]
        SourceListView EmailSource { get; set; }

        [Outlet]
        NSButton embedAttach { get; set; }

        [Outlet]
        NSButton excludeBodyAttachments { get; set; }

        [Outlet]
        NSProgressIndicator Export2Cursor { get; set; }

        [Outlet]
        NSProgressIndicator ExportCursor { get; set; }

        [Outlet]
        NSProgressIndicator exportProgress { get; set; }

        [Outlet]
        NSTabViewItem ExportTab { get; set; }

        [Outlet]
        NSTableView ExportTable { get; set; }

        [Outlet]
        NSTableColumn ExportTableCol1 { get; set; }

        [Outlet]
        NSTableColumn ExportTableCol2 { get; set; }

        [Outlet]
        NSTableColumn ExportTableCol3 { get; set; }

        [Outlet]
        NSTableColumn ExportTableCol4 { get; set; }

        [Outlet]
        NSTableColumn ExportTableCol5 { get; set; }

        [Outlet]
        NSTableColumn ExportTableCol6 { get; set; }

        /// <summary>
        /// Its selected item's title is the key that every branch of exportTypeClicked and
        /// AuthorizeClick compares against, so those strings must match the menu titles exactly,
        /// including case.
        /// </summary>
        [Outlet]
        NSPopUpButton exportType { get; set; }

        [Outlet]
        NSButton extractAttach { get; set; }

        [Outlet]
        NSTableView fileFolders { get; set; }

        /// <summary>
        /// File-naming options; the final state is visible for EML, TXT, MSG, DOC, EMLx, HTML, MHT
        /// and PDF, and hidden for PST, OLM, MBOX, CSV and the account and cloud types.
        /// </summary>
        [Outlet]
        NSBox fileNameBox { get; set; }

        [Outlet]
        NSPopUpButton fileNames { get; set; }

        [Outlet]
        NSBox FilterBox { get; set; }

        /// <summary>
        /// Its checkbox state alone decides FilterBox visibility in FilterClick.
        /// </summary>
        [Outlet]
        NSButton Filters { get; set; }

        [Outlet]
        NSButton firstHelp { get; set; }

        [Outlet]
        NSTabView FirstTabs { get; set; }

        [Outlet]
        NSButton Fiters { get; set; }

        [Outlet]
        NSScrollView FolderPane { get; set; }

        [Outlet]
        NSTextField FolderStatus { get; set; }

        [Outlet]
        NSTextField foldertext { get; set; }

        [Outlet]
        NSPopUpButton fromdate { get; set; }

        [Outlet]
        NSButton fromfilter { get; set; }

        [Outlet]
        NSTextField fromfiltertext { get; set; }

        [Outlet]
        NSPopUpButton frommonth { get; set; }

        [Outlet]
        NSPopUpButton fromyear { get; set; }

        [Outlet]
        NSTabViewItem frontTab { get; set; }

        [Outlet]
        NSTextField imapHost { get; set; }

        [Outlet]
        NSTextField imaphostText { get; set; }

        [Outlet]
        NSTextField imapPort { get; set; }

        [Outlet]
        NSTextField imapPortText { get; set; }

        [Outlet]
        NSTextField infoText { get; set; }

        [Outlet]
        NSTextField itemtext { get; set; }

        [Outlet]
        NSProgressIndicator LoadingFolderCursor { get; set; }

        [Outlet]
        NSTextField LoadingStatus { get; set; }

        /// <summary>
        /// Account sign-in box, shown for IMAP and the named webmail types; the IMAP host and port
        /// fields inside it are shown only for IMAP.
        /// </summary>
        [Outlet]
        NSBox loginBox { get; set; }

        [Outlet]
        NSButton LoginButton { get; set; }

        [Outlet]
        NSProgressIndicator LoginCursor { get; set; }

        [Outlet]
        NSButton Next { get; set; }

        [Outlet]
        NSButton onlyExportSent { get; set; }

        [Outlet]
        NSTabViewItem optionsTab { get; set; }

        [Outlet]
        NSButton orphanedMail { get; set; }

        [Outlet]
        NSButton otherOption { get; set; }

        [Outlet]
        NSTextField otherTip { get; set; }

        [Outlet]
        NSSecureTextField passWord { get; set; }

        [Outlet]
        NSTextField pathLabel { get; set; }

        [Outlet]
        NSBox pdfBox { get; set; }

        [Outlet]
        NSBox pstBox { get; set; }

        [Outlet]
        NSTextField psttext { get; set; }

        [Outlet]
        NSButton ReportTab { get; set; }

        [Outlet]
        NSButton ResetButton { get; set; }

        [Outlet]
        NSTabViewItem SavingTab { get; set; }

        [Outlet]
        NSProgressIndicator ScanCursor { get; set; }

        [Outlet]
        NSTextField scanningText { get; set; }

        [Outlet]
        NSButton SelectiveMailFolders { get; set; }

        [Outlet]
        NSButton SelectSourceTab { get; set; }

        [Outlet]
        NSTabViewItem selectTab { get; set; }

        [Outlet]
        NSButton sepPst { get; set; }

        [Outlet]
        NSTextField sourceemailText { get; set; }

        [Outlet]
        NSTextField sourceHost { get; set; }

        [Outlet]
        NSTextField sourcehostText { get; set; }

        [Outlet]
        NSView sourceleftpane { get; set; }

        [Outlet]
        NSScrollView SourcePane { get; set; }

        [Outlet]
        NSTextField sourcepassText { get; set; }

        [Outlet]
        NSTextField sourcePort { get; set; }

        [Outlet]
        NSTextField sourceportText { get; set; }

        [Outlet]
        NSTabViewItem SourceTab { get; set; }

        [Outlet]
        NSButton StartBackupButton { get; set; }

        [Outlet]
        NSButton StartBackupTab { get; set; }

        [Outlet]
        NSButton StopExport { get; set; }

        [Outlet]
        NSButton stopLoad { get; set; }

        [Outlet]
        NSButton subjectfilter { get; set; }

        [Outlet]
        NSTextField subjectfiltertext { get; set; }

        [Outlet]
        NSTabViewItem Tab1 { get; set; }

        [Outlet]
        NSView Tab1RightPane { get; set; }

        [Outlet]
        NSSplitView Tab1SplitView { get; set; }

        [Outlet]
        NSTabViewItem Tab2 { get; set; }

        [Outlet]
        NSSplitView Tab2SplitView { get; set; }

        [Outlet]
        NSOutlineView Tab2Table { get; set; }

        [Outlet]
        NSTabView TabView { get; set; }

        [Outlet]
        NSPopUpButton todate { get; set; }

        [Outlet]
        NSButton tofilter { get; set; }

        [Outlet]
        NSTextField tofiltertext { get; set; }

        [Outlet]
        NSPopUpButton tomonth { get; set; }

        [Outlet]
        NSTextField totalFiles { get; set; }

        [Outlet]
        NSTextField totalFolders { get; set; }

        [Outlet]
        NSPopUpButton toyear { get; set; }

        [Outlet]
        NSPopUpButtonCell toyearClick { get; set; }

        [Outlet]
        NSTabViewItem treeTab { get; set; }

        [Outlet]
        NSButton viewReport { get; set; }

        [Outlet]
        NSButton Tab3NextButton { get; set; }

        [Outlet]
        NSButton Tab3BackButton { get; set; }

        [Outlet]
        NSTextField EmailProgress { get; set; }

        [Outlet]
        NSTextField FailedMessagesLabel { get; set; }

        [Outlet]
        NSTextField AtchMsgLabel { get; set; }

        [Outlet]
        NSTextField ConvertedMessagesLabel { get; set; }

        [Outlet]
        NSTextField ExpConverting { get; set; }

        [Outlet]
        NSTextField ConversionErrLabel { get; set; }

        [Outlet]
        NSTextField WorkingWaitLabel { get; set; }

        [Outlet]
        NSTextField ExportingFolderLabel { get; set; }

        [Outlet]
        NSProgressIndicator EmailExpProgress { get; set; }

        /// <summary>
        /// Each Action attribute binds the selector name used in the interface to the partial
        /// method declared under it; the matching bodies are the partial implementations further
        /// down.
        /// </summary>
        [Action("appPasswordHelpClick:")]
        partial void appPasswordHelpClick(NSObject sender);

        [Action("AuthorizeClick:")]
        partial void AuthorizeClick(NSObject sender);

        [Action("AuthResetClick:")]
        partial void AuthResetClick(NSObject sender);

        [Action("browseButtonClick:")]
        partial void browseButtonClick(NSObject sender);

        [Action("buyBtn:")]
        partial void buyBtn(NSObject sender);

        [Action("DriveHelpClick:")]
        partial void DriveHelpClick(NSObject sender);

        [Action("exportTypeClicked:")]
        partial void exportTypeClicked(NSObject sender);

        [Action("FilterClick:")]
        partial void FilterClick(NSObject sender);

        /// <summary>
        /// Reuses the first-screen help handler; any exception it throws is caught and dropped so
        /// the click raises nothing.
        /// </summary>
        partial void appPasswordHelpClick(NSObject sender)
        {
            try
            {
                firstHelpClick(this);
            }
            catch
            {
            }
        }
        partial void buyBtn(NSObject sender)
        {


            string url = "https://www.softvendor.example/purchase/";
            // UseShellExecute hands the address to the system, which opens it in the default
            // browser instead of trying to launch it as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        /// <summary>
        /// The title groups are checked with independent ifs, not else-if, so a title found in two
        /// groups runs both blocks and the later one decides any control both touch; a title in no
        /// group changes nothing.
        /// </summary>
        partial void exportTypeClicked(NSObject sender)
        {
            // Single-file container types need only a destination folder, so the naming, login and
            // cloud controls are hidden.
            if (exportType.SelectedItem.Title == "PST")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = true;
                destBox.Hidden = false;

                // Each switch to a file type resets the destination to the user's Desktop,
                // discarding any folder browsed earlier.
                destPath.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
              
            }
            if (exportType.SelectedItem.Title == "OLM")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = true;
                destBox.Hidden = false;

                destPath.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;

            }
            // HTML and MHT also match the next group, which sets the same visibility and path, so
            // the outcome for them is the same.
            if (exportType.SelectedItem.Title == "EML" || exportType.SelectedItem.Title == "TXT" || exportType.SelectedItem.Title == "MSG" || exportType.SelectedItem.Title == "DOC" || exportType.SelectedItem.Title == "TXT" || exportType.SelectedItem.Title == "EMLx" || exportType.SelectedItem.Title == "HTML" || exportType.SelectedItem.Title == "MHT")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = false;
                destBox.Hidden = false;

                destPath.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
            }
            // Unlike the other file types, PDF leaves destPath untouched, so whatever path was
            // shown before stays.
            if (exportType.SelectedItem.Title == "PDF")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = false;
                destBox.Hidden = false;
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
            }
            // MBOX and the isthunderbirdinstalled type continue into later blocks: MBOX ends with
            // fileNameBox hidden by the MBOX/CSV block, and the other type has its fileNameBox
            // hidden and destPath replaced by its own block.
            if (exportType.SelectedItem.Title == "HTML" || exportType.SelectedItem.Title == "MHT" || exportType.SelectedItem.Title == "MBOX" || exportType.SelectedItem.Title == "Thunderbird")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = false;
                destBox.Hidden = false;
                destPath.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
            }
            if (exportType.SelectedItem.Title == "MBOX" || exportType.SelectedItem.Title == "CSV")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = true;
                destBox.Hidden = false;
                destPath.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
            }
            if (exportType.SelectedItem.Title == "Thunderbird")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = true;
                destBox.Hidden = false;
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
                // isthunderbirdinstalled returns either a path or the exact sentinel "Not Found",
                // which is the only value treated as absent.
                string thunderbirdPath = isthunderbirdinstalled();
                if (thunderbirdPath != "Not Found")
                {
                    destPath.StringValue = thunderbirdPath;
                }
                else
                {
                    // Clearing the field instead of leaving the Desktop path makes the user choose
                    // a folder, as the alert asks.
                    destPath.StringValue = "";

                    // RunModal blocks until the alert is dismissed, so the handler finishes only
                    // after the user has read it.
                    new NSAlert()
                    {
                        MessageText = "Thunderbird Not Found",
                        InformativeText = "Thunderbird is not installed. For exporting messages, Please select a desired destination path and proceed.",
                        Icon = NSImage.ImageNamed(NSImageName.Info)
                    }.RunModal();
                }
            }

                // Account types reuse the login box and label it with the type title; for example
                // the title Gmail gives "Gmail Email". No destination is shown because the
                // messages go to the account.
                if (exportType.SelectedItem.Title == "Rediffmail" || exportType.SelectedItem.Title == "Office 365" || exportType.SelectedItem.Title == "Outlook.com" || exportType.SelectedItem.Title == "Gmail" || exportType.SelectedItem.Title == "Yahoo")

            {
                loginBox.Hidden = false;
                fileNameBox.Hidden = true;
                destBox.Hidden = true;
                AccountLabel.StringValue = exportType.SelectedItem.Title + " Email";
                imapHost.Hidden = true;
                imaphostText.Hidden = true;
                imapPort.Hidden = true;
                imapPortText.Hidden = true;
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
            }
            // IMAP is the only account type that shows the host and port fields, and it uses a
            // generic label.
            if (exportType.SelectedItem.Title == "IMAP")
            {
                loginBox.Hidden = false;
                fileNameBox.Hidden = true;
                destBox.Hidden = true;
                AccountLabel.StringValue = "Email Address";
                imapHost.Hidden = false;
                imaphostText.Hidden = false;
                imapPort.Hidden = false;
                imapPortText.Hidden = false;
                drivebox.Hidden = true;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
            }
            // destPath is still reset to the Desktop although destBox is hidden; Authorise keeps
            // its current enabled state, since only the title changes here.
            if (exportType.SelectedItem.Title == "Dropbox")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = true;
                destBox.Hidden = true;
                destPath.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                drivebox.Hidden = false;
                AuthReset.Hidden = true;
                AuthCombo.Hidden = true;
                DriveLabel.Hidden = true;
                DriveHelp.Hidden = true;
                Authorise.Title = "Authorize Dropbox";
            }
            // The Google Drive type alone shows the profile combo, reset button, label and help.
            if (exportType.SelectedItem.Title == "GoogleDrive")
            {
                loginBox.Hidden = true;
                fileNameBox.Hidden = true;
                destBox.Hidden = true;
                destPath.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                drivebox.Hidden = false;
                AuthReset.Hidden = false;
                AuthCombo.Hidden = false;
                DriveLabel.Hidden = false;
                DriveHelp.Hidden = false;
                Authorise.Title = "Authorize GoogleDrive";
                // The button's state mirrors bGoogleDriveAuth, so returning to this type after a
                // success keeps it disabled until AuthResetClick.
                if (bGoogleDriveAuth)
                {
                    Authorise.Enabled = false;
                }
                else
                {
                    Authorise.Enabled = true;
                }
            }
        }
        /// <summary>
        /// Shows a modal help alert describing the profile-then-authorize steps; it changes no
        /// state.
        /// </summary>
        partial void DriveHelpClick(NSObject sender)
        {
            new NSAlert()
            {
                MessageText = "Help",
                InformativeText = "To use Google Drive as your backup option, first enter email address of your google drive profile or you can select already added google drive profile from the list and then click on \"Authorize GoogleDrive\" button to authorize this app to access your GoogleDrive. Use \"Reset\" button to change googledrive authorization"
            }.RunModal();
        }
        /// <summary>
        /// A folder-only picker: files cannot be chosen.
        /// </summary>
        partial void browseButtonClick(NSObject sender)
        {
            NSOpenPanel openPanel = new NSOpenPanel();
            openPanel.CanChooseDirectories = true;
            openPanel.CanChooseFiles = false;
           // RunModal returns 1 for the OK button, so cancelling leaves destPath unchanged.
           if (openPanel.RunModal() == 1)
            {
                // The chosen folder's path string is taken from the file URL the panel returns.
                destPath.StringValue = openPanel.Url.RelativePath;
            }           
        }
        /// <summary>
        /// Shows the filter options box only while the Filters checkbox is on.
        /// </summary>
        partial void FilterClick(NSObject sender)
        {
            if (Filters.State == NSCellStateValue.On)
            {
                FilterBox.Hidden = false;
            }
            else
            {
                FilterBox.Hidden = true;
            }
        }

        /// <summary>
        /// Handles only the Dropbox and Google Drive types; any other title skips straight to
        /// BringWindowFront.
        /// </summary>
        partial void AuthorizeClick(NSObject sender)
        {
            if (exportType.SelectedItem.Title == "Dropbox")
            {
                // Success is read from Constants.DAccessCode afterwards, where "none" means no
                // code was obtained, so the flag and button change only when a code came back.
                DropBox.GetDropBoxAuth();
                if (Constants.DAccessCode != "none") 
                {
                    bDropBoxAuth = true;
                    Authorise.Enabled = false;
                }                
            }
            else if (exportType.SelectedItem.Title == "GoogleDrive")
            {
               
                try
                {
                    // bFound means the typed email matches a listed profile; bnewprofile means the
                    // list was empty, so the typed email becomes the first profile.
                    bool bFound = false;
                    string profileEmail="";
                    bool bnewprofile = false;
                    if (AuthCombo.Count > 0)
                    {
                        if (AuthCombo.StringValue != null && AuthCombo.StringValue.Length > 0)
                        {
                            profileEmail = AuthCombo.StringValue;
                            for (int i = 0; i < AuthCombo.Count; i++)
                            {
                                try
                                {
                                    if (AuthCombo.GetItemObject(i).ToString() == AuthCombo.StringValue)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }
                        else if (AuthCombo.SelectedIndex== -1)
                        {
                            new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                InformativeText = "Please select a google drive profile email id from list or enter google drive profile email id.",
                                MessageText = "Select profile",
                                Icon = NSImage.ImageNamed(NSImageName.Info)
                            }.RunModal();
                            try
                            {
                                // Selecting the first profile leaves a profile in the box for the
                                // next click; a failure here is ignored.
                                AuthCombo.SelectItem(0);
                            }
                            catch (Exception ex)
                            {

                            }
                            return;
                        }
                        else
                        {
                            // Empty text with a selection: the selected item's string is used as
                            // the profile, and bFound stays false.
                            profileEmail = AuthCombo.GetItemObject(AuthCombo.SelectedIndex).ToString();
                        }
                    }
                    else
                    {
                        // Empty list: whatever is typed becomes a new profile, unless it is blank
                        // or still the prompt text.
                        profileEmail = AuthCombo.StringValue;
                        // The prompt the box shows after this alert is no profile.
                        if (profileEmail.Length <= 0 || profileEmail == "Enter google drive profile email id")
                        {
                            new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                InformativeText = "Please enter google drive profile email id.",
                                MessageText = "Enter profile",
                                Icon = NSImage.ImageNamed(NSImageName.Info)
                            }.RunModal();
                            AuthCombo.StringValue = "Enter google drive profile email id";
                            return;
                        }
                        bnewprofile = true;
                    }

                    // Token folder under the user's home directory, with Constants.TokFile used as
                    // the folder name. Tokens of profiles that are not in use are parked as
                    // "<email>___<name>".
                    string directoryToken = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/IxvaNex/" + Constants.TokFile;
                    if (!Directory.Exists(directoryToken))
                    {

                    }
                    else
                    {
                        // TopDirectoryOnly restricts the listing to files directly in the token
                        // folder.
                        var files = System.IO.Directory.EnumerateFiles(directoryToken, ".", SearchOption.TopDirectoryOnly);
                        // Only a profile already in the list can have a parked token to restore,
                        // so unknown or new emails skip the rename.
                        if (bFound)
                        {
                            foreach (string currentFile in files)
                            {
                                try
                                {
                                    FileInfo file = new FileInfo(currentFile);
                                    var fileName = file.Name;
                                    var separatorIndex = fileName.IndexOf("___");
                                    if (separatorIndex != -1)
                                    {
                                        var namePart = fileName.Substring(0, separatorIndex);
                                        if (namePart == profileEmail)
                                        {
                                            namePart = fileName.Remove(0, separatorIndex + 3);
                                            // Restores the bare name and stops, since one file per
                                            // profile is expected; File.Move throws if that name
                                            // already exists, which the catch below logs.
                                            System.IO.File.Move(currentFile, directoryToken + "/" + namePart);
                                            // Records the active profile only when its parked file
                                            // was found and renamed.
                                            Constants.strSelectedGDProfile = profileEmail;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    String errorMsg = String.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + errorMsg + " in VC.DPAC04");
                                }

                            }
                        }
                        
                    }
                    // DisableAuthButton is queued to run on the main thread rather than called
                    // inline.
                    BeginInvokeOnMainThread(DisableAuthButton);
                    try
                    {
                        // The success flag and disabled button let exportTypeClicked keep the
                        // button disabled on a later return to this type.
                        if (GoogleDrive.GetAuth())
                        {

                            bGoogleDriveAuth = true;
                            Authorise.Enabled = false;
                            // A new profile is added to the list and the box text is cleared.
                            if (bnewprofile)
                            {
                                var profileItem = new NSString(profileEmail);
                                AuthCombo.Add(profileItem);
                                AuthCombo.StringValue = "";
                            }
                            else
                            {
                                // A typed email that is not yet listed is added; listed ones are
                                // not, which keeps the list free of duplicates.
                                if (!bFound)
                                {
                                    try
                                    {
                                        var profileItem = new NSString(profileEmail);
                                        AuthCombo.Add(profileItem);
                                        AuthCombo.StringValue = "";
                                    }
                                    catch (Exception ex2)
                                    {
                                        String errorMsg = String.Format("{0} exception caught", ex2);
                                        Log.WriteErrorLog(" " + errorMsg + " in VC.DPAC02");
                                    }
                                }
                            }
                            // The folder is listed again so the renames see the files present
                            // after authorization.
                            var files1 = System.IO.Directory.EnumerateFiles(directoryToken, ".", SearchOption.TopDirectoryOnly);

                            foreach (string currentFile in files1)
                            {
                                // Parked names carry "___", so only the file the authorization
                                // wrote gets the profile's prefix.
                                if (currentFile.IndexOf("___") == -1)
                                {
                                    FileInfo file = new FileInfo(currentFile);
                                    string dest = directoryToken + "/" + profileEmail + "___" + file.Name;
                                    System.IO.File.Move(currentFile, dest);
                                    // Only the first bare-named file is renamed.
                                    break;
                                }
                            }


                        }
                        else
                        {
                            // On failure the user is told, and the button is re-enabled through
                            // the queued EnableAuthButton so they can retry.
                            new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                InformativeText = "Your GoogleDrive Authorization failed. Please retry.",
                                MessageText = "Failed",
                                Icon = NSImage.ImageNamed(NSImageName.Info)
                            }.RunModal();
                            BeginInvokeOnMainThread(EnableAuthButton);
                           
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        String errorMsg = String.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + errorMsg + " in VC.DPAC05");
                        BeginInvokeOnMainThread(EnableAuthButton);
                    }                        

                }
                catch (Exception ex)
                {
                    String errorMsg = String.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorMsg + " in VC.DPAC06");
                }
            }
            // Runs after either branch and after errors, but the two early returns for a missing
            // profile skip it.
            BringWindowFront();
          
        }
        /// <summary>
        /// Changes only the two controls; bGoogleDriveAuth, bDropBoxAuth and the token files stay
        /// as they are, so selecting Google Drive again while the flag is set disables the button
        /// once more.
        /// </summary>
        partial void AuthResetClick(NSObject sender)
        {
            Authorise.Enabled = true;
            AuthCombo.Enabled = true;
        }
    }
}
