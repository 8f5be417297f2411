/*
 * Holds state that every ViewController instance shares, namely two strings and three Aspose PST
 * FolderInfo objects, plus the routine that lets go of each designer outlet.
 * ReleaseDesignerOutlets walks the outlet fields one by one; for each one that is set, it disposes
 * the managed wrapper, which drops its hold on the native AppKit object, and then nulls the field.
 * Because every field is checked before use and cleared after, a second call finds each field null
 * and does nothing. The routine leaves the static fields alone, so they keep their values.
 */
using System;

using Aspose.Email.Storage.Pst;

using Foundation;
using AppKit;

namespace IxvaNex
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Both strings are static, so every instance sees the same values; they start null, so
		/// code reading them must allow for that until something assigns them.
		/// </summary>
		public static String imapParent = null;
		public static String imapSubParent = null;
		/// <summary>
		/// Each FolderInfo is created once when the class is first used, so these three are
		/// non-null from the start and are shared by all instances rather than held per window.
		/// </summary>
		public static FolderInfo rootfolder = new FolderInfo();
		public static FolderInfo roottemp = new FolderInfo();
		public static FolderInfo parentfolder = new FolderInfo();

		/// <summary>
		/// Each block below follows one pattern: test the field, dispose the wrapper, clear the
		/// field. The null test covers an outlet that was never connected or was already released,
		/// so the method may run at any point, and more than once.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			// For example, on a first call with Tab3NextButton connected, the wrapper is disposed
			// and the field is set to null; on a second call the test fails and the block is
			// skipped.
			if (Tab3NextButton != null) {
				Tab3NextButton.Dispose ();
				// Clearing the field after Dispose keeps later code from reaching a wrapper whose
				// native handle is gone; code that touches these fields after this method runs
				// meets null instead.
				Tab3NextButton = null;
			}

			if (Tab3BackButton != null) {
				Tab3BackButton.Dispose ();
				Tab3BackButton = null;
			}

			// The blocks do not depend on one another, because each reads and writes only its own
			// field, so adding, removing or reordering a block changes nothing for the others.
			if (EmailProgress != null) {
				EmailProgress.Dispose ();
				EmailProgress = null;
			}

			if (FailedMessagesLabel != null) {
				FailedMessagesLabel.Dispose ();
				FailedMessagesLabel = null;
			}

			if (AtchMsgLabel != null) {
				AtchMsgLabel.Dispose ();
				AtchMsgLabel = null;
			}

			if (ConvertedMessagesLabel != null) {
				ConvertedMessagesLabel.Dispose ();
				ConvertedMessagesLabel = null;
			}

			if (ExpConverting != null) {
				ExpConverting.Dispose ();
				ExpConverting = null;
			}

			if (ConversionErrLabel != null) {
				ConversionErrLabel.Dispose ();
				ConversionErrLabel = null;
			}

			if (WorkingWaitLabel != null) {
				WorkingWaitLabel.Dispose ();
				WorkingWaitLabel = null;
			}

			if (ExportingFolderLabel != null) {
				ExportingFolderLabel.Dispose ();
				ExportingFolderLabel = null;
			}

			if (EmailExpProgress != null) {
				EmailExpProgress.Dispose ();
				EmailExpProgress = null;
			}

			// Fields are referenced by their exact names, so a renamed field has to be renamed in
			// its block here too, or the code no longer compiles.
			if (accounDetails != null) {
				accounDetails.Dispose ();
				accounDetails = null;
			}

			if (AccountLabel != null) {
				AccountLabel.Dispose ();
				AccountLabel = null;
			}

			if (ActLic != null) {
				ActLic.Dispose ();
				ActLic = null;
			}

			if (appPasswordHelp != null) {
				appPasswordHelp.Dispose ();
				appPasswordHelp = null;
			}

			if (AuthCombo != null) {
				AuthCombo.Dispose ();
				AuthCombo = null;
			}

			if (Authorise != null) {
				Authorise.Dispose ();
				Authorise = null;
			}

			if (AuthReset != null) {
				AuthReset.Dispose ();
				AuthReset = null;
			}

			if (Back != null) {
				Back.Dispose ();
				Back = null;
			}

			if (BackButtonClick != null) {
				BackButtonClick.Dispose ();
				BackButtonClick = null;
			}

			if (BusyCursor != null) {
				BusyCursor.Dispose ();
				BusyCursor = null;
			}

			// toyearClick sits outside the rough alphabetical run of blocks; where a block appears
			// has no effect on what it releases.
			if (toyearClick != null) {
				toyearClick.Dispose ();
				toyearClick = null;
			}

			if (calendarOption != null) {
				calendarOption.Dispose ();
				calendarOption = null;
			}

			if (checkingText != null) {
				checkingText.Dispose ();
				checkingText = null;
			}

			if (configuredMail != null) {
				configuredMail.Dispose ();
				configuredMail = null;
			}

			if (configuredTip != null) {
				configuredTip.Dispose ();
				configuredTip = null;
			}

			// Nothing here checks whether a view is still on screen, so this should run only once
			// the controller's views are no longer needed.
			if (ConnectionProgress != null) {
				ConnectionProgress.Dispose ();
				ConnectionProgress = null;
			}

			if (ConnectionStatus != null) {
				ConnectionStatus.Dispose ();
				ConnectionStatus = null;
			}

			if (contactOrphaned != null) {
				contactOrphaned.Dispose ();
				contactOrphaned = null;
			}

			if (contactPath != null) {
				contactPath.Dispose ();
				contactPath = null;
			}

			if (datefilter != null) {
				datefilter.Dispose ();
				datefilter = null;
			}

			if (destBox != null) {
				destBox.Dispose ();
				destBox = null;
			}

			if (destimapHelp != null) {
				destimapHelp.Dispose ();
				destimapHelp = null;
			}

			if (destPath != null) {
				destPath.Dispose ();
				destPath = null;
			}

			if (drivebox != null) {
				drivebox.Dispose ();
				drivebox = null;
			}

			if (DriveHelp != null) {
				DriveHelp.Dispose ();
				DriveHelp = null;
			}

			if (DriveLabel != null) {
				DriveLabel.Dispose ();
				DriveLabel = null;
			}

			if (emailAddress != null) {
				emailAddress.Dispose ();
				emailAddress = null;
			}

			if (emailBox != null) {
				emailBox.Dispose ();
				emailBox = null;
			}

			if (emailNum != null) {
				emailNum.Dispose ();
				emailNum = null;
			}

			if (emailOption != null) {
				emailOption.Dispose ();
				emailOption = null;
			}

			if (EmailSource != null) {
				EmailSource.Dispose ();
				EmailSource = null;
			}

			if (embedAttach != null) {
				embedAttach.Dispose ();
				embedAttach = null;
			}

			if (excludeBodyAttachments != null) {
				excludeBodyAttachments.Dispose ();
				excludeBodyAttachments = null;
			}

			if (Export2Cursor != null) {
				Export2Cursor.Dispose ();
				Export2Cursor = null;
			}

			if (ExportCursor != null) {
				ExportCursor.Dispose ();
				ExportCursor = null;
			}

			if (exportProgress != null) {
				exportProgress.Dispose ();
				exportProgress = null;
			}

			// Container outlets such as ExportTab and ExportTable get their own blocks, and so do
			// ExportTableCol1 through ExportTableCol6; each wrapper is disposed through its own
			// field.
			if (ExportTab != null) {
				ExportTab.Dispose ();
				ExportTab = null;
			}

			if (ExportTable != null) {
				ExportTable.Dispose ();
				ExportTable = null;
			}

			if (ExportTableCol1 != null) {
				ExportTableCol1.Dispose ();
				ExportTableCol1 = null;
			}

			if (ExportTableCol2 != null) {
				ExportTableCol2.Dispose ();
				ExportTableCol2 = null;
			}

			if (ExportTableCol3 != null) {
				ExportTableCol3.Dispose ();
				ExportTableCol3 = null;
			}

			if (ExportTableCol4 != null) {
				ExportTableCol4.Dispose ();
				ExportTableCol4 = null;
			}

			if (ExportTableCol5 != null) {
				ExportTableCol5.Dispose ();
				ExportTableCol5 = null;
			}

			if (ExportTableCol6 != null) {
				ExportTableCol6.Dispose ();
				ExportTableCol6 = null;
			}

			if (exportType != null) {
				exportType.Dispose ();
				exportType = null;
			}

			if (extractAttach != null) {
				extractAttach.Dispose ();
				extractAttach = null;
			}

			if (fileFolders != null) {
				fileFolders.Dispose ();
				fileFolders = null;
			}

			if (fileNameBox != null) {
				fileNameBox.Dispose ();
				fileNameBox = null;
			}

			if (fileNames != null) {
				fileNames.Dispose ();
				fileNames = null;
			}

			if (FilterBox != null) {
				FilterBox.Dispose ();
				FilterBox = null;
			}

			if (Filters != null) {
				Filters.Dispose ();
				Filters = null;
			}

			if (firstHelp != null) {
				firstHelp.Dispose ();
				firstHelp = null;
			}

			if (FirstTabs != null) {
				FirstTabs.Dispose ();
				FirstTabs = null;
			}

			// Filters and Fiters are two separate fields, each with its own block; both are
			// released if set.
			if (Fiters != null) {
				Fiters.Dispose ();
				Fiters = null;
			}

			if (FolderPane != null) {
				FolderPane.Dispose ();
				FolderPane = null;
			}

			if (FolderStatus != null) {
				FolderStatus.Dispose ();
				FolderStatus = null;
			}

			if (foldertext != null) {
				foldertext.Dispose ();
				foldertext = null;
			}

			if (fromdate != null) {
				fromdate.Dispose ();
				fromdate = null;
			}

			if (fromfilter != null) {
				fromfilter.Dispose ();
				fromfilter = null;
			}

			if (fromfiltertext != null) {
				fromfiltertext.Dispose ();
				fromfiltertext = null;
			}

			if (frommonth != null) {
				frommonth.Dispose ();
				frommonth = null;
			}

			if (fromyear != null) {
				fromyear.Dispose ();
				fromyear = null;
			}

			// Tab outlets such as frontTab, optionsTab and treeTab are cleared field by field,
			// just as single controls are; nothing in this method walks a view hierarchy.
			if (frontTab != null) {
				frontTab.Dispose ();
				frontTab = null;
			}

			if (imapHost != null) {
				imapHost.Dispose ();
				imapHost = null;
			}

			if (imaphostText != null) {
				imaphostText.Dispose ();
				imaphostText = null;
			}

			if (imapPort != null) {
				imapPort.Dispose ();
				imapPort = null;
			}

			if (imapPortText != null) {
				imapPortText.Dispose ();
				imapPortText = null;
			}

			if (infoText != null) {
				infoText.Dispose ();
				infoText = null;
			}

			if (itemtext != null) {
				itemtext.Dispose ();
				itemtext = null;
			}

			// Several outlets carry Cursor in their names (BusyCursor, ExportCursor, ScanCursor
			// and this one); each is its own field and is released on its own.
			if (LoadingFolderCursor != null) {
				LoadingFolderCursor.Dispose ();
				LoadingFolderCursor = null;
			}

			if (LoadingStatus != null) {
				LoadingStatus.Dispose ();
				LoadingStatus = null;
			}

			if (loginBox != null) {
				loginBox.Dispose ();
				loginBox = null;
			}

			if (LoginButton != null) {
				LoginButton.Dispose ();
				LoginButton = null;
			}

			if (LoginCursor != null) {
				LoginCursor.Dispose ();
				LoginCursor = null;
			}

			if (Next != null) {
				Next.Dispose ();
				Next = null;
			}

			if (onlyExportSent != null) {
				onlyExportSent.Dispose ();
				onlyExportSent = null;
			}

			if (optionsTab != null) {
				optionsTab.Dispose ();
				optionsTab = null;
			}

			if (orphanedMail != null) {
				orphanedMail.Dispose ();
				orphanedMail = null;
			}

			if (otherOption != null) {
				otherOption.Dispose ();
				otherOption = null;
			}

			if (otherTip != null) {
				otherTip.Dispose ();
				otherTip = null;
			}

			if (passWord != null) {
				passWord.Dispose ();
				passWord = null;
			}

			if (pathLabel != null) {
				pathLabel.Dispose ();
				pathLabel = null;
			}

			if (pdfBox != null) {
				pdfBox.Dispose ();
				pdfBox = null;
			}

			if (pstBox != null) {
				pstBox.Dispose ();
				pstBox = null;
			}

			if (psttext != null) {
				psttext.Dispose ();
				psttext = null;
			}

			if (ReportTab != null) {
				ReportTab.Dispose ();
				ReportTab = null;
			}

			if (ResetButton != null) {
				ResetButton.Dispose ();
				ResetButton = null;
			}

			if (SavingTab != null) {
				SavingTab.Dispose ();
				SavingTab = null;
			}

			if (ScanCursor != null) {
				ScanCursor.Dispose ();
				ScanCursor = null;
			}

			if (scanningText != null) {
				scanningText.Dispose ();
				scanningText = null;
			}

			if (SelectiveMailFolders != null) {
				SelectiveMailFolders.Dispose ();
				SelectiveMailFolders = null;
			}

			if (SelectSourceTab != null) {
				SelectSourceTab.Dispose ();
				SelectSourceTab = null;
			}

			if (selectTab != null) {
				selectTab.Dispose ();
				selectTab = null;
			}

			if (sepPst != null) {
				sepPst.Dispose ();
				sepPst = null;
			}

			if (sourceemailText != null) {
				sourceemailText.Dispose ();
				sourceemailText = null;
			}

			if (sourceHost != null) {
				sourceHost.Dispose ();
				sourceHost = null;
			}

			if (sourcehostText != null) {
				sourcehostText.Dispose ();
				sourcehostText = null;
			}

			if (sourceleftpane != null) {
				sourceleftpane.Dispose ();
				sourceleftpane = null;
			}

			if (SourcePane != null) {
				SourcePane.Dispose ();
				SourcePane = null;
			}

			if (sourcepassText != null) {
				sourcepassText.Dispose ();
				sourcepassText = null;
			}

			// sourcePort and sourceportText differ only in case, and C# treats them as two fields,
			// so each has its own block.
			if (sourcePort != null) {
				sourcePort.Dispose ();
				sourcePort = null;
			}

			if (sourceportText != null) {
				sourceportText.Dispose ();
				sourceportText = null;
			}

			if (SourceTab != null) {
				SourceTab.Dispose ();
				SourceTab = null;
			}

			if (StartBackupButton != null) {
				StartBackupButton.Dispose ();
				StartBackupButton = null;
			}

			if (StartBackupTab != null) {
				StartBackupTab.Dispose ();
				StartBackupTab = null;
			}

			if (StopExport != null) {
				StopExport.Dispose ();
				StopExport = null;
			}

			if (stopLoad != null) {
				stopLoad.Dispose ();
				stopLoad = null;
			}

			if (subjectfilter != null) {
				subjectfilter.Dispose ();
				subjectfilter = null;
			}

			if (subjectfiltertext != null) {
				subjectfiltertext.Dispose ();
				subjectfiltertext = null;
			}

			if (Tab1 != null) {
				Tab1.Dispose ();
				Tab1 = null;
			}

			if (Tab1RightPane != null) {
				Tab1RightPane.Dispose ();
				Tab1RightPane = null;
			}

			if (Tab1SplitView != null) {
				Tab1SplitView.Dispose ();
				Tab1SplitView = null;
			}

			if (Tab2 != null) {
				Tab2.Dispose ();
				Tab2 = null;
			}

			if (Tab2SplitView != null) {
				Tab2SplitView.Dispose ();
				Tab2SplitView = null;
			}

			if (Tab2Table != null) {
				Tab2Table.Dispose ();
				Tab2Table = null;
			}

			// TabView is released after Tab1 and Tab2 in this sequence; since each Dispose call
			// goes to its own field's wrapper, that order does not change what ends up released.
			if (TabView != null) {
				TabView.Dispose ();
				TabView = null;
			}

			if (todate != null) {
				todate.Dispose ();
				todate = null;
			}

			if (tofilter != null) {
				tofilter.Dispose ();
				tofilter = null;
			}

			if (tofiltertext != null) {
				tofiltertext.Dispose ();
				tofiltertext = null;
			}

			if (tomonth != null) {
				tomonth.Dispose ();
				tomonth = null;
			}

			// No Dispose call here is wrapped in a try, so an exception from any block ends the
			// method and leaves every field after it, such as totalFiles, still set.
			if (totalFiles != null) {
				totalFiles.Dispose ();
				totalFiles = null;
			}

			if (totalFolders != null) {
				totalFolders.Dispose ();
				totalFolders = null;
			}

			if (toyear != null) {
				toyear.Dispose ();
				toyear = null;
			}

			if (treeTab != null) {
				treeTab.Dispose ();
				treeTab = null;
			}

			// viewReport is the last field cleared; once this block finishes, every outlet handled
			// here is null, which is the state that a repeated call starts from.
			if (viewReport != null) {
				viewReport.Dispose ();
				viewReport = null;
			}
		}
	}
}
