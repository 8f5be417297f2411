/*
 * Runs one export pass on a background worker thread. It signs in to the source mailbox with one
 * of two IMAP libraries, walks the folders in Constants.selectedFiles, and writes each folder's
 * messages to the target that Constants.exportType names: another IMAP server, a PST store, mbox
 * or CSV files, or one file per message. State is shared through static Constants fields:
 * counters, a stop flag, and per-folder lists indexed by fileCount, which the main thread reads
 * for labels and progress. A resume file keeps each folder's next sequence number. When the loop
 * ends, the store and client are closed and the window is reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using AppKit;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Filespec;
using MailBee.ImapMail;
using FileStream = System.IO.FileStream;
using LoadOptions = Aspose.Words.LoadOptions;
using MailMessage = Aspose.Email.MailMessage;

namespace IxvaNex
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Handler for the worker's DoWork event, so all of it runs off the main thread, and e is
		/// not used. Results come back only through Constants and the posted UI updates.
		/// Constants.selectedFiles, exportType, destination and iLibFlag must be set before the
		/// worker starts. totItemCountlist must already hold one entry per selected folder, because
		/// this method only reads it and never fills it.
		/// </summary>
		private void Exportbgw_DoWork(object sender, DoWorkEventArgs e)
		{
			// Declared before the try, so the clients and the PST store are closed after an error too.
			Imap imap = null;
			Aspose.Email.Clients.Imap.ImapClient imapClient = null;
			// Created only for the "PST" export type. It stays null otherwise, and the closing
			// step checks for that before disposing it.
			PersonalStorage personalStorage = null;
			try
			{
				// AppKit controls may only be changed on the main thread. Every UI change in this
				// method is therefore queued with BeginInvokeOnMainThread, and it runs later,
				// after the worker has moved on.
				this.BeginInvokeOnMainThread(delegate
				{
					this.Tab3NextButton.Enabled = true;
				});
				// The info file's folder is the saving log's too, so it is made before the first line.
				Log.CreateInfoFile();
				// Header block of the saving log for this run: blank lines, a separator, the start
				// time and the export type.
				Log.WriteLog("\n\n");
				Log.WriteLog("----------------------------------------------");
				Log.WriteLog("Start Date & Time : " + DateTime.Now.ToString());
				Log.WriteLog("----------------------------------------------");
				Log.WriteLog("\n");
				Log.WriteLog("Saving Type : " + Constants.exportType);
				Log.WriteLog("\n");
				// The counters and flags below are static and keep their values from the previous
				// run, so each one is zeroed before any folder is read. Entries for this run are
				// inserted at fileCount, which also starts again at zero.
				Constants.conversionFinish = false;
				Constants.driveemailcount = 0;
				Constants.uploadrunning = false;
				Constants.iFileIndexForProgress = 0;
				Constants.lUploadFiles.Clear();
				Constants.iLastUpload = 0;
				this.fileCount = 0;
				Constants.IntermediateProgress = 0.00;
				Constants.fileCountdisp = 0;
				Constants.emailCount = 0;
				Constants.FailedemailCount = 0;
				Constants.iCurMsgFilesCount = 0;
				Constants.skippedCount = 0;
				Constants.emailperfolderCount = 0;
				// The empty catch below swallows any error that escapes both sign-in attempts, so
				// the run goes on to the folder loop whatever happened here.
				try
				{
					// iLibFlag picks the source library: 1 is the MailBee Imap object in imap, and
					// 2 is the Aspose ImapClient in imapClient. Every later branch that reads
					// messages, and the closing step, tests the same flag. The flag must therefore
					// name the client that actually signed in.
					if (Constants.iLibFlag == 1)
					{
						try
						{
							// When the MailBee sign-in returns 1, the connection sheet is shown
							// and the method returns at once. That skips the folder loop and also
							// the closing steps at the end of the method.
							if (this.Tab1NextThread_LoginForLib1(ref imap) == 1)
							{
								this.Connection1AlertResponse = 0;
								this.BeginInvokeOnMainThread(delegate
								{
									this.Connection1PopupWindow.ShowSheet(NSApplication.SharedApplication.KeyWindow);
								});
								return;
							}
						}
						catch (Exception ex)
						{
							// A MailBee sign-in that throws is logged and treated like having no
							// connection, which sends control to the Aspose fallback below.
							Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.Thread03001");
							imap = null;
						}
						// Fallback: when the MailBee object is missing, the Aspose client is tried
						// with the same account.
						if (imap == null)
						{
							try
							{
								this.Tab1NextThread_Login(ref imapClient);
							}
							catch (Exception ex2)
							{
								Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex2) + " in VC.Thread03002");
								imapClient = null;
							}
							if (imapClient != null)
							{
								// Switching the flag to 2 makes the message loop and the closing
								// step use imapClient from here on. If this sign-in also fails,
								// the flag stays 1 and imap stays null.
								Constants.iLibFlag = 2;
							}
						}
					}
					else if (Constants.iLibFlag == 2)
					{
						// The sign-in used the Aspose client, so the run signs in with it too.
						this.Tab1NextThread_Login(ref imapClient);
					}
				}
				catch
				{
				}
				MboxrdStorageWriter mboxrdStorageWriter = null;
				// Constants.PathForDropBox takes the destination root for this run.
				Constants.PathForDropBox = Constants.destination;
				// One PST store serves the whole run, and every selected folder becomes a folder
				// inside it. The store file is named from the current local time. Each '/' and ':'
				// of the time string becomes '-', so the stamp holds no path separator or colon.
				// The store is created in Unicode format.
				if (Constants.exportType == "PST")
				{
					string pstStamp = DateTime.Now.ToString().Replace('/', '-').Replace(':', '-');
					personalStorage = PersonalStorage.Create(Constants.destination + Path.DirectorySeparatorChar.ToString() + pstStamp + "-MineNix.pst", FileFormatVersion.Unicode);
				}
				// Each Node is one selected source folder. FullPath is its path on the server,
				// MSGCount its message count, and Tag a backslash-separated path used by the "OLM"
				// layout. Folders are handled in list order, and each one takes the next index
				// fileCount in the per-folder lists.
				using (List<Node>.Enumerator enumerator = Constants.selectedFiles.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Node node = enumerator.Current;
						// Per-folder state: the progress index and the list of failed sequence
						// numbers are cleared for each folder.
						Constants.iFileIndexForProgress = 0;
						Constants.FailedList.Clear();
						// Key of this folder's entry in the resume file: source, account and
						// folder path joined by commas, for example "source,account,INBOX/Work".
						// The same key is read here, updated after each message, and removed when
						// the folder completes.
						string folderNameAndPath = Constants.selectedSource + "," + Constants.sourceEmail + "," + node.FullPath;
						bool entryFound = false;
						// startNumber is the first sequence number to read. Only the MailBee loop
						// starts from it; the Aspose loop always walks every message it lists.
						int startNumber = 1;
						try
						{
							if (Constants.resumefromlast)
							{
								// When resuming, FindEntryInInfoFile may replace startNumber with
								// the number saved by an earlier run, and it sets entryFound.
								Log.FindEntryInInfoFile(folderNameAndPath, ref startNumber, ref entryFound);
							}
						}
						catch
						{
							// If the resume file can't be read, the folder starts from its first
							// message.
							startNumber = 1;
						}
						// This test runs before each folder. A stop request, or productType "1"
						// once 25 messages have been converted in the run, ends the folder loop.
						// The same test is repeated before every message.
						if (Constants.stopExport || (Constants.productType == "1" && Constants.emailCount >= 25))
						{
							break;
						}
						string outputFolder = null;
						// outputFolder starts at the destination root for every folder. The
						// branches below extend it by one directory per path segment.
						outputFolder = Constants.destination;
						Constants.folder = node.FullPath;
						Constants.mboxfile = node.FullPath;
						// mboxfilesList, totExportedCountlist, totFailedCountlist and
						// exportStatlist are parallel lists. Each branch below inserts this
						// folder's entry at fileCount and later raises fileCount by one. Index
						// fileCount therefore names the same folder in every list, and in
						// totItemCountlist too.
						Constants.mboxfilesList.Insert(this.fileCount, node.FullPath);
						Aspose.Email.Storage.Pst.FolderInfo category = null;
						string mboxPath = null;
						string csvPath = null;
						string rootFolderName = null;
						string[] segments;
						int segmentIndex;
						// A folder with no messages gets zero counts and the status "Skipped". No
						// destination folder or file is made for it.
						if (node.MSGCount == 0)
						{
							Constants.totExportedCountlist.Insert(this.fileCount, 0);
							Constants.totFailedCountlist.Insert(this.fileCount, 0);
							Constants.exportStatlist.Insert(this.fileCount, "Skipped");
							Log.WriteLog("Folder: " + Constants.mboxfilesList[this.fileCount]);
							Log.WriteLog("Converted Messages Count: 0");
							Log.WriteLog("Failed Messages Count: 0");
							Log.WriteLog("Total Messages: 0");
							Log.WriteLog("Status: Skipped");
							Log.WriteLog("\n");
							Constants.skippedCount++;
							Constants.fileCountdisp++;
							this.fileCount++;
						}
						else
						{
							if (Constants.stopExport)
							{
								break;
							}
							int pstDepth = 0;
							// With selective folders and the only-sent option on, a folder whose
							// path holds no "sent" in any letter case is passed over. It gets zero
							// counts, is logged and moves the progress bar, but none of its
							// messages is read. For example, "INBOX/Work" is passed over and "Sent
							// Items" is kept.
							if (!node.FullPath.ToLower().Contains("sent") && this.selectiveMailFoldersOn && this.onlyExportSentOn)
							{
								Constants.fileCountdisp++;
								Constants.totExportedCountlist.Insert(this.fileCount, 0);
								Constants.totFailedCountlist.Insert(this.fileCount, 0);
								Constants.exportStatlist.Insert(this.fileCount, "In progress");
								// The label is filled later on the main thread, so it takes this folder's index now.
								int shownFile = this.fileCount;
								this.BeginInvokeOnMainThread(delegate
								{
									this.FailedMessagesLabel.StringValue = string.Concat(new string[]
									{
										"Exported Messages: ",
										Constants.totExportedCountlist[shownFile].ToString(),
										" out of ",
										Constants.totItemCountlist[shownFile].ToString()
									});
									this.EmailProgress.IntValue = 0;
								});
								// ProgressValue is each folder's share of the bar. After the
								// folder at index fileCount, the bar stands at
								// ProgressValue*(fileCount+1); with ProgressValue 10 and fileCount
								// 2 it reads 30.
								Constants.Progress = (double)Constants.ProgressValue * (this.fileCount + 1);
								this.BeginInvokeOnMainThread(delegate
								{
									this.exportProgress.DoubleValue = Constants.Progress;
								});
								Log.WriteLog("Folder: " + Constants.mboxfile);
								Log.WriteLog("Messages Starting Point: " + startNumber.ToString());
								Log.WriteLog("Converted Messages Count: " + Constants.emailperfolderCount.ToString());
								Log.WriteLog("Failed Messages Count: " + Constants.totFailedCountlist[this.fileCount].ToString());
								Log.WriteLog("Total Messages: " + Constants.totItemCountlist[this.fileCount].ToString());
								Log.WriteLog("---------------------------------------------------------------");
								Log.WriteLog("\n");
								this.fileCount++;
							}
							else
							{
								// The server path is split on the platform's separator, which is
								// '/' on macOS, so "INBOX/Work" gives the segments "INBOX" and
								// "Work". Each target below maps these segments to its own folder
								// levels.
								string[] pathSegments = node.FullPath.Split(Path.DirectorySeparatorChar, StringSplitOptions.None);
								if (Constants.exportType == "OLM")
								{
									// The fixed prefix is split on '/' too. Its leading and
									// trailing slashes give empty segments. Path.Combine with an
									// empty second part returns the first part unchanged, so those
									// segments add no level.
									segments = "/Local/com.microsoft.__Messages/".Split(Path.DirectorySeparatorChar, StringSplitOptions.None);
									for (segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
									{
										string segment = segments[segmentIndex];
										outputFolder = Path.Combine(outputFolder, segment);
										if (!Directory.Exists(outputFolder))
										{
											Directory.CreateDirectory(outputFolder);
										}
									}
									// The rest of the "OLM" layout comes from node.Tag, split on
									// backslashes rather than on the platform separator, with one
									// directory per part.
									pathSegments = node.Tag.Split(new string[]
									{
										"\\"
									}, StringSplitOptions.None);
									segments = pathSegments;
									for (segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
									{
										string segment = segments[segmentIndex];
										outputFolder = Path.Combine(outputFolder, segment);
										if (!Directory.Exists(outputFolder))
										{
											Directory.CreateDirectory(outputFolder);
										}
									}
								}
								// Seven export types write to an IMAP server held in
								// Constants.destClient. A root folder is found or made on that
								// server, then one child folder per path segment. The deepest
								// folder is left in imapParent for AppendMessage.
								if (Constants.exportType == "IMAP" || Constants.exportType == "Office 365" || Constants.exportType == "Gmail" || Constants.exportType == "G Suite" || Constants.exportType == "Rediffmail" || Constants.exportType == "Yahoo" || Constants.exportType == "Outlook.com")
								{
									// dateRootName is used only for "Rediffmail", whose root
									// folder is named from the current time. The other IMAP
									// targets use Constants.rootname as it was set before the run.
									string dateRootName = DateTime.Now.GetDateTimeFormats()[15];
									if (Constants.exportType == "Rediffmail")
									{
										Constants.rootname = dateRootName;
									}
									else if (Constants.exportType == "IMAP" && Constants.destClient.Delimiter == ".")
									{
										// When the destination IMAP server uses '.' as its
										// hierarchy delimiter, a dot in the root name would split
										// it into levels, so each dot becomes '-'.
										Constants.rootname = Constants.rootname.Replace(".", "-");
									}
									rootFolderName = Constants.rootname;
									Aspose.Email.Clients.Imap.ImapFolderInfo imapFolderInfo = null;
									// ExistFolder leaves imapFolderInfo null when no such folder
									// exists. A missing root is created and its name is used as it
									// stands; an existing root is addressed by the name the server
									// reports.
									Constants.destClient.ExistFolder(rootFolderName, out imapFolderInfo);
									if (imapFolderInfo == null)
									{
										Constants.destClient.CreateFolder(rootFolderName);
										Constants.destClient.ListFolders(rootFolderName);
										// imapParent is a field of the class, not a local, and it
										// carries the current parent folder from one segment to
										// the next.
										imapParent = rootFolderName;
									}
									else
									{
										imapParent = imapFolderInfo.Name;
									}
									// Each segment is appended to the current parent with '/', and
									// each pair of spaces in it becomes one space. With root
									// "Backup" and segments "INBOX" and "Work", the path grows to
									// "Backup/INBOX" and then "Backup/INBOX/Work". Each level is
									// created only when ExistFolder finds nothing.
									segments = pathSegments;
									for (segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
									{
										string segment = segments[segmentIndex];
										string childFolderPath = null;
										if (segment.Contains("  "))
										{
											childFolderPath = imapParent + "/" + segment.Replace("  ", " ");
										}
										else
										{
											childFolderPath = imapParent + "/" + segment;
										}
										Aspose.Email.Clients.Imap.ImapFolderInfo imapFolderInfo2 = null;
										Constants.destClient.ExistFolder(childFolderPath, out imapFolderInfo2);
										if (imapFolderInfo2 == null)
										{
											Constants.destClient.SelectFolder(rootFolderName);
											Constants.destClient.CreateFolder(childFolderPath);
											imapParent = childFolderPath;
										}
										else
										{
											imapParent = imapFolderInfo2.Name;
										}
									}
								}
								else if (Constants.exportType == "PST")
								{
									// PST: the first segment is found or added directly under the
									// store's root folder and kept in rootfolder. Each later
									// segment is found or added under the previous one, in
									// parentfolder. pstDepth starts at zero for every folder, so
									// "INBOX/Work" always yields Root/INBOX/Work. The deepest
									// folder becomes category, where messages are added.
									segments = pathSegments;
									for (segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
									{
										string segment = segments[segmentIndex];
										if (pstDepth == 0)
										{
											Aspose.Email.Storage.Pst.FolderInfo folderInfo = new Aspose.Email.Storage.Pst.FolderInfo();
											// Only the first segment goes through
											// Path.GetFileName, which keeps the text after its
											// last separator. The deeper segments are used as they
											// stand.
											folderInfo = personalStorage.RootFolder.GetSubFolder(Path.GetFileName(segment));
											if (folderInfo == null)
											{
												rootfolder = personalStorage.RootFolder.AddSubFolder(Path.GetFileName(segment));
											}
											else
											{
												rootfolder = folderInfo;
											}
											parentfolder = rootfolder;
											pstDepth++;
										}
										else
										{
											Aspose.Email.Storage.Pst.FolderInfo folderInfo2 = new Aspose.Email.Storage.Pst.FolderInfo();
											folderInfo2 = parentfolder.GetSubFolder(segment);
											if (folderInfo2 == null)
											{
												parentfolder = parentfolder.AddSubFolder(segment);
											}
											else
											{
												parentfolder = folderInfo2;
											}
											pstDepth++;
										}
									}
									category = parentfolder;
								}
								else if (Constants.exportType == "MBOX")
								{
									// MBOX: one directory per segment, and the mbox file sits in
									// the deepest one, named after the folder's last segment. With
									// destination D and "INBOX/Work", the file is
									// D/INBOX/Work/Work.mbox.
									string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(node.FullPath);
									Constants.ext = ".mbox";
									segments = pathSegments;
									for (segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
									{
										string segment = segments[segmentIndex];
										outputFolder = Path.Combine(outputFolder, segment);
										if (!Directory.Exists(outputFolder))
										{
											Directory.CreateDirectory(outputFolder);
										}
									}
									mboxPath = outputFolder + Path.DirectorySeparatorChar.ToString() + fileNameWithoutExtension + Constants.ext;
								}
								else if (Constants.exportType == "Thunderbird")
								{
									// Thunderbird: each segment gets a directory named after the
									// segment plus ".sbd". The mbox file is written beside the
									// deepest ".sbd" directory, because the last directory's name
									// is removed from outputFolder. D/INBOX.sbd/Work.sbd therefore
									// puts the file in D/INBOX.sbd, named Work plus Constants.ext.
									string fileNameWithoutExtension2 = Path.GetFileNameWithoutExtension(node.FullPath);
									segments = pathSegments;
									for (segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
									{
										string segment = segments[segmentIndex];
										outputFolder = Path.Combine(outputFolder, segment + ".sbd");
										if (!Directory.Exists(outputFolder))
										{
											Directory.CreateDirectory(outputFolder);
										}
									}
									mboxPath = string.Concat(new string[]
									{
										outputFolder.Replace(Path.GetFileName(outputFolder), ""),
										Path.DirectorySeparatorChar.ToString(),
										fileNameWithoutExtension2,
										Constants.ext
									});
								}
								else if (Constants.exportType == "CSV")
								{
									// CSV: one directory per segment and one CSV file per folder,
									// named after the last segment, for example
									// D/INBOX/Work/Work.csv. Its header row is written with the
									// first message.
									Constants.ext = ".csv";
									string fileNameWithoutExtension3 = Path.GetFileNameWithoutExtension(node.FullPath);
									segments = pathSegments;
									for (segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
									{
										string segment = segments[segmentIndex];
										outputFolder = Path.Combine(outputFolder, segment);
										if (!Directory.Exists(outputFolder))
										{
											Directory.CreateDirectory(outputFolder);
										}
									}
									csvPath = string.Concat(new string[]
									{
										outputFolder,
										Path.DirectorySeparatorChar.ToString(),
										fileNameWithoutExtension3,
										Constants.ext
									});
								}
								else
								{
									// Every other file type writes one file per message and only
									// needs the directory tree; the file names are built per
									// message below.
									segments = pathSegments;
									for (segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
									{
										string segment = segments[segmentIndex];
										outputFolder = Path.Combine(outputFolder, segment);
										if (!Directory.Exists(outputFolder))
										{
											Directory.CreateDirectory(outputFolder);
										}
									}
								}
								// The folder is now counted as shown and given its list entries
								// with status "In progress", before any message is read.
								Constants.fileCountdisp++;
								Constants.totExportedCountlist.Insert(this.fileCount, 0);
								Constants.totFailedCountlist.Insert(this.fileCount, 0);
								Constants.exportStatlist.Insert(this.fileCount, "In progress");
								// The label is filled later on the main thread, so it takes this folder's index now.
								int shownFile = this.fileCount;
								this.BeginInvokeOnMainThread(delegate
								{
									this.FailedMessagesLabel.StringValue = string.Concat(new string[]
									{
										"Exported Messages: ",
										Constants.totExportedCountlist[shownFile].ToString(),
										" out of ",
										Constants.totItemCountlist[shownFile].ToString()
									});
									this.EmailProgress.IntValue = 0;
								});
								// For the Aspose library, the messages are listed in pages of up to
								// 30, oldest first, until the last page.
								int pageSize = 30;
								// Only the MailBee path fills messageCount, and only the Aspose
								// path fills imapMessageInfoCollection.
								int messageCount = 0;
								Aspose.Email.Clients.Imap.PageSettings pageSettings = new Aspose.Email.Clients.Imap.PageSettings();
								Aspose.Email.Clients.Imap.ImapMessageInfoCollection imapMessageInfoCollection = null;
								// A new mbox writer is opened for each mbox or Thunderbird folder,
								// and FileMode.Create empties any file already at mboxPath. The
								// writer is disposed at the end of the folder.
								if (mboxPath != null)
								{
									if (Constants.exportType == "MBOX" || Constants.exportType == "Thunderbird")
									{
										try
										{
											mboxrdStorageWriter = new MboxrdStorageWriter(new FileStream(mboxPath, System.IO.FileMode.Create, System.IO.FileAccess.Write), false);
										}
										catch
										{
											// If opening the file fails, the error texts are
											// posted and the progress animation is stopped. The
											// folder loop still goes on below.
											if (mboxrdStorageWriter != null)
											{
												mboxrdStorageWriter.Dispose();
											}
											this.BeginInvokeOnMainThread(delegate
											{
												this.ConversionErrLabel.StringValue = "CONVERSION CANCELLED";
												this.WorkingWaitLabel.StringValue = "MBOX conversion failed. File is either corrupt or busy. Please close the selected file and try again";
												this.EmailExpProgress.StopAnimation(null);
												this.EmailExpProgress.Hidden = true;
												this.ExpConverting.StringValue = "Converting Emails";
											});
										}
									}
								}
								try
								{
									// The MailBee path only selects the folder and reads how many
									// messages it holds. Messages are then fetched one by one by
									// sequence number.
									if (Constants.iLibFlag == 1)
									{
										imap.SelectFolder(node.FullPath);
										messageCount = imap.MessageCount;
									}
									else if (Constants.iLibFlag == 2)
									{
										imapClient.SelectFolder(node.FullPath);
										// The Aspose path lists every message's summary before
										// fetching any, in ascending order, 30 per page. A folder
										// of 65 messages takes pages of 30, 30 and 5: the first
										// call plus two calls through NextPage. The items of each
										// page are added to one collection.
										pageSettings.AscendingSorting = true;
										Aspose.Email.Clients.Imap.ImapPageInfo imapPageInfo = imapClient.ListMessagesByPage(pageSize, pageSettings);
										imapMessageInfoCollection = imapPageInfo.Items;
										while (!imapPageInfo.LastPage)
										{
											imapPageInfo = imapClient.ListMessagesByPage(imapPageInfo.NextPage, pageSettings);
											imapMessageInfoCollection.AddRange(imapPageInfo.Items);
										}
									}
								}
								catch (Exception ex3)
								{
									// A failed select or listing is only printed. messageCount
									// stays 0, or the collection stays null.
									Console.WriteLine(ex3);
								}
								// emailperfolderCount counts the messages of this folder that get
								// past the filter. It is passed as a number to some of the
								// file-name steps, and it is the converted count in the folder's
								// log.
								Constants.totalmessages = 0;
								Constants.emailperfolderCount = 0;
								if (Constants.iLibFlag == 1)
								{
									// Sequence numbers are 1-based and inclusive. startNumber is the
									// resume point, 1 by default. When messageCount is 0 because the
									// select failed or the folder is empty, the loop does not run.
									for (int i = startNumber; i <= messageCount; i++)
									{
										// Every tenth sequence number, the four status labels and
										// their tooltips are rebuilt from Tab3Message on the main
										// thread.
										if (i % 10 == 0)
										{
											this.BeginInvokeOnMainThread(delegate
											{
												this.EmailProgress.IntValue = i;
												this.Tab3Message[0] = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
												this.Tab3Message[1] = "Failed Messages: " + Constants.totFailedCountlist[0].ToString();
												this.Tab3Message[2] = "Converted Emails: " + Constants.emailCount;
												this.Tab3Message[3] = "Converting in progress...";
												for (int j = 0; j < 4; j++)
												{
													if (j == 0)
													{
														this.FailedMessagesLabel.StringValue = this.Tab3Message[0];
														this.FailedMessagesLabel.ToolTip = this.Tab3Message[0];
													}
													if (j == 1)
													{
														this.AtchMsgLabel.StringValue = this.Tab3Message[1];
														this.AtchMsgLabel.ToolTip = this.Tab3Message[1];
													}
													if (j == 2)
													{
														this.ConvertedMessagesLabel.StringValue = this.Tab3Message[2];
														this.ConvertedMessagesLabel.ToolTip = this.Tab3Message[2];
													}
													if (j == 3)
													{
														this.ExpConverting.StringValue = this.Tab3Message[3];
														this.ExpConverting.ToolTip = this.Tab3Message[3];
													}
												}
											});
										}
										// The stop and trial tests are repeated here, so a request
										// takes effect before the next message is read.
										if (Constants.stopExport || (Constants.productType == "1" && Constants.emailCount >= 25))
										{
											break;
										}
										// folderIndex fixes this folder's list index for all
										// counter updates of this message.
										int folderIndex = fileCount;
										MailMessage mailMessage = null;
										string fileDest = null;
										MailBee.Mime.MailMessage message = null;
										try
										{
											// With the second argument false, i is taken as a
											// sequence number, not a UID, and the whole message is
											// downloaded.
											message = imap.DownloadEntireMessage(i, false);
											if (message == null)
											{
												// A null download counts as a failure. The run-wide
												// and per-folder failed counts rise, i goes into
												// FailedList, and the loop moves to the next number.
												Constants.FailedemailCount++;
												try
												{
													Constants.totFailedCountlist[folderIndex]++;
													Constants.FailedList.Add(i);
													this.BeginInvokeOnMainThread(delegate
													{
														this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
													});
												}
												catch (Exception ex4)
												{
													Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex4) + " in pstmailmsgreading");
												}
												continue;
											}
										}
										catch (Exception ex5)
										{
											try
											{
												// A download that throws is treated as a possible
												// lost connection. While the connection check fails,
												// the connection sheet is shown and this thread
												// polls every 100 ms until the sheet sets
												// Connection1AlertResponse to 1.
												// Connection1AlertFlag false then means the user
												// gave up.
												while (!this.CheckForInternetConnection1())
												{
													this.Connection1AlertResponse = 0;
													this.BeginInvokeOnMainThread(delegate
													{
														this.Connection1PopupWindow.ShowSheet(NSApplication.SharedApplication.KeyWindow);
													});
													while (this.Connection1AlertResponse != 1)
													{
														Thread.Sleep(100);
													}
													if (!Connection1AlertFlag)
													{
														break;
													}
												}
											}
											catch (Exception ex6)
											{
												Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex6) + " in connection");
											}
											// Giving up ends this folder's message loop. The
											// folder is still closed and logged below, and the
											// folder loop goes on to the next folder unless
											// stopExport is set.
											if (!Connection1AlertFlag)
											{
												break;
											}
											// Otherwise the message is logged with its number and
											// folder and counted as failed. It is not retried,
											// because the continue below moves to the next number.
											Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex5) + " in VC.TP01");
											Log.WriteErrorLog("Message no : " + i.ToString() + ", Folder : " + node.FullPath);
											Constants.FailedemailCount++;
											try
											{
												Constants.totFailedCountlist[folderIndex]++;
												Constants.FailedList.Add(i);
												this.BeginInvokeOnMainThread(delegate
												{
													this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
												});
											}
											catch
											{
											}
											try
											{
												// The old connection is closed before signing in
												// again, and any error from that is ignored.
												imap.Disconnect();
											}
											catch
											{
											}
											// The old session is dropped and a new login is made.
											// The folder is then selected again, and messageCount is read
											// again because the count may have changed while
											// disconnected.
											imap = null;
											try
											{
												this.Tab1NextThread_LoginForLib1(ref imap);
											}
											catch (Exception ex7)
											{
												Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex7) + " in VC.Thread03001");
												imap = null;
											}
											if (imap != null)
											{
												Log.WriteErrorLog("Server Connected again");
												imap.SelectFolder(node.FullPath);
												messageCount = imap.MessageCount;
											}
											continue;
										}
										// The MailBee message is saved to a memory stream and read
										// back with Aspose, so every writer below works on one
										// Aspose MailMessage. Position must go back to 0 first, or
										// Load would start reading at the end of the stream.
										MemoryStream memoryStream = new MemoryStream();
										message.SaveMessage(memoryStream);
										memoryStream.Position = 0;
										mailMessage = MailMessage.Load(memoryStream);
										// A message that Aspose can't load is counted as failed
										// and skipped.
										if (mailMessage == null)
										{
											Constants.FailedemailCount++;
											try
											{
												Constants.totFailedCountlist[folderIndex]++;
												Constants.FailedList.Add(i);
												this.BeginInvokeOnMainThread(delegate
												{
													this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
												});
												continue;
											}
											catch
											{
												continue;
											}
										}
										this.BeginInvokeOnMainThread(delegate
										{
											this.EmailProgress.IntValue = i;
										});
										// Filters test sender, recipients, subject and date. A
										// message that fails them is skipped without touching any
										// counter or the resume entry. In this path the message
										// has already been downloaded before it is filtered.
										bool passesFilters = true;
										if (this.filtersOn)
										{
											passesFilters = this.CheckMessageSave(mailMessage.From.ToString(), mailMessage.To.ToString(), mailMessage.Subject.ToString(), mailMessage.Date);
										}
										if (!passesFilters)
										{
											continue;
										}
										// Everything from here to the end of the message sits
										// inside one try whose empty catch drops any error, so a
										// failing message never ends the folder.
										// emailperfolderCount is still raised after it.
										try
										{
											try
											{
												// The body encoding is set to UTF-8 for all later
												// writers; an error here is only logged.
												mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
											}
											catch (Exception ex8)
											{
												Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex8) + " in VC.TP03");
											}
											// With selective folders and the exclude option on,
											// the text and HTML bodies, the attachments and the
											// linked resources are removed, so only the headers
											// are exported. Each step has its own try, so one
											// failure does not stop the others.
											if (this.selectiveMailFoldersOn && this.excludeBodyAttachmentsOn)
											{
												try
												{
													mailMessage.Body = "";
													mailMessage.HtmlBody = "";
												}
												catch (Exception ex9)
												{
													Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex9) + " in VC.TP04");
												}
												try
												{
													if (mailMessage.Attachments != null && mailMessage.Attachments.Count > 0)
													{
														mailMessage.Attachments.Clear();
													}
												}
												catch (Exception ex10)
												{
													Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex10) + " in VC.TP05");
												}
												try
												{
													if (mailMessage.LinkedResources != null && mailMessage.LinkedResources.Count > 0)
													{
														mailMessage.LinkedResources.Clear();
													}
												}
												catch (Exception ex11)
												{
													Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex11) + " in VC.TP06");
												}
											}
											MapiMessage mapiMessage3 = null;
											try
											{
												// The MAPI form is built once per message. PST
												// stores it, OLM and CSV read it, and the
												// per-message formats take their file names and
												// attachments from it. A null result or an exception
												// raises the failed counts but does not skip the
												// message.
												mapiMessage3 = MapiMessage.FromMailMessage(mailMessage, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
												if (mapiMessage3 == null)
												{
													Log.WriteErrorLog("mapimessage is null");
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
											}
											catch (Exception ex12)
											{
												Log.WriteErrorLog(string.Format("{0} Exception caught", ex12) + " in");
												Constants.FailedemailCount++;
												try
												{
													Constants.totFailedCountlist[folderIndex]++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
													});
												}
												catch
												{
												}
											}
											// IMAP-type targets append the Aspose message into
											// imapParent, the deepest folder made for this source
											// folder above.
											if (Constants.exportType == "IMAP" || Constants.exportType == "Office 365" || Constants.exportType == "Gmail" || Constants.exportType == "G Suite" || Constants.exportType == "Rediffmail" || Constants.exportType == "Yahoo" || Constants.exportType == "Outlook.com")
											{
												try
												{
													Constants.destClient.AppendMessage(imapParent, mailMessage);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// OLM: each message becomes message_N.xml in the
											// folder's directory, where N is emailperfolderCount,
											// so the first three files are message_0.xml,
											// message_1.xml and message_2.xml. The numbering
											// restarts with each folder, and each folder has its
											// own directory.
											if (Constants.exportType == "OLM")
											{
												string filename = Path.Combine(outputFolder, "message_" + Constants.emailperfolderCount.ToString() + ".xml");
												try
												{
													CreateXMLFile(mailMessage, mapiMessage3, filename, outputFolder);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// PST: the MAPI message is added to category, the
											// deepest PST folder made for this source folder.
											if (Constants.exportType == "PST")
											{
												try
												{
													category.AddMessage(mapiMessage3);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// CSV: an Attachments directory beside the file is
											// made only when the message has attachments, and its
											// path is passed to GetCSVStringFromEmail. Otherwise
											// null is passed.
											if (Constants.exportType == "CSV")
											{
												string attachmentsFolder = null;
												if (mapiMessage3.Attachments.Count > 0)
												{
													attachmentsFolder = Path.Combine(outputFolder, "Attachments");
													if (!Directory.Exists(attachmentsFolder))
													{
														Directory.CreateDirectory(attachmentsFolder);
													}
												}
												try
												{
													// The header row is written only when the file does
													// not exist yet, that is, with the folder's first
													// saved message.
													if (!File.Exists(csvPath))
													{
														File.WriteAllText(csvPath, "\"Date\",\"Subject\",\"Body\",\"From:\",\"To:\",\"CC:\",\"Attachments:\",\"Attachments Path:\"", System.Text.Encoding.UTF8);
													}
												}
												catch
												{
												}
												string csvRow = string.Empty;
												try
												{
													csvRow = GetCSVStringFromEmail(mapiMessage3, mailMessage, attachmentsFolder);
													Constants.item = message.Subject;
													// Each row is preceded by CRLF. Rows therefore
													// follow the header line with no blank line between
													// them, and the file ends without a line break.
													File.AppendAllText(csvPath, "\r\n");
													File.AppendAllText(csvPath, csvRow);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// One file per message. The extension follows the
											// type, for example ".emlx" for "EMLx". The two cloud
											// targets save ".eml" files locally, which the upload
											// threads send later. The save options pick MSG
											// Unicode for "MSG", EMLX for "EMLx" and EML for every
											// other type in this group.
											if (Constants.exportType == "EML" || Constants.exportType == "MSG" || Constants.exportType == "EMLx" || Constants.exportType == "Dropbox" || Constants.exportType == "GoogleDrive")
											{
												if (Constants.exportType == "GoogleDrive" || Constants.exportType == "Dropbox")
												{
													Constants.ext = ".eml";
												}
												else
												{
													Constants.ext = "." + Constants.exportType.ToLower();
												}
												// The per-folder count is passed to the path step
												// together with the folder's directory.
												fileDest = get_email_file_path_using_message(mapiMessage3, Constants.emailperfolderCount, outputFolder);
												try
												{
													mailMessage.Save(fileDest, Constants.exportType == "MSG" ? SaveOptions.DefaultMsgUnicode : Constants.exportType == "EMLx" ? SaveOptions.DefaultEmlx : SaveOptions.DefaultEml);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												// For cloud targets, the saved file only raises
												// driveemailcount, the number of files made since
												// the last upload started. The exported and
												// converted counts are left as they are.
												if (Constants.exportType == "GoogleDrive" || Constants.exportType == "Dropbox")
												{
													Constants.driveemailcount++;
												}
												else
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
												}
												// Once 10 files are waiting and no upload is marked
												// running, every .eml file anywhere under the
												// destination is listed into lUploadFiles,
												// uploadrunning is set and an upload thread starts.
												// driveemailcount then starts again at 0. While
												// uploadrunning stays set, further files just keep
												// counting.
												if (Constants.driveemailcount >= 10 && !Constants.uploadrunning)
												{
													if (Constants.exportType == "GoogleDrive")
													{
														Constants.lUploadFiles.Clear();
														Constants.iLastUpload = 0;
														// Enumerating by hand, with Dispose in finally, does
														// what a foreach over the files would do.
														IEnumerator<string> enumerator3 = Directory.EnumerateFiles(Constants.destination, "*.eml", SearchOption.AllDirectories).GetEnumerator();
														try
														{
															while (enumerator3.MoveNext())
															{
																Constants.lUploadFiles.Add(enumerator3.Current);
															}
														}
														finally
														{
															if (enumerator3 != null)
															{
																enumerator3.Dispose();
															}
														}
														Constants.uploadrunning = true;
														// iLastUpload stays 0 for these batch uploads; it is
														// set to 1 only for the last upload at the end of
														// the folder.
														new Thread(new ThreadStart(this.ThreadGDUpload)).Start();
														Constants.driveemailcount = 0;
													}
													else if (Constants.exportType == "Dropbox")
													{
														Constants.lUploadFiles.Clear();
														Constants.iLastUpload = 0;
														IEnumerator<string> enumerator3 = Directory.EnumerateFiles(Constants.destination, "*.eml", SearchOption.AllDirectories).GetEnumerator();
														try
														{
															while (enumerator3.MoveNext())
															{
																Constants.lUploadFiles.Add(enumerator3.Current);
															}
														}
														finally
														{
															if (enumerator3 != null)
															{
																enumerator3.Dispose();
															}
														}
														Constants.uploadrunning = true;
														new Thread(new ThreadStart(this.ThreadDBUpload)).Start();
														Constants.driveemailcount = 0;
													}
												}
												try
												{
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// HTML, TXT, PDF and DOC all start by saving the
											// message as an HTML file; the other three then
											// convert that file and delete it. Unlike the EML
											// group, these formats pass the run-wide emailCount to
											// the path step.
											if (Constants.exportType == "HTML" || Constants.exportType == "TXT" || Constants.exportType == "PDF" || Constants.exportType == "DOC")
											{
												Constants.ext = ".html";
												HtmlSaveOptions htmlSaveOptions = new HtmlSaveOptions();
												htmlSaveOptions.HtmlFormatOptions = (Aspose.Email.HtmlFormatOptions)65;
												htmlSaveOptions.CheckBodyContentEncoding = true;
												fileDest = get_email_file_path_using_message(mapiMessage3, Constants.emailCount, outputFolder);
												try
												{
													mailMessage.Save(fileDest, htmlSaveOptions);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												// For these formats, attachments are saved as
												// separate files in an Attachments directory beside
												// the message files. attachmentNames collects each
												// non-empty name followed by "; ". PDF uses it only
												// to decide whether to embed files.
												string attachmentNames = string.Empty;
												string attachmentsFolder = null;
												// One try covers all attachments, so the first one
												// that fails ends the saving of the rest for this
												// message, and no count changes.
												try
												{
													foreach (MapiAttachment mapiAttachment in mapiMessage3.Attachments)
													{
														string attachmentName = string.Empty;
														// The name comes from the first of LongFileName,
														// DisplayName and FileName that is not null. If all
														// three are null the name stays empty and is left
														// out of the list in attachmentNames.
														if (mapiAttachment.LongFileName != null)
														{
															attachmentName = mapiAttachment.LongFileName;
														}
														else if (mapiAttachment.DisplayName != null)
														{
															attachmentName = mapiAttachment.DisplayName;
														}
														else if (mapiAttachment.FileName != null)
														{
															attachmentName = mapiAttachment.FileName;
														}
														if (attachmentName.Length > 0)
														{
															attachmentNames += attachmentName;
															attachmentNames += "; ";
														}
														// The name is cleaned after it was added to
														// attachmentNames, so the list keeps the original.
														// Leading and trailing spaces go, and the characters
														// Windows forbids in file names, both slashes, tab
														// and newline become '_'. For example, "Q3:
														// plan?.pdf" becomes "Q3_ plan_.pdf".
														attachmentName = attachmentName.Trim();
														attachmentName = attachmentName.Replace(':', '_');
														attachmentName = attachmentName.Replace('*', '_');
														attachmentName = attachmentName.Replace('?', '_');
														attachmentName = attachmentName.Replace('>', '_');
														attachmentName = attachmentName.Replace('<', '_');
														attachmentName = attachmentName.Replace('|', '_');
														attachmentName = attachmentName.Replace('"', '_');
														attachmentName = attachmentName.Replace('\\', '_');
														attachmentName = attachmentName.Replace('/', '_');
														attachmentName = attachmentName.Replace('\t', '_');
														attachmentName = attachmentName.Replace('\n', '_');
														attachmentsFolder = Path.Combine(outputFolder, "Attachments");
														if (!Directory.Exists(attachmentsFolder))
														{
															Directory.CreateDirectory(attachmentsFolder);
														}
														string attachmentPath = Path.Combine(attachmentsFolder, attachmentName);
														// Name collisions are solved by numbering. If
														// "plan.pdf" exists, "plan_0.pdf" is tried, then
														// "plan_1.pdf", and so on until a free name is
														// found. A name without an extension is numbered at
														// its end, as in "notes_0".
														string extension = new FileInfo(attachmentPath).Extension;
														string baseName = attachmentName;
														if (extension.Length > 0)
														{
															baseName = attachmentName.Substring(0, attachmentName.Length - extension.Length);
														}
														else
														{
															extension = "";
														}
														int copyNumber = 0;
														while (File.Exists(attachmentPath))
														{
															attachmentPath = attachmentsFolder + "/" + baseName + "_" + copyNumber.ToString() + extension;
															copyNumber++;
														}
														mapiAttachment.Save(attachmentPath);
													}
												}
												catch
												{
												}
												// PDF: the target name is the HTML path with its
												// last four characters replaced by "pdf", so
												// "dir/mail.html" becomes "dir/mail.pdf". A result
												// over 250 characters is cut to the first 250
												// characters of the HTML path plus "pdf". If the
												// name is taken, "_0.pdf", "_1.pdf" and so on are
												// appended to the full HTML path instead.
												if (Constants.exportType == "PDF")
												{
													int htmlPathLength = fileDest.Length;
													string pdfPath = "";
													try
													{
														pdfPath = fileDest.Substring(0, htmlPathLength - 4);
														pdfPath += "pdf";
														if (pdfPath.Length > 250)
														{
															pdfPath = fileDest.Remove(250, fileDest.Length - 250);
															pdfPath += "pdf";
														}
														int copyNumber = 0;
														while (File.Exists(pdfPath))
														{
															pdfPath = fileDest + "_" + copyNumber.ToString() + ".pdf";
															copyNumber++;
														}
													}
													catch
													{
														// If no PDF name can be built, the HTML file is
														// removed and the message is left. The continue
														// skips its counters and its resume entry.
														if (File.Exists(fileDest))
														{
															File.Delete(fileDest);
														}
														continue;
													}
													// The HTML file is read as UTF-8 and loaded into an
													// Aspose.Words document, which saves the first PDF
													// at pdfPath.
													string html = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(fileDest));
													MemoryStream memoryStream2 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
													StreamWriter streamWriter = new StreamWriter(memoryStream2);
													streamWriter.Write(html);
													streamWriter.Flush();
													LoadOptions loadOptions = new LoadOptions();
													loadOptions.Encoding = System.Text.Encoding.UTF8;
													new Aspose.Words.Document(memoryStream2, loadOptions).Save(pdfPath, Aspose.Words.SaveFormat.Pdf);
													// The iText pass needs a second file, because it
													// reads pdfPath while writing the new one.
													// "dir/mail.pdf" becomes "dir/mail1.pdf", which
													// later replaces pdfPath through delete then move.
													string oldFileName = pdfPath.Remove(pdfPath.Length - 4);
													oldFileName += "1.pdf";
													// The HTML file is removed once the PDF exists. The
													// attachments saved above are still on disk at this
													// point.
													if (File.Exists(fileDest))
													{
														File.Delete(fileDest);
													}
													// The PDF is reopened with iText, with the reader on
													// pdfPath and the writer producing PDF version 2.0,
													// so files can be embedded as attachments.
													iText.Kernel.Pdf.PdfReader pdfReader = new iText.Kernel.Pdf.PdfReader(pdfPath);
													PdfWriter pdfWriter = new PdfWriter(oldFileName, new WriterProperties().SetPdfVersion(iText.Kernel.Pdf.PdfVersion.PDF_2_0));
													PdfDocument pdfDocument = new PdfDocument(pdfReader, pdfWriter);
													new iText.Layout.Document(pdfDocument);
													// When the message had named attachments, each file
													// found in the Attachments directory is embedded
													// into the PDF under its file name and then deleted.
													// The emptied directory is removed afterwards.
													if (attachmentNames.Length > 0)
													{
														IEnumerator<string> enumerator3 = Directory.EnumerateFiles(attachmentsFolder, ".", SearchOption.AllDirectories).GetEnumerator();
														try
														{
															while (enumerator3.MoveNext())
															{
																string attachmentFile = enumerator3.Current;
																FileInfo fileInfo = new FileInfo(attachmentFile);
																PdfFileSpec pdfFileSpec = PdfFileSpec.CreateEmbeddedFileSpec(pdfDocument, File.ReadAllBytes(attachmentFile), null, fileInfo.Name, null, null, null);
																pdfDocument.AddFileAttachment(fileInfo.Name, pdfFileSpec);
																if (File.Exists(attachmentFile))
																{
																	File.Delete(attachmentFile);
																}
															}
														}
														finally
														{
															if (enumerator3 != null)
															{
																enumerator3.Dispose();
															}
														}
														if (Directory.Exists(attachmentsFolder))
														{
															Directory.Delete(attachmentsFolder);
														}
													}
													// Close must come before the file swap. Until then,
													// pdfPath is held open by the reader and oldFileName
													// by the writer.
													pdfDocument.Close();
													File.Delete(pdfPath);
													File.Move(oldFileName, pdfPath);
													File.Delete(oldFileName);
													// With productType "1", the final PDF also goes
													// through WaterMarkPdf.
													if (Constants.productType == "1")
													{
														WaterMarkPdf(pdfPath);
													}
												}
												if (Constants.exportType == "DOC")
												{
													string docPath = "";
													docPath = fileDest.Substring(0, fileDest.Length - 4);
													docPath += "doc";
													// The DOC name follows the same rules as the PDF
													// name: "dir/mail.html" becomes "dir/mail.doc". The
													// 250-character cut applies, and a taken name gets
													// the "_N.doc" suffix on the full HTML path.
													if (docPath.Length > 250)
													{
														docPath = fileDest.Remove(250, fileDest.Length - 250);
														docPath += "doc";
													}
													int copyNumber = 0;
													while (File.Exists(docPath))
													{
														docPath = fileDest + "_" + copyNumber.ToString() + ".doc";
														copyNumber++;
													}
													// If the conversion throws, the error is printed and
													// the HTML file stays where it was.
													try
													{
														string html = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(fileDest));
														MemoryStream memoryStream3 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
														StreamWriter streamWriter2 = new StreamWriter(memoryStream3);
														streamWriter2.Write(html);
														streamWriter2.Flush();
														LoadOptions loadOptions2 = new LoadOptions();
														loadOptions2.Encoding = System.Text.Encoding.UTF8;
														new Aspose.Words.Document(memoryStream3, loadOptions2).Save(docPath, Aspose.Words.SaveFormat.Doc);
														if (File.Exists(fileDest))
														{
															File.Delete(fileDest);
														}
													}
													catch (Exception ex13)
													{
														Console.WriteLine(ex13);
													}
												}
												// TXT uses the same naming as PDF and DOC, with
												// "txt". The HTML is saved as plain text through
												// Aspose.Words; a failed conversion is ignored and
												// leaves the HTML file in place.
												if (Constants.exportType == "TXT")
												{
													string txtPath = "";
													txtPath = fileDest.Substring(0, fileDest.Length - 4);
													txtPath += "txt";
													if (txtPath.Length > 250)
													{
														txtPath = fileDest.Remove(250, fileDest.Length - 250);
														txtPath += "txt";
													}
													int copyNumber = 0;
													while (File.Exists(txtPath))
													{
														txtPath = fileDest + "_" + copyNumber.ToString() + ".txt";
														copyNumber++;
													}
													try
													{
														string html = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(fileDest));
														MemoryStream memoryStream4 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
														StreamWriter streamWriter3 = new StreamWriter(memoryStream4);
														streamWriter3.Write(html);
														streamWriter3.Flush();
														LoadOptions loadOptions3 = new LoadOptions();
														loadOptions3.Encoding = System.Text.Encoding.UTF8;
														new Aspose.Words.Document(memoryStream4, loadOptions3).Save(txtPath, Aspose.Words.SaveFormat.Text);
														if (File.Exists(fileDest))
														{
															File.Delete(fileDest);
														}
													}
													catch (Exception)
													{
													}
												}
												// One exported count and one converted count are
												// raised per message of this group, after all of its
												// steps.
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// MHT: one .mht file per message, named through the
											// path step with the run-wide emailCount. Its
											// attachments are also saved as separate files in the
											// Attachments directory, named and numbered as for
											// HTML, and nothing else is done with them.
											if (Constants.exportType == "MHT")
											{
												Constants.ext = ".mht";
												MhtSaveOptions mhtSaveOptions = new MhtSaveOptions();
												mhtSaveOptions.MhtFormatOptions = (Aspose.Email.MhtFormatOptions)4097;
												mhtSaveOptions.CheckBodyContentEncoding = true;
												fileDest = get_email_file_path_using_message(mapiMessage3, Constants.emailCount, outputFolder);
												try
												{
													mailMessage.Save(fileDest, mhtSaveOptions);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												string attachmentNames = string.Empty;
												string attachmentsFolder = null;
												try
												{
													foreach (MapiAttachment mapiAttachment2 in mapiMessage3.Attachments)
													{
														string attachmentName = string.Empty;
														if (mapiAttachment2.LongFileName != null)
														{
															attachmentName = mapiAttachment2.LongFileName;
														}
														else if (mapiAttachment2.DisplayName != null)
														{
															attachmentName = mapiAttachment2.DisplayName;
														}
														else if (mapiAttachment2.FileName != null)
														{
															attachmentName = mapiAttachment2.FileName;
														}
														if (attachmentName.Length > 0)
														{
															attachmentNames += attachmentName;
															attachmentNames += "; ";
														}
														attachmentName = attachmentName.Trim();
														attachmentName = attachmentName.Replace(':', '_');
														attachmentName = attachmentName.Replace('*', '_');
														attachmentName = attachmentName.Replace('?', '_');
														attachmentName = attachmentName.Replace('>', '_');
														attachmentName = attachmentName.Replace('<', '_');
														attachmentName = attachmentName.Replace('|', '_');
														attachmentName = attachmentName.Replace('"', '_');
														attachmentName = attachmentName.Replace('\\', '_');
														attachmentName = attachmentName.Replace('/', '_');
														attachmentName = attachmentName.Replace('\t', '_');
														attachmentName = attachmentName.Replace('\n', '_');
														attachmentsFolder = Path.Combine(outputFolder, "Attachments");
														if (!Directory.Exists(attachmentsFolder))
														{
															Directory.CreateDirectory(attachmentsFolder);
														}
														string attachmentPath = Path.Combine(attachmentsFolder, attachmentName);
														string extension2 = new FileInfo(attachmentPath).Extension;
														string baseName = attachmentName;
														if (extension2.Length > 0)
														{
															baseName = attachmentName.Substring(0, attachmentName.Length - extension2.Length);
														}
														else
														{
															extension2 = "";
														}
														int copyNumber = 0;
														while (File.Exists(attachmentPath))
														{
															attachmentPath = attachmentsFolder + "/" + baseName + "_" + copyNumber.ToString() + extension2;
															copyNumber++;
														}
														mapiAttachment2.Save(attachmentPath);
													}
												}
												catch
												{
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// Mbox and Thunderbird targets append the message to
											// the folder's mbox writer opened above.
											if (Constants.exportType == "MBOX" || Constants.exportType == "Thunderbird")
											{
												try
												{
													mboxrdStorageWriter.WriteMessage(mailMessage);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											try
											{
												// The two cloud targets skip this update.
												if (Constants.exportType != "GoogleDrive" && Constants.exportType != "Dropbox")
												{
													// Progress is the finished folders' share plus this
													// folder's share so far. For example, with
													// ProgressValue 10, folderIndex 2, i 5 and 20 items: 2*10
													// + 5*(10/20) = 22.5. The division is done in
													// double, so a zero item count gives Infinity or NaN
													// instead of throwing.
													Constants.IntermediateProgress = (double)folderIndex * Constants.ProgressValue + i * (Constants.ProgressValue / (double)Constants.totItemCountlist[folderIndex]);
													this.BeginInvokeOnMainThread(delegate
													{
														this.exportProgress.DoubleValue = Constants.IntermediateProgress;
													});
												}
											}
											catch (Exception ex15)
											{
												Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex15) + " in VC.TP94-01");
											}
											// The next message to save is recorded, so a resumed run starts after this one.
											Log.AddEntryToInfoFile(folderNameAndPath, i + 1);
											if (Constants.stopExport)
											{
												break;
											}
										}
										catch
										{
										}
										// Reached after each message that passed the filter and
										// was not left through a continue. It numbers the next
										// message of the folder.
										Constants.emailperfolderCount++;
									}
								}
								else if (Constants.iLibFlag == 2)
								{
									// Aspose path: walks the summaries gathered above, in order.
									// Unlike the MailBee path, it neither starts from startNumber
									// nor reconnects after an error.
									foreach (Aspose.Email.Clients.Imap.ImapMessageInfo imapMessageInfo in imapMessageInfoCollection)
									{
										if (Constants.stopExport || (Constants.productType == "1" && Constants.emailCount >= 25))
										{
											break;
										}
										bool passesFilters = true;
										// Here the filters read the summary's sender, recipients,
										// subject and date, so a message that fails them is never
										// downloaded.
										if (this.filtersOn)
										{
											passesFilters = this.CheckMessageSave(imapMessageInfo.From.ToString(), imapMessageInfo.To.ToString(), imapMessageInfo.Subject.ToString(), imapMessageInfo.Date);
										}
										if (passesFilters)
										{
											int folderIndex = this.fileCount;
											MailMessage mailMessage2 = null;
											string fileDest2 = null;
											try
											{
												// Each message is fetched by its UID. A null result
												// or an error counts as failed, and the loop moves
												// to the next summary.
												mailMessage2 = imapClient.FetchMessage(imapMessageInfo.UniqueId);
												if (mailMessage2 == null)
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch (Exception ex16)
													{
														Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex16) + " in pstmailmsgreading");
													}
													continue;
												}
											}
											catch (Exception)
											{
												Constants.FailedemailCount++;
												try
												{
													Constants.totFailedCountlist[folderIndex]++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
													});
												}
												catch
												{
												}
												continue;
											}
											try
											{
												// Setting the body encoding may throw; such an error
												// is dropped without a log line.
												mailMessage2.BodyEncoding = System.Text.Encoding.UTF8;
											}
											catch
											{
											}
											// The same header-only option as in the MailBee path.
											if (this.selectiveMailFoldersOn && this.excludeBodyAttachmentsOn)
											{
												try
												{
													mailMessage2.Body = "";
													mailMessage2.HtmlBody = "";
												}
												catch (Exception ex18)
												{
													Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex18) + " in VC.TP04");
												}
												try
												{
													if (mailMessage2.Attachments != null && mailMessage2.Attachments.Count > 0)
													{
														mailMessage2.Attachments.Clear();
													}
												}
												catch (Exception ex19)
												{
													Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex19) + " in VC.TP05");
												}
												try
												{
													if (mailMessage2.LinkedResources != null && mailMessage2.LinkedResources.Count > 0)
													{
														mailMessage2.LinkedResources.Clear();
													}
												}
												catch (Exception ex20)
												{
													Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex20) + " in VC.TP06");
												}
											}
											// Only the PST branch sets category, so this test can
											// skip messages only in PST exports. It skips when the
											// deepest PST folder's display name lacks "Sent" with
											// that exact case, and such messages raise no count.
											if (this.selectiveMailFoldersOn && this.onlyExportSentOn && category != null && !category.DisplayName.Contains("Sent"))
											{
												continue;
											}
											if (Constants.stopExport)
											{
												break;
											}
											// From here on, each target is handled as in the
											// MailBee path, with mailMessage2 and mapiMessage5 in
											// place of mailMessage and mapiMessage3.
											MapiMessage mapiMessage5 = null;
											try
											{
												mapiMessage5 = MapiMessage.FromMailMessage(mailMessage2, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
												if (mapiMessage5 == null)
												{
													Log.WriteErrorLog("mapimessage is null");
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
											}
											catch (Exception ex21)
											{
												Log.WriteErrorLog(string.Format("{0} Exception caught", ex21) + " in");
												Constants.FailedemailCount++;
												try
												{
													Constants.totFailedCountlist[folderIndex]++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
													});
												}
												catch
												{
												}
											}
											if (Constants.exportType == "IMAP" || Constants.exportType == "Office 365" || Constants.exportType == "Gmail" || Constants.exportType == "G Suite" || Constants.exportType == "Rediffmail" || Constants.exportType == "Yahoo" || Constants.exportType == "Outlook.com")
											{
												try
												{
													Constants.destClient.AppendMessage(imapParent, mailMessage2);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											if (Constants.exportType == "OLM")
											{
												string filename = Path.Combine(outputFolder, "message_" + Constants.emailperfolderCount.ToString() + ".xml");
												try
												{
													CreateXMLFile(mailMessage2, mapiMessage5, filename, outputFolder);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											if (Constants.exportType == "PST")
											{
												try
												{
													category.AddMessage(mapiMessage5);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											if (Constants.exportType == "CSV")
											{
												string attachmentsFolder = null;
												if (mapiMessage5.Attachments.Count > 0)
												{
													attachmentsFolder = Path.Combine(outputFolder, "Attachments");
													if (!Directory.Exists(attachmentsFolder))
													{
														Directory.CreateDirectory(attachmentsFolder);
													}
												}
												try
												{
													if (!File.Exists(csvPath))
													{
														File.WriteAllText(csvPath, "\"Date\",\"Subject\",\"Body\",\"From:\",\"To:\",\"CC:\",\"Attachments:\",\"Attachments Path:\"", System.Text.Encoding.UTF8);
													}
												}
												catch
												{
												}
												string csvRow = string.Empty;
												try
												{
													csvRow = GetCSVStringFromEmail(mapiMessage5, mailMessage2, attachmentsFolder);
													Constants.item = mailMessage2.Subject;
													File.AppendAllText(csvPath, "\r\n");
													File.AppendAllText(csvPath, csvRow);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// One file per message, with the per-folder count in
											// its path. The extension is "." plus the lower-cased
											// type, as in ".msg".
											if (Constants.exportType == "EML" || Constants.exportType == "MSG" || Constants.exportType == "EMLx")
											{
												Constants.ext = "." + Constants.exportType.ToLower();
												fileDest2 = get_email_file_path_using_message(mapiMessage5, Constants.emailperfolderCount, outputFolder);
												try
												{
													mailMessage2.Save(fileDest2, Constants.exportType == "MSG" ? SaveOptions.DefaultMsgUnicode : Constants.exportType == "EMLx" ? SaveOptions.DefaultEmlx : SaveOptions.DefaultEml);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												Constants.totExportedCountlist[folderIndex]++;
												Constants.emailCount++;
												try
												{
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// The same HTML, PDF, DOC and TXT steps as in the
											// MailBee path, including the attachment names, the
											// 250-character rule and the embedding into the PDF.
											if (Constants.exportType == "HTML" || Constants.exportType == "TXT" || Constants.exportType == "PDF" || Constants.exportType == "DOC")
											{
												Constants.ext = ".html";
												HtmlSaveOptions htmlSaveOptions2 = new HtmlSaveOptions();
												htmlSaveOptions2.HtmlFormatOptions = (Aspose.Email.HtmlFormatOptions)65;
												htmlSaveOptions2.CheckBodyContentEncoding = true;
												fileDest2 = get_email_file_path_using_message(mapiMessage5, Constants.emailCount, outputFolder);
												try
												{
													mailMessage2.Save(fileDest2, htmlSaveOptions2);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												string attachmentNames = string.Empty;
												string attachmentsFolder = null;
												try
												{
													foreach (MapiAttachment mapiAttachment3 in mapiMessage5.Attachments)
													{
														string attachmentName = string.Empty;
														if (mapiAttachment3.LongFileName != null)
														{
															attachmentName = mapiAttachment3.LongFileName;
														}
														else if (mapiAttachment3.DisplayName != null)
														{
															attachmentName = mapiAttachment3.DisplayName;
														}
														else if (mapiAttachment3.FileName != null)
														{
															attachmentName = mapiAttachment3.FileName;
														}
														if (attachmentName.Length > 0)
														{
															attachmentNames += attachmentName;
															attachmentNames += "; ";
														}
														attachmentName = attachmentName.Trim();
														attachmentName = attachmentName.Replace(':', '_');
														attachmentName = attachmentName.Replace('*', '_');
														attachmentName = attachmentName.Replace('?', '_');
														attachmentName = attachmentName.Replace('>', '_');
														attachmentName = attachmentName.Replace('<', '_');
														attachmentName = attachmentName.Replace('|', '_');
														attachmentName = attachmentName.Replace('"', '_');
														attachmentName = attachmentName.Replace('\\', '_');
														attachmentName = attachmentName.Replace('/', '_');
														attachmentName = attachmentName.Replace('\t', '_');
														attachmentName = attachmentName.Replace('\n', '_');
														attachmentsFolder = Path.Combine(outputFolder, "Attachments");
														if (!Directory.Exists(attachmentsFolder))
														{
															Directory.CreateDirectory(attachmentsFolder);
														}
														string attachmentPath = Path.Combine(attachmentsFolder, attachmentName);
														string extension3 = new FileInfo(attachmentPath).Extension;
														string baseName = attachmentName;
														if (extension3.Length > 0)
														{
															baseName = attachmentName.Substring(0, attachmentName.Length - extension3.Length);
														}
														else
														{
															extension3 = "";
														}
														int copyNumber = 0;
														while (File.Exists(attachmentPath))
														{
															attachmentPath = attachmentsFolder + "/" + baseName + "_" + copyNumber.ToString() + extension3;
															copyNumber++;
														}
														mapiAttachment3.Save(attachmentPath);
													}
												}
												catch
												{
												}
												if (Constants.exportType == "PDF")
												{
													int htmlPathLength = fileDest2.Length;
													string pdfPath = "";
													try
													{
														pdfPath = fileDest2.Substring(0, htmlPathLength - 4);
														pdfPath += "pdf";
														if (pdfPath.Length > 250)
														{
															pdfPath = fileDest2.Remove(250, fileDest2.Length - 250);
															pdfPath += "pdf";
														}
														int copyNumber = 0;
														while (File.Exists(pdfPath))
														{
															pdfPath = fileDest2 + "_" + copyNumber.ToString() + ".pdf";
															copyNumber++;
														}
													}
													catch
													{
														if (File.Exists(fileDest2))
														{
															File.Delete(fileDest2);
														}
														continue;
													}
													string html = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(fileDest2));
													MemoryStream memoryStream5 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
													StreamWriter streamWriter4 = new StreamWriter(memoryStream5);
													streamWriter4.Write(html);
													streamWriter4.Flush();
													LoadOptions loadOptions4 = new LoadOptions();
													loadOptions4.Encoding = System.Text.Encoding.UTF8;
													new Aspose.Words.Document(memoryStream5, loadOptions4).Save(pdfPath, Aspose.Words.SaveFormat.Pdf);
													string oldFileName2 = pdfPath.Remove(pdfPath.Length - 4);
													oldFileName2 += "1.pdf";
													if (File.Exists(fileDest2))
													{
														File.Delete(fileDest2);
													}
													iText.Kernel.Pdf.PdfReader pdfReader2 = new iText.Kernel.Pdf.PdfReader(pdfPath);
													PdfWriter pdfWriter2 = new PdfWriter(oldFileName2, new WriterProperties().SetPdfVersion(iText.Kernel.Pdf.PdfVersion.PDF_2_0));
													PdfDocument pdfDocument2 = new PdfDocument(pdfReader2, pdfWriter2);
													new iText.Layout.Document(pdfDocument2);
													if (attachmentNames.Length > 0)
													{
														IEnumerator<string> enumerator3 = Directory.EnumerateFiles(attachmentsFolder, ".", SearchOption.AllDirectories).GetEnumerator();
														try
														{
															while (enumerator3.MoveNext())
															{
																string attachmentFile = enumerator3.Current;
																FileInfo fileInfo3 = new FileInfo(attachmentFile);
																PdfFileSpec pdfFileSpec2 = PdfFileSpec.CreateEmbeddedFileSpec(pdfDocument2, File.ReadAllBytes(attachmentFile), null, fileInfo3.Name, null, null, null);
																pdfDocument2.AddFileAttachment(fileInfo3.Name, pdfFileSpec2);
																if (File.Exists(attachmentFile))
																{
																	File.Delete(attachmentFile);
																}
															}
														}
														finally
														{
															if (enumerator3 != null)
															{
																enumerator3.Dispose();
															}
														}
														if (Directory.Exists(attachmentsFolder))
														{
															Directory.Delete(attachmentsFolder);
														}
													}
													pdfDocument2.Close();
													File.Delete(pdfPath);
													File.Move(oldFileName2, pdfPath);
													File.Delete(oldFileName2);
													if (Constants.productType == "1")
													{
														WaterMarkPdf(pdfPath);
													}
												}
												if (Constants.exportType == "DOC")
												{
													string docPath = "";
													docPath = fileDest2.Substring(0, fileDest2.Length - 4);
													docPath += "doc";
													if (docPath.Length > 250)
													{
														docPath = fileDest2.Remove(250, fileDest2.Length - 250);
														docPath += "doc";
													}
													int copyNumber = 0;
													while (File.Exists(docPath))
													{
														docPath = fileDest2 + "_" + copyNumber.ToString() + ".doc";
														copyNumber++;
													}
													try
													{
														string html = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(fileDest2));
														MemoryStream memoryStream6 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
														StreamWriter streamWriter5 = new StreamWriter(memoryStream6);
														streamWriter5.Write(html);
														streamWriter5.Flush();
														LoadOptions loadOptions5 = new LoadOptions();
														loadOptions5.Encoding = System.Text.Encoding.UTF8;
														new Aspose.Words.Document(memoryStream6, loadOptions5).Save(docPath, Aspose.Words.SaveFormat.Doc);
														if (File.Exists(fileDest2))
														{
															File.Delete(fileDest2);
														}
													}
													catch (Exception ex22)
													{
														Console.WriteLine(ex22);
													}
												}
												if (Constants.exportType == "TXT")
												{
													string txtPath = "";
													txtPath = fileDest2.Substring(0, fileDest2.Length - 4);
													txtPath += "txt";
													if (txtPath.Length > 250)
													{
														txtPath = fileDest2.Remove(250, fileDest2.Length - 250);
														txtPath += "txt";
													}
													int copyNumber = 0;
													while (File.Exists(txtPath))
													{
														txtPath = fileDest2 + "_" + copyNumber.ToString() + ".txt";
														copyNumber++;
													}
													try
													{
														string html = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(fileDest2));
														MemoryStream memoryStream7 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
														StreamWriter streamWriter6 = new StreamWriter(memoryStream7);
														streamWriter6.Write(html);
														streamWriter6.Flush();
														LoadOptions loadOptions6 = new LoadOptions();
														loadOptions6.Encoding = System.Text.Encoding.UTF8;
														new Aspose.Words.Document(memoryStream7, loadOptions6).Save(txtPath, Aspose.Words.SaveFormat.Text);
														if (File.Exists(fileDest2))
														{
															File.Delete(fileDest2);
														}
													}
													catch (Exception)
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// MHT is handled as in the MailBee path. The
											// attachments are walked with an explicit enumerator
											// that is disposed in finally, which is what foreach
											// does.
											if (Constants.exportType == "MHT")
											{
												Constants.ext = ".mht";
												MhtSaveOptions mhtSaveOptions2 = new MhtSaveOptions();
												mhtSaveOptions2.MhtFormatOptions = (Aspose.Email.MhtFormatOptions)4097;
												mhtSaveOptions2.CheckBodyContentEncoding = true;
												fileDest2 = get_email_file_path_using_message(mapiMessage5, Constants.emailCount, outputFolder);
												try
												{
													mailMessage2.Save(fileDest2, mhtSaveOptions2);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												string attachmentNames = string.Empty;
												string attachmentsFolder = null;
												try
												{
													IEnumerator<MapiAttachment> enumerator3 = mapiMessage5.Attachments.GetEnumerator();
													try
													{
														while (enumerator3.MoveNext())
														{
															MapiAttachment mapiAttachment4 = enumerator3.Current;
															string attachmentName = string.Empty;
															if (mapiAttachment4.LongFileName != null)
															{
																attachmentName = mapiAttachment4.LongFileName;
															}
															else if (mapiAttachment4.DisplayName != null)
															{
																attachmentName = mapiAttachment4.DisplayName;
															}
															else if (mapiAttachment4.FileName != null)
															{
																attachmentName = mapiAttachment4.FileName;
															}
															if (attachmentName.Length > 0)
															{
																attachmentNames += attachmentName;
																attachmentNames += "; ";
															}
															attachmentName = attachmentName.Trim();
															attachmentName = attachmentName.Replace(':', '_');
															attachmentName = attachmentName.Replace('*', '_');
															attachmentName = attachmentName.Replace('?', '_');
															attachmentName = attachmentName.Replace('>', '_');
															attachmentName = attachmentName.Replace('<', '_');
															attachmentName = attachmentName.Replace('|', '_');
															attachmentName = attachmentName.Replace('"', '_');
															attachmentName = attachmentName.Replace('\\', '_');
															attachmentName = attachmentName.Replace('/', '_');
															attachmentName = attachmentName.Replace('\t', '_');
															attachmentName = attachmentName.Replace('\n', '_');
															attachmentsFolder = Path.Combine(outputFolder, "Attachments");
															if (!Directory.Exists(attachmentsFolder))
															{
																Directory.CreateDirectory(attachmentsFolder);
															}
															string attachmentPath = Path.Combine(attachmentsFolder, attachmentName);
															string extension4 = new FileInfo(attachmentPath).Extension;
															string baseName = attachmentName;
															if (extension4.Length > 0)
															{
																baseName = attachmentName.Substring(0, attachmentName.Length - extension4.Length);
															}
															else
															{
																extension4 = "";
															}
															int copyNumber = 0;
															while (File.Exists(attachmentPath))
															{
																attachmentPath = attachmentsFolder + "/" + baseName + "_" + copyNumber.ToString() + extension4;
																copyNumber++;
															}
															mapiAttachment4.Save(attachmentPath);
														}
													}
													finally
													{
														if (enumerator3 != null)
														{
															enumerator3.Dispose();
														}
													}
												}
												catch
												{
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											// Mbox and Thunderbird: the message is appended to
											// this folder's writer.
											if (Constants.exportType == "MBOX" || Constants.exportType == "Thunderbird")
											{
												try
												{
													mboxrdStorageWriter.WriteMessage(mailMessage2);
												}
												catch
												{
													Constants.FailedemailCount++;
													try
													{
														Constants.totFailedCountlist[folderIndex]++;
														this.BeginInvokeOnMainThread(delegate
														{
															this.FailedMessagesLabel.StringValue = "Exported Messages: " + Constants.totExportedCountlist[0].ToString() + " out of " + Constants.totItemCountlist[0].ToString();
														});
													}
													catch
													{
													}
												}
												try
												{
													Constants.totExportedCountlist[folderIndex]++;
													Constants.emailCount++;
													this.BeginInvokeOnMainThread(delegate
													{
														this.ConvertedMessagesLabel.StringValue = "Converted Emails: " + Constants.emailCount.ToString();
													});
												}
												catch
												{
												}
											}
											try
											{
												// Same formula as the sequence-number path, but it
												// uses the folder's exported count instead of a
												// message position. With ProgressValue 10, folderIndex
												// 1, 8 exported and 16 items: 10 + 8*(10/16) = 15.
												Constants.IntermediateProgress = (double)folderIndex * Constants.ProgressValue + Constants.totExportedCountlist[folderIndex] * (Constants.ProgressValue / (double)Constants.totItemCountlist[folderIndex]);
												this.BeginInvokeOnMainThread(delegate
												{
													this.exportProgress.DoubleValue = Constants.IntermediateProgress;
												});
											}
											catch (Exception ex24)
											{
												Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex24) + " in VC.TP94-01");
											}
											// A stop request ends this folder after the current
											// message, and the folder is still marked and logged
											// below.
											if (Constants.stopExport)
											{
												break;
											}
											// Raised only for messages that passed the filter and
											// were not skipped by a continue.
											Constants.emailperfolderCount++;
										}
									}
								}
								// Google Drive: this runs at the end of every folder, not once per
								// run. While uploadrunning stays set, it polls every 500 ms for at
								// most 1001 rounds, about 500 seconds. It then sets iLastUpload to
								// 1 and uploads what is left.
								if (Constants.exportType == "GoogleDrive")
								{
									int check;
									for (check = 0; Constants.uploadrunning && check <= 1000; check++)
									{
										Thread.Sleep(500);
									}
									Constants.iLastUpload = 1;
									GoogleDrive.upload();
									Constants.nSObject = this;
									// Files whose upload failed carry a ".failed" suffix. Removing
									// its 7 characters gives back the name, so "mail.eml.failed"
									// becomes "mail.eml" again. When no such file is found, the
									// whole destination directory is deleted with everything in
									// it.
									IEnumerable<string> failedFiles = Directory.EnumerateFiles(Constants.destination, "*.failed", SearchOption.AllDirectories);
									int failedCount = 0;
									foreach (string failedFile in failedFiles)
									{
										if (File.Exists(failedFile))
										{
											string restoredPath = failedFile;
											restoredPath = failedFile.Remove(failedFile.Length - 7);
											File.Move(failedFile, restoredPath);
											failedCount++;
										}
									}
									if (failedCount == 0)
									{
										Directory.Delete(Constants.destination, true);
									}
								}
								// Dropbox: the same wait, final upload, renaming of ".failed"
								// files and clean-up as for Google Drive, with
								// DropBox.StartDropBoxSaving doing the final upload.
								if (Constants.exportType == "Dropbox")
								{
									int check;
									for (check = 0; Constants.uploadrunning && check <= 1000; check++)
									{
										Thread.Sleep(500);
									}
									Constants.iLastUpload = 1;
									DropBox.StartDropBoxSaving();
									Constants.nSObject = this;
									IEnumerable<string> failedFiles = Directory.EnumerateFiles(Constants.destination, "*.failed", SearchOption.AllDirectories);
									int failedCount = 0;
									foreach (string failedFile in failedFiles)
									{
										if (File.Exists(failedFile))
										{
											string restoredPath = failedFile;
											restoredPath = failedFile.Remove(failedFile.Length - 7);
											File.Move(failedFile, restoredPath);
											failedCount++;
										}
									}
									if (failedCount == 0)
									{
										Directory.Delete(Constants.destination, true);
									}
								}
								// A stopped folder is marked "Aborted" and keeps its resume entry,
								// so a resumed run starts from the next saved number. A completed
								// folder's entry is removed, so a later run starts it from message
								// 1.
								if (Constants.stopExport)
								{
									Constants.exportStatlist[this.fileCount] = "Aborted";
								}
								else
								{
									Constants.exportStatlist[this.fileCount] = "Completed";
									Log.RemoveEntryFromInfoFile(folderNameAndPath);
								}
								try
								{
									this.BeginInvokeOnMainThread(delegate
									{
										// The tooltip shows how many folders have been started out
										// of all those listed, as in "Exporting 3 of 5".
										this.ExportingFolderLabel.ToolTip = "Exporting " + Constants.fileCountdisp.ToString() + " of " + Constants.mboxfilesList.Count.ToString();
									});
								}
								catch
								{
								}
								// The bar jumps to the end of this folder's share, whatever the
								// per-message updates showed.
								Constants.Progress = (double)Constants.ProgressValue * (this.fileCount + 1);
								this.BeginInvokeOnMainThread(delegate
								{
									this.exportProgress.DoubleValue = Constants.Progress;
								});
								// Closing log block for the folder: start number, converted and
								// failed counts, and the total from totItemCountlist.
								Log.WriteLog("Folder: " + Constants.mboxfile);
								Log.WriteLog("Messages Starting Point: " + startNumber.ToString());
								Log.WriteLog("Converted Messages Count: " + Constants.emailperfolderCount.ToString());
								Log.WriteLog("Failed Messages Count: " + Constants.totFailedCountlist[this.fileCount].ToString());
								Log.WriteLog("Total Messages: " + Constants.totItemCountlist[this.fileCount].ToString());
								Log.WriteLog("---------------------------------------------------------------");
								Log.WriteLog("\n");
								// fileCount moves to the next folder's index only after all reads
								// of this folder's entries are done.
								this.fileCount++;
								Constants.iCurMsgFilesCount++;
								// Disposing the writer closes this folder's mbox file; the next
								// mbox folder opens a new one.
								if (mboxrdStorageWriter != null)
								{
									mboxrdStorageWriter.Dispose();
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// An error that escapes the folder loop ends the run as a stopped one: the clients
				// are closed and the window is reset below.
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.Thread03");
				// stopExport is set so the run counts as stopped. The closing steps below still
				// run.
				Constants.stopExport = true;
			}
			try
			{
				// The PST store is written out when it is disposed.
				if (personalStorage != null)
				{
					personalStorage.Dispose();
				}
				// The flag tells which client is in use. After the fallback it is 2, so the Aspose
				// client is the one disposed. Any error here, for example from a client that was
				// never created, is swallowed so the window is always reset.
				if (Constants.iLibFlag == 1)
				{
					imap.Disconnect();
				}
				if (Constants.iLibFlag == 2)
				{
					imapClient.Dispose();
				}
			}
			catch
			{
			}
			// conversionFinish tells the rest of the program that the pass is over. The three UI
			// updates are queued on the main thread in this order: the reset first, then the two
			// navigation buttons are enabled.
			Constants.conversionFinish = true;
			this.BeginInvokeOnMainThread(delegate
			{
				this.resetFunctiononMainUI();
			});
			this.BeginInvokeOnMainThread(delegate
			{
				this.Tab3NextButton.Enabled = true;
			});
			this.BeginInvokeOnMainThread(delegate
			{
				this.Tab3BackButton.Enabled = true;
			});
		}
	}
}
