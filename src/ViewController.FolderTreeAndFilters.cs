/*
 * Handles several steps of the mailbox export for this view controller. It builds the folder
 * outline from the IMAP server, adding each node on the main thread while the server work stays on
 * a worker thread. It collects the folders whose State is 2, logs in to the destination server and
 * then starts the export worker. It reads the filter settings from the UI and tests each message
 * against them. For each message it can write one CSV row and save the attachments, and it can
 * stamp a watermark onto a PDF. Most state is shared through static fields on Constants (folder
 * lists, selected files, stopLoad, destClient, uploadrunning) and through fields on this
 * controller. GetTab3Filters has to run before CheckMessageSave, because CheckMessageSave reads
 * only the flags and texts that GetTab3Filters stores.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using AppKit;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Words.Drawing;
using Foundation;
using Google.Apis.Drive.v3;
using Google.Apis.Util.Store;

namespace IxvaNex
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Writes a watermarked copy next to the PDF and then puts it in place of the original.
        /// strFile must end in a four-character extension: "docs/report.pdf" gives the temporary
        /// file "docs/report1.pdf", which is then moved back to "docs/report.pdf".
        /// </summary>
        public static void WaterMarkPdf(string strFile)
        {
            // Removing the last four characters drops ".pdf", so "a/b.pdf" becomes "a/b". Adding
            // "1.pdf" gives the temporary output path "a/b1.pdf".
            string filename = strFile.Remove(strFile.Length - 4);
            filename += "1.pdf";

            // The reader and writer pair opens the original read-only and sends every change to
            // the new file, so the original stays as it was until the swap at the end.
            iText.Kernel.Pdf.PdfDocument src = new iText.Kernel.Pdf.PdfDocument(new iText.Kernel.Pdf.PdfReader(strFile), new iText.Kernel.Pdf.PdfWriter(filename));

            iText.Kernel.Pdf.Canvas.PdfCanvas pdfCanvas = new iText.Kernel.Pdf.Canvas.PdfCanvas(src.GetFirstPage().NewContentStreamBefore(), new iText.Kernel.Pdf.PdfResources(), src);
            
            // Helvetica is one of the standard PDF fonts, so it loads by name without a font file
            // on disk.
            iText.Kernel.Font.PdfFont font = iText.Kernel.Font.PdfFontFactory.CreateFont(iText.IO.Font.FontProgramFactory.CreateFont("Helvetica"));
            int n = src.GetNumberOfPages();
            // iText numbers pages from 1, so the loop runs from 1 to n inclusive and covers every
            // page once.
            for (int i = 1; i <= n; i++)
            {
                // A canvas built from a page draws after the page's existing content, so the
                // watermark lands on top of what the page already shows.
                iText.Kernel.Pdf.Canvas.PdfCanvas canvas = new iText.Kernel.Pdf.Canvas.PdfCanvas(src.GetPage(i));
                canvas.SetFillColor(iText.Kernel.Colors.ColorConstants.RED);
                // A fresh 35-point paragraph is made for each page, using the Helvetica font
                // loaded once above.
                iText.Layout.Element.Paragraph p = new iText.Layout.Element.Paragraph("MineNix Demo Version").SetFont(font).SetFontSize(35); ;

                // Watermark title
                canvas.SaveState();
                // Text transparency
                iText.Kernel.Pdf.Extgstate.PdfExtGState gs1 = new iText.Kernel.Pdf.Extgstate.PdfExtGState();
                // An opacity of 0.5 makes the red text half transparent, so the page underneath
                // stays readable.
                gs1.SetFillOpacity(0.5f);
                // This opacity lasts only until RestoreState below. The red fill colour is set
                // before SaveState and is not part of the saved state.
                canvas.SetExtGState(gs1);

                // The layout canvas measures positions in points from the bottom-left corner of
                // the document's default page size.
                iText.Layout.Canvas canvasObj = new iText.Layout.Canvas(canvas,src,src.GetDefaultPageSize());
                // The paragraph is centred horizontally on x = 297 and hangs down from y = 450.
                // The final 0 is the rotation angle, so the text runs level.
                canvasObj.ShowTextAligned(p, 297f, 450f, 1, iText.Layout.Properties.TextAlignment.CENTER, iText.Layout.Properties.VerticalAlignment.TOP,0);
                canvas.RestoreState();
            }
            // Close flushes and writes the output file. It has to come before the file operations
            // below, which need the finished copy.
            src.Close();

            // File.Move throws if the destination exists, so the original is deleted first to free
            // its name for the watermarked copy.
            System.IO.File.Delete(strFile);
            System.IO.File.Move(filename, strFile);
            System.IO.File.Delete(filename);
        }

        /// <summary>
        /// Builds one CSV record of quoted fields in this order: delivery time, subject, body,
        /// sender, To, Cc, attachment names and, when at least one attachment was saved, the folder
        /// path. Every field is followed by a comma, so the record ends with one. A field whose
        /// property throws, for example on null, is written as an empty "".
        /// </summary>
        public static string GetCSVStringFromEmail(MapiMessage mapiMessageObj, Aspose.Email.MailMessage mailMessageObj, string strFolderPath)
        {
            // The record grows field by field. The outer catch returns whatever has been built up
            // to that point.
            string strResult = string.Empty;
            try
            {
                char quotes = '\"';
                char coma = ',';

                try
                {
                    // DeliveryTime is turned into text by the default string conversion, so its
                    // format follows the current culture.
                    strResult += quotes.ToString() + mapiMessageObj.DeliveryTime + quotes.ToString() + coma.ToString();
                }
                catch
                {
                    strResult += quotes.ToString() + quotes.ToString() + coma.ToString();
                }
                try
                {
                    // Quotes are removed rather than escaped, so no field ever contains a quote
                    // mark. Commas can stay because the field is quoted. A null subject throws
                    // here and becomes an empty field.
                    strResult += (quotes.ToString() + mapiMessageObj.Subject.Replace("\"", "") + quotes.ToString() + coma.ToString());
                }
                catch
                {
                    strResult += quotes.ToString() + quotes.ToString() + coma.ToString();
                }
                try
                {
                    String fieldValue = mapiMessageObj.Body;
                    fieldValue = fieldValue.Replace("\"", "");
                    // The body is cut to 32500 characters: a 40000-character body keeps its first
                    // 32500.
                    if (fieldValue.Length > 32500)
                    {
                        fieldValue = fieldValue.Remove(32500);
                    }
                    strResult += (quotes.ToString() + fieldValue + quotes.ToString() + coma.ToString());
                }
                catch
                {
                    strResult += quotes.ToString() + quotes.ToString() + coma.ToString();
                }
                try
                {
                    String fieldValue = mapiMessageObj.SenderEmailAddress;
                    fieldValue = fieldValue.Replace("\"", "");
                    fieldValue = fieldValue.Replace(",", ";");
                    strResult += (quotes.ToString() + fieldValue + quotes.ToString() + coma.ToString());
                }
                catch
                {
                    strResult += quotes.ToString() + quotes.ToString() + coma.ToString();
                }
                try
                {
                    String fieldValue = mapiMessageObj.DisplayTo;
                    fieldValue = fieldValue.Replace("\"", "");
                    fieldValue = fieldValue.Replace(",", ";");
                    strResult += (quotes.ToString() + fieldValue + quotes.ToString() + coma.ToString());
                }
                catch
                {
                    strResult += quotes.ToString() + quotes.ToString() + coma.ToString();
                }
                try
                {
                    String fieldValue = mapiMessageObj.DisplayCc;
                    fieldValue = fieldValue.Replace("\"", "");
                    fieldValue = fieldValue.Replace(",", ";");
                    strResult += (quotes.ToString() + fieldValue + quotes.ToString() + coma.ToString());
                }
                catch
                {
                    strResult += quotes.ToString() + quotes.ToString() + coma.ToString();
                }
                // Declared outside the attachment try so the folder-path test further down can see
                // it. Names are joined as "a.pdf; b.doc; ", with a separator after the last one.
                string filenames = string.Empty;
                try
                {
                    foreach (MapiAttachment attAtt in mapiMessageObj.Attachments)
                    {
                        string fileName = string.Empty;
                        // The name is taken from LongFileName, then DisplayName, then FileName. An
                        // attachment with none of these keeps an empty name and is skipped by the
                        // length check below.
                        if (attAtt.LongFileName != null)
                        {
                            fileName = attAtt.LongFileName;
                        }
                        else if (attAtt.DisplayName != null)
                        {
                            fileName = attAtt.DisplayName;
                        }
                        else if (attAtt.FileName != null)
                        {
                            fileName = attAtt.FileName;
                        }

                        if (fileName.Length > 0)
                        {
                            // The CSV lists the original name of each saved attachment; only the
                            // name used on disk is sanitised below.
                            string strName = fileName;
                            // Characters that file systems commonly forbid become underscores:
                            // "Q1: plan?.pdf" is saved as "Q1_ plan_.pdf".
                            fileName = fileName.Trim();
                            fileName = fileName.Replace(':', '_');
                            fileName = fileName.Replace('*', '_');
                            fileName = fileName.Replace('?', '_');
                            fileName = fileName.Replace('>', '_');
                            fileName = fileName.Replace('<', '_');
                            fileName = fileName.Replace('|', '_');
                            fileName = fileName.Replace('\"', '_');
                            fileName = fileName.Replace('\\', '_');
                            fileName = fileName.Replace('/', '_');
                            fileName = fileName.Replace('\t', '_');
                            fileName = fileName.Replace('\n', '_');
                            try
                            {
                                // A name already taken in the folder gets "_0", "_1", and so on
                                // before its extension. A failed save is logged and left out of
                                // the CSV.
                                string attName = strFolderPath + "/" + fileName;
                                int num = 0;
                                while (File.Exists(attName))
                                {
                                    // The candidate is always rebuilt from the unsuffixed name, so
                                    // suffixes never stack. If "a.pdf" exists the next try is
                                    // "a_0.pdf", then "a_1.pdf", and so on.
                                    attName = strFolderPath + "/" + Path.GetFileNameWithoutExtension(fileName) + "_" + num.ToString() + Path.GetExtension(fileName);
                                    num++;
                                }
                                // The name goes into the CSV list only after Save returns, so an
                                // attachment whose save throws is left out.
                                attAtt.Save(attName);
                                filenames += strName;
                                filenames += "; ";
                            }
                            catch (Exception ex)
                            {
                                string strException = String.Format("{0} exception caught", ex);
                                // The tag "VC.CSV01" marks this spot in the error log.
                                Log.WriteErrorLog(" " + strException + " in VC.CSV01");
                            }
                        }
                    }
                    // The attachment field is written even when no attachment was saved, as "".
                    strResult += (quotes.ToString() + filenames + quotes.ToString() + coma.ToString());
                }
                catch (Exception ex)
                {
                    // If going through the attachments throws partway, files already written stay
                    // on disk. filenames keeps their names, so the folder-path test below can
                    // still pass.
                    strResult += quotes.ToString() + quotes.ToString() + coma.ToString();
                }

                try
                {
                    // The folder-path field is added only when at least one attachment was saved.
                    // A record without attachments therefore has 7 fields and one with attachments
                    // has 8.
                    if (filenames.Length > 0)
                    {
                        strResult += (quotes.ToString() + strFolderPath + quotes.ToString() + coma.ToString());
                        return strResult;
                    }
                    else
                    {
                        return strResult;
                    }
                }
                catch (Exception ex)
                {
                    return strResult;
                }

            }
            catch (Exception ex)
            {
                return strResult;
            }
        }

        /// <summary>
        /// Runs on a worker thread. The upload flag is cleared when the upload returns or throws.
        /// </summary>
        public void ThreadGDUpload()
        {
            try
            {
                GoogleDrive.upload();
                Constants.uploadrunning = false;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                Constants.uploadrunning = false;
            }
        }


        /// <summary>
        /// Runs on a worker thread. Constants.uploadrunning is cleared only if StartDropBoxSaving
        /// returns normally, because nothing here catches an exception.
        /// </summary>
        public void ThreadDBUpload()
        {
            DropBox.StartDropBoxSaving();
            Constants.uploadrunning = false;
        }


        /// <summary>
        /// Walks every descendant of n, but not n itself, depth first. Each node with State 2 is
        /// added to Constants.selectedFiles, and its MSGCount to Constants.totItemCountlist at the
        /// same index. Children are visited even when their parent is not State 2. The lists are
        /// only added to, never cleared, so calling this twice lists each node twice.
        /// </summary>
        public void getCheckedNodes(Node n)
        {
            foreach (Node item in n.Tab2TableList)
            {
                if (item.State == 2)
                {
                    Constants.selectedFiles.Add(item);
                    Constants.totItemCountlist.Add(item.MSGCount);
                }
                getCheckedNodes(item);
            }
        }

        /// <summary>
        /// The indicator is shown before its animation starts, and the Hide methods stop the
        /// animation before hiding it. Any exception from an indicator is swallowed, so the caller
        /// is never interrupted.
        /// </summary>
        public void ShowBusyCursor()
        {
            try
            {
                BusyCursor.Hidden = false;
                BusyCursor.StartAnimation(this);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stops and hides the busy indicator. Any exception is swallowed so the caller carries on.
        /// </summary>
        public void HideBusyCursor()
        {
            try
            {
                BusyCursor.StopAnimation(this);
                BusyCursor.Hidden = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same show-then-animate order as ShowBusyCursor, applied to the scan indicator.
        /// </summary>
        public void ShowScanCursor()
        {
            try
            {
                ScanCursor.Hidden = false;
                ScanCursor.StartAnimation(this);
            }
            catch
            {
            }
        }

        public void HideScanCursor()
        {
            try
            {
                ScanCursor.StopAnimation(this);
                ScanCursor.Hidden = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same show-then-animate order, applied to the export indicator.
        /// </summary>
        public void ShowExportCursor()
        {
            try
            {
                ExportCursor.Hidden = false;
                ExportCursor.StartAnimation(this);
            }
            catch
            {
            }
        }

        public void HideExportCursor()
        {
            try
            {
                ExportCursor.StopAnimation(this);
                ExportCursor.Hidden = true;
            }
            catch (Exception e)
            {
                // The formatted text is thrown away, so an exception here has no effect, as in the
                // other indicator helpers.
                String.Format("{0} exception caught", e);
            }
        }

        /// <summary>
        /// Same show-then-animate order, applied to the second export indicator.
        /// </summary>
        public void ShowExport2Cursor()
        {
            try
            {
                Export2Cursor.Hidden = false;
                Export2Cursor.StartAnimation(this);
            }
            catch
            {
            }
        }

        public void HideExport2Cursor()
        {
            try
            {
                Export2Cursor.StopAnimation(this);
                Export2Cursor.Hidden = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reloads the outline view and then expands the root. If the root is a group, each node in
        /// its leaf list is expanded too. The false argument expands only the item itself, so at
        /// most two levels below the root open up. getTreeview queues this on the main thread after
        /// each folder.
        /// </summary>
        public void RefreshTab2()
        {
            try
            {
                Tab2Table.ReloadData();

                Tab2Table.ExpandItem(nodeTree, false);
                if (nodeTree.IsItemGroup)
                {
                    foreach (Node childNode in nodeTree.leaf)
                        Tab2Table.ExpandItem(childNode, false);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Rebuilds the folder tree from the server. It runs off the main thread and pushes every
        /// UI update through BeginInvokeOnMainThread; the node lists the outline view reads are
        /// changed on the main thread only. stopLoad is checked before each folder so a cancel
        /// takes effect between folders.
        /// </summary>
        public void getTreeview()
        {
            // InvokeOnMainThread waits until the block has run, so the root's list is empty before
            // any folder node is added.
            InvokeOnMainThread(() => nodeTree.Tab2TableList.Clear());
            // The root starts with State 2, the same as every folder node added below.
            nodeTree.State = 2;

            // All four shared lists are emptied before OrganizeFolder runs. After that, this
            // method reads only Constants.firstlist, as the folder paths to show.
            Constants.firstlist.Clear();
            Constants.secondlist.Clear();
            Constants.thirdlist.Clear();
            Constants.fourthlist.Clear();
            // Folders load only when iLibFlag is 1. Any other value leaves the tree empty.
            if (Constants.iLibFlag == 1)
            {
                MailBee.ImapMail.FolderCollection folderColl = Constants.objMailBee.DownloadFolders();
                string SepChar = "/";
                // SepChar starts as "/" and is passed by ref, so the splitting below uses whatever
                // value it holds when OrganizeFolder returns.
                OrganizeFolder(folderColl, ref SepChar);
                // The list's order matters. A nested folder is placed under its parent only if the
                // parent's node was added earlier in this loop.
                foreach (string folderPath in Constants.firstlist)
                {
                    if (Constants.stopLoad)
                        return;

                    // The count stays 0 when the folder can't be selected or selecting it throws,
                    // so the label then reads "(0)".
                    int messageCount = 0;
                    try
                    {
                        if (Constants.objMailBee.SelectFolder(folderPath))
                        {
                            messageCount = Constants.objMailBee.MessageCount;
                        }
                    }
                    catch { }

                    try
                    {
                        if (Constants.stopLoad)
                            return;

                        // A path containing the separator is nested. "Inbox/Work/2020" splits into
                        // ["Inbox", "Work", "2020"], its parent path "Inbox/Work" is joined from
                        // the first two parts, and the label uses "2020".
                        if (folderPath.IndexOf(SepChar, 0) != -1)
                        {

                            // top starts at the root. FindNode overwrites it by ref with the
                            // matching node or with null, and the test that follows puts the root
                            // back when nothing was found.
                            Node top = this.nodeTree;
                            string[] folder = folderPath.Split(SepChar);
                            // Parents are found by their full path, so a name used under two
                            // parents resolves to the right one. A parent that is not in the tree
                            // leaves the folder at the top.
                            if (FindNode(ref top, string.Join(SepChar, folder, 0, folder.Length - 1)) == 0)
                                top = this.nodeTree;
                            // The status text is queued without waiting, so showing progress never
                            // holds up loading.
                            BeginInvokeOnMainThread(() =>
                            {
                                FolderStatus.StringValue = Constants.sourceEmail + " / " + folderPath;
                            });
                            Node nc;

                            // The label shows the name and count, for example "Sent (42)". The
                            // full path, folderPath, is kept separately for later selection.
                            nc = new Node(folder[folder.Length - 1] + " (" + messageCount.ToString() + ")", folder[folder.Length - 1], folderPath, messageCount);


                            // nc is never null here.
                            if (nc != null)
                            {
                                // A new node starts with State 2, so getCheckedNodes picks up
                                // every loaded folder until its state is changed.
                                nc.State = 2;
                                nc.Parent = top;
                                // Unlike the status updates, adding the node waits for the main
                                // thread. The node is therefore already in the tree when a later
                                // subfolder's FindNode searches for it.
                                InvokeOnMainThread(() => top.Tab2TableList.Add(nc));
                            }

                        }
                        else
                        {
                            if (Constants.stopLoad)
                                return;

                            BeginInvokeOnMainThread(() =>
                            {
                                FolderStatus.StringValue = Constants.sourceEmail + " / " + folderPath;
                            });

                            // A top-level folder uses its whole path as both the display name and
                            // the full path, for example "Inbox (12)" with the path "Inbox".
                            Node nc = new Node(folderPath + " (" + messageCount.ToString() + ")", folderPath, folderPath, messageCount);

                            nc.Parent = this.nodeTree;
                            nc.State = 2;
                            InvokeOnMainThread(() => this.nodeTree.Tab2TableList.Add(nc));
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    // The outline is refreshed after every folder, including one whose node
                    // creation threw. The queued refreshes run in order on the main thread.
                    BeginInvokeOnMainThread(() =>
                        {
                            RefreshTab2();
                        });
                }
            }
        }

        /// <summary>
        /// Returns 1 and replaces node with the match when a node with that FullPath exists.
        /// Returns 0 when none exists, and node becomes null, which is why getTreeview resets top
        /// to the root afterwards. If an exception is caught, it also returns 0 and node keeps its
        /// value.
        /// </summary>
        public int FindNode(ref Node node, string folder)
        {
            try
            {
                int i = 0;
                i = 0;
                node = searchFolder(node, folder, ref i);
                if (node == null)
                {
                    i = 0;
                    return 0;
                }
                else
                {
                    i = 1;
                    return 1;
                }
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Depth-first search by FullPath that returns the first match. found is a shared flag:
        /// once set, the recursion unwinds without searching further.
        /// </summary>
        public Node searchFolder(Node node, string folder, ref int found)
        {
            try
            {
                // A null starting node yields null, which FindNode reports as not found.
                if (node == null)
                {
                    return null;
                }

                // FullPath is compared with ==, an exact, case-sensitive ordinal match, so
                // "inbox/work" does not find "Inbox/Work".
                if (node.FullPath == folder)
                {
                    found = 1;
                    return node;
                }
                else
                {
                    // Only group nodes are searched into. A leaf that does not match ends its
                    // branch.
                    if (node.IsItemGroup)
                    {
                        foreach (Node childNode in node.Tab2TableList)
                        {
                            // When stopLoad is set, the loop breaks before the next child and the
                            // method returns null, the same result as not found.
                            if (Constants.stopLoad)

                                break;
                            Node finalNode = searchFolder(childNode, folder, ref found);
                            if (found == 1)
                            {
                                // The status line shows the child that led to the match, converted
                                // to text by string concatenation.
                                BeginInvokeOnMainThread(() =>
                                {
                                    FolderStatus.StringValue = Constants.sourceEmail + " / " + childNode;
                                });
                                return finalNode;
                            }
                            if (Constants.stopLoad)

                                break;
                        }
                    }
                }
                return null;


            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// BackgroundWorker DoWork handler. Tab2IMAP_Login returning 1 means failure. The queued
        /// main-thread calls run in the order they are queued: on failure, the status text,
        /// stopping the progress animation and showing the close button. On success, the status
        /// text, the progress animation, the Stop title and the switch to the export tab.
        /// </summary>
        private void Tab2_IMAPLoginThread(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (Tab2IMAP_Login() == 1)
            {
                BeginInvokeOnMainThread(() =>
                {
                    ChangeTab2StatusTextFailure();
                });

                BeginInvokeOnMainThread(() =>
                {
                    StopTab2ProgressBar();
                });

                BeginInvokeOnMainThread(() =>
                {
                    ShowXButton();
                });

                return;
            }
            else {
                BeginInvokeOnMainThread(() =>
                {
                    ChangeTab2StatusTextSuccess();
                });

                BeginInvokeOnMainThread(() =>
                {
                    StopTab2ProgressBar();
                });

                BeginInvokeOnMainThread(() =>
                {
                    ShowStopButton();
                });
                BeginInvokeOnMainThread(() =>
                {
                    CallTab4();
                });

                // The export runs on a second BackgroundWorker. It starts right away and does not
                // wait for the queued UI changes above.
                BackgroundWorker exportbgw = new BackgroundWorker();
                exportbgw.DoWork += new System.ComponentModel.DoWorkEventHandler(Exportbgw_DoWork);
                exportbgw.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Sets the export button's title to "Stop". It changes UI, so it runs on the main thread,
        /// queued from the login worker.
        /// </summary>
        public void ShowStopButton()
        {
            StopExport.Title = "Stop";
        }

        public void HideXButton()
        {
            // Hides the window's close button. ShowXButton below makes it visible again.
            View.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;
        }

        public void ShowXButton()
        {
            View.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = false;
        }

        /// <summary>
        /// Swaps the folder pane for the source pane and runs ReportTabClick before selecting the
        /// export tab, so that handler's work is done before the tab appears.
        /// </summary>
        public void CallTab4()
        {
            FolderPane.Hidden = true;
            SourcePane.Hidden = false;
            ReportTabClick(this);
            
            TabView.Select(ExportTab);
            
        }

        public void StopTab2ProgressBar()
        {
            LoadingFolderCursor.StopAnimation(this);
        }

        public void ChangeTab2StatusTextFailure()
        {
            LoadingStatus.StringValue = "Unable to connect.";
        }

        public void ChangeTab2StatusTextSuccess()
        {
            LoadingStatus.StringValue = "Connected";
        }

        /// <summary>
        /// Returns 0 when an ImapClient was created and 1 otherwise. It runs on the login worker,
        /// so alerts are queued to the main thread. The port starts at 993 but is always replaced
        /// by Int32.Parse. A null or non-numeric Constants.port throws into the outer catch and
        /// returns 1.
        /// </summary>
        public int Tab2IMAP_Login()
        {
            try
            {
                int port = 993;
                port = Int32.Parse(Constants.port);
                try
                {
                    // Builds the client and stores it in the shared Constants.destClient.
                    // Automatic security options are set only after the constructor returns
                    // without throwing.
                    Constants.destClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.host, port, Constants.emailId, Constants.password);
                    Constants.destClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.Auto;
                }
                catch (Exception ex)
                {
                    string strException = String.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strException + " in VC.T1NT_L01");
                    // Errors are classified by searching the exception text, which includes its
                    // type name. A System.TimeoutException contains "TimeoutException" and gets
                    // the timeout alert. Either credentials phrase gets the login alert, and
                    // anything else gets the general alert.
                    if (strException.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        this.BeginInvokeOnMainThread(() =>
                        {
                            IMAPLoginAlert();
                        });
                    }
                    else if (strException.IndexOf("NO LOGIN failed", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        this.BeginInvokeOnMainThread(() =>
                        {
                            IMAPLoginAlert();
                        });
                    }
                    else if (strException.IndexOf("TimeoutException", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        this.BeginInvokeOnMainThread(() =>
                        {
                            IMAPTimeOutAlert();
                        });
                    }
                    else {
                        Console.WriteLine(ex);
                        this.BeginInvokeOnMainThread(() =>
                        {
                            IMAPAlert();
                        });
                    }
                    return 1;
                }
                // A client that was constructed without throwing but is still null counts as a
                // failure, and no alert is shown.
                if (Constants.destClient == null)
                {
                    Log.WriteErrorLog("imapclient is null in VC.T1NT_L02");
                    return 1;
                }
                else
                    return 0;
            }
            catch (Exception e)
            {
                // The same classification as the inner catch, covering failures such as parsing
                // the port.
                string strException = String.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + strException + " in VC.T1NT_L03");
                if (strException.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    this.BeginInvokeOnMainThread(() =>
                    {
                        IMAPLoginAlert();
                    });
                }
                else if (strException.IndexOf("NO LOGIN failed", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    this.BeginInvokeOnMainThread(() =>
                    {
                        IMAPLoginAlert();
                    });
                }
                else if (strException.IndexOf("TimeoutException", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    this.BeginInvokeOnMainThread(() =>
                    {
                        IMAPTimeOutAlert();
                    });
                }
                else {
                    Console.WriteLine(e);
                    this.BeginInvokeOnMainThread(() =>
                    {
                        IMAPAlert();
                    });
                }
                return 1;
            }
        }

        /// <summary>
        /// Returns true when no filter is on, or when every enabled filter matches. Each filter
        /// adds 1 to filterCount and, on a match, 1 to matchCount.
        /// </summary>
        public bool CheckMessageSave(string strFromMailMessage, string strToMailMessage, string strSubMailMessage, DateTime dtTimeMailMessage)
        {
            // Filters combine with AND. With subject and From filters on, a subject match but no
            // From match gives filterCount 2 and matchCount 1, so the message is rejected.
            string strSub = strSubMailMessage;
            string strFrm = string.Empty;
            try
            {
                strFrm = strFromMailMessage;
            }
            catch
            {
            }
            string strTo = string.Empty; ;
            try
            {
                strTo = strToMailMessage;
            }
            catch
            {
            }
            DateTime dtTime = dtTimeMailMessage;
            if (dtTimeMailMessage.ToString() != "01-01-0001 00:00:00")
            {
                dtTime = dtTimeMailMessage;
            }
            else {
                dtTime = dtTimeMailMessage;
            }
            int filterCount = 0;
            int matchCount = 0;


            try
            {
                try
                {
                    // The subject and the filter text are sanitised the same way as file names
                    // before the case-insensitive substring test.
                    if (subjectFilterOn)
                    {
                        filterCount++;
                        // A null subject throws on Length after filterCount has been incremented.
                        // The catch then leaves that filter counted but unmatched, so the message
                        // is rejected.
                        if (strSub.Length > 0)
                        {
                            strSub.Trim();
                            strSub = strSub.Replace(':', '_');
                            strSub = strSub.Replace('*', '_');
                            strSub = strSub.Replace('?', '_');
                            strSub = strSub.Replace('>', '_');
                            strSub = strSub.Replace('<', '_');
                            strSub = strSub.Replace('|', '_');
                            strSub = strSub.Replace('\"', '_');
                            strSub = strSub.Replace('\\', '_');
                            strSub = strSub.Replace('/', '_');
                            strSub = strSub.Replace('\t', '_');
                            strSub = strSub.Replace('\n', '_');
                        }
                        string strSubCtrlTemp = strSubCtrl;
                        // The filter text gets the same replacements as the subject, so a filter
                        // "Re: plan" matches the subject "Re_ plan" produced above. Example: the
                        // subject "Re: Plan?" becomes "re_ plan_" in lower case, which contains
                        // "plan", so it matches.
                        foreach (char c in ":*?><|\"\\/\t\n")
                        {
                            strSubCtrlTemp = strSubCtrlTemp.Replace(c, '_');
                        }
                        // An empty subject or empty filter text counts as no match while the
                        // filter is still counted.
                        if (strSub.Length > 0 && strSubCtrlTemp.Length > 0 && strSub.ToLower().IndexOf(strSubCtrlTemp.ToLower(), 0) != -1)
                        {
                            matchCount++;
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    if (fromFilterOn)
                    {
                        filterCount++;
                        // A null sender throws here. The filter stays counted without a match, so
                        // the message is rejected.
                        if (strFrm.Length > 0)
                        {
                            strFrm.Trim();
                            strFrm = strFrm.Replace(':', '_');
                            strFrm = strFrm.Replace('*', '_');
                            strFrm = strFrm.Replace('?', '_');
                            strFrm = strFrm.Replace('>', '_');
                            strFrm = strFrm.Replace('<', '_');
                            strFrm = strFrm.Replace('|', '_');
                            strFrm = strFrm.Replace('\"', '_');
                            strFrm = strFrm.Replace('\\', '_');
                            strFrm = strFrm.Replace('/', '_');
                            strFrm = strFrm.Replace('\t', '_');
                            strFrm = strFrm.Replace('\n', '_');
                        }
                        string strFromCtrlTemp = strFromCtrl;
                        foreach (char c in ":*?><|\"\\/\t\n")
                        {
                            strFromCtrlTemp = strFromCtrlTemp.Replace(c, '_');
                        }
                        if (strFrm.Length > 0 && strFromCtrlTemp.Length > 0 && strFrm.ToLower().IndexOf(strFromCtrlTemp.ToLower(), 0) != -1)
                        {
                            matchCount++;
                        }
                    }
                }
                catch
                {
                }


                try
                {

                    if (toFilterOn)
                    {
                        filterCount++;
                        if (strTo.Length > 0)
                        {
                            strTo.Trim();
                            strTo = strTo.Replace(':', '_');
                            strTo = strTo.Replace('*', '_');
                            strTo = strTo.Replace('?', '_');
                            strTo = strTo.Replace('>', '_');
                            strTo = strTo.Replace('<', '_');
                            strTo = strTo.Replace('|', '_');
                            strTo = strTo.Replace('\"', '_');
                            strTo = strTo.Replace('\\', '_');
                            strTo = strTo.Replace('/', '_');
                            strTo = strTo.Replace('\t', '_');
                            strTo = strTo.Replace('\n', '_');
                        }
                        string strToCtrlTemp = strToCtrl;
                        foreach (char c in ":*?><|\"\\/\t\n")
                        {
                            strToCtrlTemp = strToCtrlTemp.Replace(c, '_');
                        }
                        // The To filter works the same way as the From filter, including the
                        // substring test and the empty and null handling.
                        if (strTo.Length > 0 && strToCtrlTemp.Length > 0 && strTo.ToLower().IndexOf(strToCtrlTemp.ToLower(), 0) != -1)
                        {
                            matchCount++;
                        }
                    }

                }
                catch
                {
                }


                try
                {
                    if (dateFilterOn)
                    {
                        filterCount++;
                        // Times of day are dropped, so only calendar dates are compared.
                        DateTime dtFrom = new DateTime(filterStartDate.Year, filterStartDate.Month, filterStartDate.Day);
                        DateTime dtMsg = new DateTime(dtTime.Year, dtTime.Month, dtTime.Day);
                        if (DateTime.Compare(dtMsg, dtFrom) >= 0)
                        {
                            DateTime dtTo = new DateTime(filterEndDate.Year, filterEndDate.Month, filterEndDate.Day);
                            // The start date counts but the end date does not. With a range of Mar
                            // 1 to Mar 31, a message on Mar 31 compares equal to dtTo, fails the <
                            // 0 test and does not match.
                            if (DateTime.Compare(dtMsg, dtTo) < 0)
                            {
                                matchCount++;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }




            // With no filter on, every message passes.
            if (filterCount == 0)
                return true;

            if (matchCount > 0 && filterCount == matchCount)
                return true;

            return false;
        }

        public void GetTab3Filters()
        {
            // When the main Filters box is off, only filtersOn changes. The per-filter flags and
            // texts keep the values from the previous call, and CheckMessageSave reads those
            // flags, not filtersOn.
            if (Filters.State == NSCellStateValue.On)
            {
                filtersOn = true;

                if (datefilter.State == NSCellStateValue.On)
                {
                    dateFilterOn = true;
                    // The dates are read only while the date filter is on, so the stored dates
                    // stay unchanged otherwise.
                    GetTab3Date(ref filterStartDate, ref filterEndDate);
                }
                else
                    dateFilterOn = false;

                if (fromfilter.State == NSCellStateValue.On)
                {
                    fromFilterOn = true;
                    strFromCtrl = fromfiltertext.StringValue;
                }
                else
                    fromFilterOn = false;

                if (tofilter.State == NSCellStateValue.On)
                {
                    toFilterOn = true;
                    strToCtrl = tofiltertext.StringValue;
                }
                else
                    toFilterOn = false;

                if (subjectfilter.State == NSCellStateValue.On)
                {
                    subjectFilterOn = true;
                    strSubCtrl = subjectfiltertext.StringValue;
                }
                else
                    subjectFilterOn = false;
            }
            else
                filtersOn = false;

            // The same pattern applies here: when SelectiveMailFolders is off, onlyExportSentOn
            // and excludeBodyAttachmentsOn keep their earlier values.
            if (SelectiveMailFolders.State == NSCellStateValue.On)
            {
                selectiveMailFoldersOn = true;

                if (onlyExportSent.State == NSCellStateValue.On)
                    onlyExportSentOn = true;
                else
                    onlyExportSentOn = false;

                if (excludeBodyAttachments.State == NSCellStateValue.On)
                    excludeBodyAttachmentsOn = true;
                else
                    excludeBodyAttachmentsOn = false;
            }
            else
                selectiveMailFoldersOn = false;
        }

        /// <summary>
        /// An unknown month title falls back to January. Any parse failure or invalid day, such as
        /// Feb 30, is logged, and startDate and endDate keep whatever they held before.
        /// </summary>
        public void GetTab3Date(ref DateTime startDate, ref DateTime endDate)
        {
            try
            {
                // The year comes from the popup's selected title. A non-numeric title, or no
                // selection, throws into the catch.
                int year = Int32.Parse(fromyear.SelectedItem.Title);
                int month = 1;
                // Only the three-letter English abbreviations are recognised.
                switch (frommonth.SelectedItem.Title)
                {
                    case "Jan":
                        month = 1;
                        break;
                    case "Feb":
                        month = 2;
                        break;
                    case "Mar":
                        month = 3;
                        break;
                    case "Apr":
                        month = 4;
                        break;
                    case "May":
                        month = 5;
                        break;
                    case "Jun":
                        month = 6;
                        break;
                    case "Jul":
                        month = 7;
                        break;
                    case "Aug":
                        month = 8;
                        break;
                    case "Sep":
                        month = 9;
                        break;
                    case "Oct":
                        month = 10;
                        break;
                    case "Nov":
                        month = 11;
                        break;
                    case "Dec":
                        month = 12;
                        break;
                    default: break;
                }
                int day = Int32.Parse(fromdate.SelectedItem.Title);
                // A day past the month's end, such as Feb 30, is its last day.
                startDate = new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));

                // The end date is parsed the same way. If parsing the end fails after the start
                // succeeded, startDate has already changed but endDate keeps its old value.
                year = Int32.Parse(toyear.SelectedItem.Title);
                month = 1;
                switch (tomonth.SelectedItem.Title)
                {
                    case "Jan":
                        month = 1;
                        break;
                    case "Feb":
                        month = 2;
                        break;
                    case "Mar":
                        month = 3;
                        break;
                    case "Apr":
                        month = 4;
                        break;
                    case "May":
                        month = 5;
                        break;
                    case "Jun":
                        month = 6;
                        break;
                    case "Jul":
                        month = 7;
                        break;
                    case "Aug":
                        month = 8;
                        break;
                    case "Sep":
                        month = 9;
                        break;
                    case "Oct":
                        month = 10;
                        break;
                    case "Nov":
                        month = 11;
                        break;
                    case "Dec":
                        month = 12;
                        break;
                    default: break;
                }
                day = Int32.Parse(todate.SelectedItem.Title);
                // The end day is clamped the same way: a selection of 2024, "Feb", "31" gives
                // DaysInMonth = 29, so the end date is Feb 29, 2024.
                endDate = new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
            }
            catch (Exception e)
            {
                string strException = String.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + strException + " in GT3D01");
            }
        }

        public override void ViewWillDisappear()
        {
            // When the close button's state is Mixed, the process is killed at once, skipping the
            // normal shutdown. Otherwise downButton is set and the view closes normally.
            if (View.Window.StandardWindowButton(NSWindowButton.CloseButton).State == NSCellStateValue.Mixed)
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            downButton = true;
        }

    }
}
