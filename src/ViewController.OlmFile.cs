/*
 * Packs a folder tree into a ZIP-format archive laid out with ZIP64 end records, and fills an XML
 * message template from a parsed mail message. CreateOLMFile writes one stream in order: a local
 * header and the raw, uncompressed bytes for each file and folder, then one central directory
 * record per entry written whole, then the closing records that point back at that directory.
 * CreateXMLFile copies a template file, saves attachments into a subfolder, rewrites the
 * template's elements one at a time in memory, then writes the result back. GetAttachmentPath
 * keeps each saved attachment inside its folder. The two public methods share no state.
 */
using System;
using System.IO;
using Foundation;
using AppKit;
using System.Collections.Generic;
using System.Text;
using System.Security;
using Aspose.Email;
using MailBee.ImapMail;
using MailBee.Mime;
using System.IO.Compression;
using Dropbox.Api;
using Aspose.Email.Mapi;
using Dropbox.Api.Users;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Util.Store;

namespace IxvaNex
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Makes two passes over the same stream. The first writes entries and records each start
		/// offset. The second writes central records that reuse those offsets, and the end records
		/// then use the directory's start and length. Exceptions that escape the per-entry handlers
		/// are logged as COF011 and not rethrown, so the caller gets no failure signal.
		/// </summary>
		public static void CreateOLMFile(string strFolderPath, string strOLMPath)
		{
			try
			{
				// Start offsets of entries written whole. Index i pairs with writtenContents[i],
				// which lets the second pass look offsets up by entryIndex.
				List<long> fileStartOffset = new List<long>();
				List<string> writtenContents = new List<string>();
				string strCentralDirectoryPath = string.Empty;
				// The recursive listing returns folders as well as files, so each folder gets its
				// own entry.
				string[] DirContents = Directory.GetFileSystemEntries(strFolderPath, "*", SearchOption.AllDirectories);

				// File.Create truncates any file already at this path, so the archive is rebuilt
				// from an empty file.
				FileStream flStreamOrdinaryOLMFile = System.IO.File.Create(strOLMPath);
				// Fixed opening bytes of every local header; the first four are the ZIP local
				// header signature.
				byte[] zipOrdinaryHeader = { 0x50, 0x4B, 0x03, 0x04, 0x2D, 0x00, 0x00, 0x08, 0x00, 0x00 };
				int iSectionsCount = 0;

				#region Writing Local File Header
				foreach (string strContent in DirContents)
				{
					// Kept so the central record can point back at this header, and so a failed
					// entry can be cut off at this point.
					long start = flStreamOrdinaryOLMFile.Position;
					try
					{
						FileInfo fileAttributes = new FileInfo(strContent);
						string strFileName = string.Empty;
						// Entry names are relative to the root. Folder /data/x with entry
						// /data/x/Inbox/m.xml gives Inbox/m.xml, and a folder Inbox becomes
						// Inbox/, the trailing slash ZIP uses for directories.
						strFileName = strContent.Remove(0, strFolderPath.Length + 1);
						if (fileAttributes.Attributes.HasFlag(FileAttributes.Directory))
						{
							strFileName = strFileName + "/";
						}

						iSectionsCount++;
						// Header fields go out one after another in the fixed order the format
						// needs; moving or dropping any write shifts every later field.
						flStreamOrdinaryOLMFile.Write(zipOrdinaryHeader, 0, 10);
                        try
                        {
							byte[] zipOrdinary = { 0x23, 0x3E, 0xA7, 0x4C };
							flStreamOrdinaryOLMFile.Write(zipOrdinary, 0, 4);
						}
						catch
						{
						}
						string strfileAttribute = string.Empty;
						
						int Contentslength = 0;
						try
						{
							// Files get a CRC-32 over their whole content. Folders get four zero
							// bytes in that slot and keep Contentslength at 0.
							if (!fileAttributes.Attributes.HasFlag(FileAttributes.Directory))
							{
								// Each file is read whole here, again for its data below, and
								// again in the central pass, so every file must fit in memory.
								byte[] fileContent = System.IO.File.ReadAllBytes(strContent);

								uint Crc32Result = Crc32.CountCrc(fileContent);
								byte[] crcResult = new byte[4];
								// Stored lowest byte first: a CRC of 0x12345678 is written as 78
								// 56 34 12.
								crcResult[3] = (byte)((Crc32Result >> 24) & 0xFF);
								crcResult[2] = (byte)((Crc32Result >> 16) & 0xFF);
								crcResult[1] = (byte)((Crc32Result >> 8) & 0xFF);
								crcResult[0] = (byte)(Crc32Result & 0xFF);

								flStreamOrdinaryOLMFile.Write(crcResult, 0, 4);
								Contentslength = fileContent.Length;
								string strContent1 = Encoding.UTF8.GetString(fileContent);
							}
							else
							{
								byte[] fileContent = { 0x00, 0x00, 0x00, 0x00 };
								flStreamOrdinaryOLMFile.Write(fileContent, 0, 4);
							}
						}
						catch
						{
						}
						byte[] zipOrdinary128 = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
						flStreamOrdinaryOLMFile.Write(zipOrdinary128, 0, 8);
						string strpath = strFileName;
						// The length counts UTF-8 bytes, not characters, and is written low byte
						// first: a 300-byte name gives 0x2C then 0x01.
						UInt16 length = (UInt16)Encoding.UTF8.GetByteCount(strpath);
						byte lowbyte = (byte)length;
						flStreamOrdinaryOLMFile.WriteByte(lowbyte);
						byte hibyte = (byte)(length >> 8);
						flStreamOrdinaryOLMFile.WriteByte(hibyte);
						byte[] zipOrdinary20 = { 0x14, 0x00 };
						flStreamOrdinaryOLMFile.Write(zipOrdinary20, 0, 2);
						byte[] bFilePath = Encoding.UTF8.GetBytes(strpath);
						flStreamOrdinaryOLMFile.Write(bFilePath, 0, bFilePath.Length);
						byte[] zipOrdinary1000 = { 0x01, 0x00, 0x10, 0x00 };
						flStreamOrdinaryOLMFile.Write(zipOrdinary1000, 0, 4);
						byte[] Contents = new byte[] { 0x00, 0x00, 0x00, 0x00 };
						// Split low byte first like the CRC: a 70000-byte file gives 70 11 01 00.
						// The zero bytes that follow fill the upper half of each 8-byte size slot.
						Contents[3] = (byte)((Contentslength >> 24) & 0xFF);
						Contents[2] = (byte)((Contentslength >> 16) & 0xFF);
						Contents[1] = (byte)((Contentslength >> 8) & 0xFF);
						Contents[0] = (byte)(Contentslength & 0xFF);
						// The same length fills both size slots because the data is stored as-is,
						// so the stored and original sizes match.
						flStreamOrdinaryOLMFile.Write(Contents, 0, 4);
						byte[] zipOrdinary00 = { 0x00, 0x00, 0x00, 0x00 };
						flStreamOrdinaryOLMFile.Write(zipOrdinary00, 0, 4);
						flStreamOrdinaryOLMFile.Write(Contents, 0, 4);
						flStreamOrdinaryOLMFile.Write(zipOrdinary00, 0, 4);
						// Folders carry no data, so their entry ends with the header.
						if (!fileAttributes.Attributes.HasFlag(FileAttributes.Directory))
						{
							byte[] fileContent = System.IO.File.ReadAllBytes(strContent);
							// The data follows the header directly, so the stream position after
							// this write is where the next entry's header starts.
							flStreamOrdinaryOLMFile.Write(fileContent, 0, fileContent.Length);
						}
						// Only a whole entry is recorded for the central directory.
						fileStartOffset.Add(start);
						writtenContents.Add(strContent);
					}
					catch (Exception ex)
					{
						// A half-written entry is cut off.
						flStreamOrdinaryOLMFile.SetLength(start);
						// A failed entry is logged as COF03 and the loop moves on to the next
						// path.
						string strWrite = String.Format("{0} exception caught", ex);
						Log.WriteErrorLog(" " + strWrite + " COF03");
					}
				}
				#endregion

				#region Writing Sections

				// The central directory begins right after the last entry's data. This offset and
				// the directory's length go into the end records.
				long ostartCentralDirectory = flStreamOrdinaryOLMFile.Position;
				// Fixed opening bytes of every central record; the first four are the ZIP central
				// header signature.
				byte[] zipOrdinary36 = { 0x50, 0x4B, 0x01, 0x02, 0x2D, 0x00, 0x0A, 0x00, 0x00, 0x08, 0x00, 0x00 };

				int entryIndex = 0;
				#region write sections
				iSectionsCount = 0;
				// Walks only the entries written whole, in the same order, which keeps entryIndex
				// in step with fileStartOffset.
				foreach (string strContent in writtenContents)
				{
					try
					{
						FileInfo fileInfo = new FileInfo(strContent);
						string strFileName = string.Empty;
						// The name is built exactly as in the first pass, so the central record
						// and the local header carry the same name.
						strFileName = strContent.Remove(0, strFolderPath.Length + 1);

						if (fileInfo.Attributes.HasFlag(FileAttributes.Directory))
						{
							strFileName = strFileName + "/";
						}
						iSectionsCount++;
						flStreamOrdinaryOLMFile.Write(zipOrdinary36, 0, 12);
						try
						{
							byte[] zipOrdinary = { 0x23, 0x3E, 0xA7, 0x4C };
							flStreamOrdinaryOLMFile.Write(zipOrdinary, 0, 4);
                        }
						catch (Exception ex)
						{
							string strWrite = String.Format("{0} exception caught", ex);
							Log.WriteErrorLog(" " + strWrite + " COF04");
						}
						string strfileAttribute = string.Empty;
						
						int Contentslength = 0;

						try
						{
							// CRC and length are recomputed by reading the file again. A file that
							// changes between the two passes leaves its central record disagreeing
							// with the data already written.
							if (!fileInfo.Attributes.HasFlag(FileAttributes.Directory))
							{
								byte[] fileContent = System.IO.File.ReadAllBytes(strContent);

								uint Crc32Result = Crc32.CountCrc(fileContent);
								byte[] crcResult = new byte[4];
								crcResult[3] = (byte)((Crc32Result >> 24) & 0xFF);
								crcResult[2] = (byte)((Crc32Result >> 16) & 0xFF);
								crcResult[1] = (byte)((Crc32Result >> 8) & 0xFF);
								crcResult[0] = (byte)(Crc32Result & 0xFF);

								flStreamOrdinaryOLMFile.Write(crcResult, 0, 4);
								Contentslength = fileContent.Length;
								string strContent1 = Encoding.UTF8.GetString(fileContent);
							}
							else
							{
								byte[] fileContent = { 0x00, 0x00, 0x00, 0x00 };
								flStreamOrdinaryOLMFile.Write(fileContent, 0, 4);
							}
						}
						catch
						{
						}
						byte[] zipOrdinary128 = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
						flStreamOrdinaryOLMFile.Write(zipOrdinary128, 0, 8);
						byte[] zipOrdinary28 = { 0x1C, 0x00 };
						string strpath = strFileName;
						UInt16 length = (UInt16)Encoding.UTF8.GetByteCount(strpath);
						byte lowbyte = (byte)length;
						flStreamOrdinaryOLMFile.WriteByte(lowbyte);
						byte hibyte = (byte)(length >> 8);
						flStreamOrdinaryOLMFile.WriteByte(hibyte);
						flStreamOrdinaryOLMFile.Write(zipOrdinary28, 0, 2);
						byte[] modify = new byte[8];
						flStreamOrdinaryOLMFile.Write(modify, 0, 8);
						byte[] zipOrdinaryED1 = { 0xED, 0x41, 0xFF, 0xFF, 0xFF, 0xFF };
						flStreamOrdinaryOLMFile.Write(zipOrdinaryED1, 0, 6);
						byte[] bFilePath = Encoding.UTF8.GetBytes(strpath);
						flStreamOrdinaryOLMFile.Write(bFilePath, 0, bFilePath.Length);
						byte[] zipOrdinary100 = { 0x01, 0x00, 0x18, 0x00 };
						flStreamOrdinaryOLMFile.Write(zipOrdinary100, 0, 4);
						byte[] Contents = new byte[] { 0x00, 0x00, 0x00, 0x00 };
						Contents[3] = (byte)((Contentslength >> 24) & 0xFF);
						Contents[2] = (byte)((Contentslength >> 16) & 0xFF);
						Contents[1] = (byte)((Contentslength >> 8) & 0xFF);
						Contents[0] = (byte)(Contentslength & 0xFF);
						flStreamOrdinaryOLMFile.Write(Contents, 0, 4);
						byte[] zipOrdinary00 = { 0x00, 0x00, 0x00, 0x00 };
						flStreamOrdinaryOLMFile.Write(zipOrdinary00, 0, 4);
						flStreamOrdinaryOLMFile.Write(Contents, 0, 4);
						flStreamOrdinaryOLMFile.Write(zipOrdinary00, 0, 4);
						// The local header offset is written as a full 8-byte little-endian value,
						// so offsets past 4 GB fit: 0x100000010 is written as 10 00 00 00 01 00 00
						// 00.
						byte[] localfileheaderoffset = new byte[8];
						localfileheaderoffset[7] = (byte)((fileStartOffset[entryIndex] >> 56) & 0xFF);
						localfileheaderoffset[6] = (byte)((fileStartOffset[entryIndex] >> 48) & 0xFF);
						localfileheaderoffset[5] = (byte)((fileStartOffset[entryIndex] >> 40) & 0xFF);
						localfileheaderoffset[4] = (byte)((fileStartOffset[entryIndex] >> 32) & 0xFF);
						localfileheaderoffset[3] = (byte)((fileStartOffset[entryIndex] >> 24) & 0xFF);
						localfileheaderoffset[2] = (byte)((fileStartOffset[entryIndex] >> 16) & 0xFF);
						localfileheaderoffset[1] = (byte)((fileStartOffset[entryIndex] >> 8) & 0xFF);
						localfileheaderoffset[0] = (byte)((fileStartOffset[entryIndex] >> 0) & 0xFF);
						flStreamOrdinaryOLMFile.Write(localfileheaderoffset, 0, 8);
						entryIndex++;
					}
					catch
					{
					}
				}
				#endregion
				#endregion

				#region Central Directory Ending Header
				// Marks both the end of the central directory and the start of the ZIP64 end
				// record that the locator below points to.
				long oendCentralDirectory = flStreamOrdinaryOLMFile.Position;

				// Opening bytes of the ZIP64 end-of-central-directory record.
				byte[] zipOrdinary16 = { 0x50, 0x4B, 0x06, 0x06, 0x2c, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x2D, 0x00, 0x0A, 0x00 };
				try
				{
					flStreamOrdinaryOLMFile.Write(zipOrdinary16, 0, zipOrdinary16.Length);
				}
				catch
				{
				}

				// All zeros; reused below as a source of 8, 4 or 3 padding bytes.
				byte[] zipOrdinary8 = new byte[8];
				flStreamOrdinaryOLMFile.Write(zipOrdinary8, 0, 8);

				// The count comes from fileStartOffset, so entries dropped in the first pass are
				// left out. It is written twice, each copy padded with four zero bytes to fill an
				// 8-byte field.
				byte[] iArchiveSectionsCount = new byte[4];
				iArchiveSectionsCount[3] = ((byte)((fileStartOffset.Count >> 24) & 255));
				iArchiveSectionsCount[2] = ((byte)((fileStartOffset.Count >> 16) & 255));
				iArchiveSectionsCount[1] = ((byte)((fileStartOffset.Count >> 8) & 255));
				iArchiveSectionsCount[0] = ((byte)(fileStartOffset.Count & 255));

				flStreamOrdinaryOLMFile.Write(iArchiveSectionsCount, 0, 4);
				flStreamOrdinaryOLMFile.Write(zipOrdinary8, 0, 4);
				flStreamOrdinaryOLMFile.Write(iArchiveSectionsCount, 0, 4);
				flStreamOrdinaryOLMFile.Write(zipOrdinary8, 0, 4);

				// Directory size is end minus start. Three 100-byte central records starting at
				// 5000 end at 5300, so 300 is written.
				byte[] zipEnding = new byte[8];
				zipEnding[7] = ((byte)(((oendCentralDirectory - ostartCentralDirectory) >> 56) & 0xFF));
				zipEnding[6] = ((byte)(((oendCentralDirectory - ostartCentralDirectory) >> 48) & 0xFF));
				zipEnding[5] = ((byte)(((oendCentralDirectory - ostartCentralDirectory) >> 40) & 0xFF));
				zipEnding[4] = ((byte)(((oendCentralDirectory - ostartCentralDirectory) >> 32) & 0xFF));
				zipEnding[3] = ((byte)(((oendCentralDirectory - ostartCentralDirectory) >> 24) & 0xFF));
				zipEnding[2] = ((byte)(((oendCentralDirectory - ostartCentralDirectory) >> 16) & 0xFF));
				zipEnding[1] = ((byte)(((oendCentralDirectory - ostartCentralDirectory) >> 8) & 0xFF));
				zipEnding[0] = ((byte)(((oendCentralDirectory - ostartCentralDirectory) >> 0) & 0xFF));
				flStreamOrdinaryOLMFile.Write(zipEnding, 0, 8);

				byte[] lStartCentralDirectory = new byte[8];
				lStartCentralDirectory[7] = ((byte)((ostartCentralDirectory >> 56) & 0xFF));
				lStartCentralDirectory[6] = ((byte)((ostartCentralDirectory >> 48) & 0xFF));
				lStartCentralDirectory[5] = ((byte)((ostartCentralDirectory >> 40) & 0xFF));
				lStartCentralDirectory[4] = ((byte)((ostartCentralDirectory >> 32) & 0xFF));
				lStartCentralDirectory[3] = ((byte)((ostartCentralDirectory >> 24) & 0xFF));
				lStartCentralDirectory[2] = ((byte)((ostartCentralDirectory >> 16) & 0xFF));
				lStartCentralDirectory[1] = ((byte)((ostartCentralDirectory >> 8) & 0xFF));
				lStartCentralDirectory[0] = ((byte)((ostartCentralDirectory >> 0) & 0xFF));
				flStreamOrdinaryOLMFile.Write(lStartCentralDirectory, 0, 8);

				#endregion

				#region End of Central Directory

				// The ZIP64 locator comes right after the end record and must sit directly before
				// the classic end record written below.
				byte[] zipOrdinary21 = { 0x50, 0x4B, 0x06, 0x07 };
				try
				{
					flStreamOrdinaryOLMFile.Write(zipOrdinary21, 0, zipOrdinary21.Length);
				}
				catch
				{
				}
				flStreamOrdinaryOLMFile.Write(zipOrdinary8, 0, 4);

				// The buffer is reused with all eight bytes overwritten, now holding the ZIP64 end
				// record's position so a reader can jump to it.
				lStartCentralDirectory[7] = ((byte)((oendCentralDirectory >> 56) & 0xFF));
				lStartCentralDirectory[6] = ((byte)((oendCentralDirectory >> 48) & 0xFF));
				lStartCentralDirectory[5] = ((byte)((oendCentralDirectory >> 40) & 0xFF));
				lStartCentralDirectory[4] = ((byte)((oendCentralDirectory >> 32) & 0xFF));
				lStartCentralDirectory[3] = ((byte)((oendCentralDirectory >> 24) & 0xFF));
				lStartCentralDirectory[2] = ((byte)((oendCentralDirectory >> 16) & 0xFF));
				lStartCentralDirectory[1] = ((byte)((oendCentralDirectory >> 8) & 0xFF));
				lStartCentralDirectory[0] = ((byte)((oendCentralDirectory >> 0) & 0xFF));

				flStreamOrdinaryOLMFile.Write(lStartCentralDirectory, 0, 8);
				// Only the first byte, 1, is written, followed by three zeros from zipOrdinary8,
				// which gives a 4-byte little-endian value of 1.
				byte[] DefaultNumber = { 0x01, 0x00, 0x00, 0x00 };
				flStreamOrdinaryOLMFile.WriteByte(DefaultNumber[0]);
				flStreamOrdinaryOLMFile.Write(zipOrdinary8, 0, 3);
				// The classic end record closes the archive. Its count, size and offset fields are
				// all-ones, so readers take those values from the ZIP64 records above.
				byte[] zipOrdinary22 = { 0x50, 0x4B, 0x05, 0x06 };
				try
				{
					flStreamOrdinaryOLMFile.Write(zipOrdinary22, 0, zipOrdinary22.Length);
				}
				catch
				{
				}
				// Sixteen 0xFF bytes, then a two-byte zero comment length, so the archive ends
				// with no comment.
				byte[] zipOrdinary44 = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0x00, 0x00 };
				try
				{
					flStreamOrdinaryOLMFile.Write(zipOrdinary44, 0, zipOrdinary44.Length);
				}
				catch (Exception)
				{
				}
				#endregion
				// Closing flushes the buffered writes into the file.
				flStreamOrdinaryOLMFile.Close();
			}
			catch (Exception ex)
			{
				string strWrite = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strWrite + " COF011");
			}
		}

		/// <summary>
		/// Joins the folder and the name, resolves both to full paths, and throws IOException when
		/// the result is not under the folder. The base gets exactly one trailing separator, so for
		/// folder /t/att a name resolving to /t/att2/x is refused, and ../x resolves to /t/x and is
		/// refused too. The comparison is ordinal and case-sensitive. The joined, unresolved path
		/// is what gets returned.
		/// </summary>
		private static string GetAttachmentPath(string strAttachmentsDirectory, string strName)
		{
			string strFilePath = strAttachmentsDirectory + "/" + strName;
			string strBase = Path.GetFullPath(strAttachmentsDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath(strFilePath).StartsWith(strBase, StringComparison.Ordinal))
			{
				throw new IOException("Attachment name resolves outside the attachments folder: " + strName);
			}
			return strFilePath;
		}

		/// <summary>
		/// Copies the template file messsage.dat, resolved against the current directory, to
		/// strXMLPath, then edits its text and overwrites strXMLPath with the result. Each section
		/// finds the first start tag and the closing tag after it, cuts that span out, and inserts
		/// a rebuilt element at the same index. A missing start tag makes IndexOf(suffix, -1)
		/// throw, so that section is logged and left as in the template while later sections still
		/// run. Failures outside the section handlers are logged as CXF015 and rethrown.
		/// </summary>
		public static void CreateXMLFile(Aspose.Email.MailMessage mailMessage, Aspose.Email.Mapi.MapiMessage mapiMessage, string strXMLPath, string strFolderPath)
		{
			try
			{
				// Overwrite is allowed, so a file already at strXMLPath is replaced by a fresh
				// template copy.
				System.IO.File.Copy("messsage.dat", strXMLPath, true);

				byte[] XMLContent = System.IO.File.ReadAllBytes(strXMLPath);
				string strXMLContent = Encoding.UTF8.GetString(XMLContent);

				#region Attachments

				try
				{
					string strResult = string.Empty;

					// Attachments are saved under a fixed subfolder of strFolderPath, which is
					// created only when at least one attachment exists.
					string strAttachmentsDirectory = strFolderPath + "/" + "com.microsoft.__Attachments";
					// The list opens when either object has attachments and closes under the same
					// test below, so the opening and closing tags pair even when no file is saved.
					if ((mailMessage.Attachments.Count > 0) || (mapiMessage.Attachments.Count > 0))
					{
						if (!Directory.Exists(strAttachmentsDirectory))
						{
							Directory.CreateDirectory(strAttachmentsDirectory);
						}

						try
						{
							strResult = "<OPFMessageCopyAttachmentList xml:space=\"preserve\">";
						}
						catch (Exception ex)
						{
							string strWrite = String.Format("{0} exception caught", ex);
							Log.WriteErrorLog(" " + strWrite + " CXF001");
						}
					}

					MapiAttachmentCollection AttachmentList = mapiMessage.Attachments;
					// From the MAPI side, only attachments whose display name text appears in the
					// HTML body are saved. Both loops append to the same strResult.
					for (int l = 0; l < AttachmentList.Count; l++)
					{
						Aspose.Email.Mapi.MapiAttachment attach = AttachmentList[l];
						if (mapiMessage.BodyHtml.Contains(attach.DisplayName))
						{
							try
							{
								string strContentID = string.Empty;

								try
								{
									// Takes PR_ATTACH_CONTENT_ID when present, otherwise the _W
									// variant. A read error leaves the ID empty; the attachment is
									// still saved, but without an OPFAttachmentContentID
									// attribute.
									if (attach.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) || attach.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W))
									{
										strContentID = attach.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) ? attach.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID].GetString() : attach.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W].GetString();
									}
                                }
                                catch (Exception ex)
                                {
									string strWrite = String.Format("{0} exception caught", ex);
									Log.WriteErrorLog(" " + strWrite + " CXF002");
								}

								// The name falls back from LongFileName to DisplayName to
								// FileName, and stays empty if all three are null.
								string strfilename = string.Empty;
								if (attach.LongFileName != null)
								{
									strfilename = attach.LongFileName;
								}
								else if (attach.DisplayName != null)
								{
									strfilename = attach.DisplayName;
								}
								else if (attach.FileName != null)
								{
									strfilename = attach.FileName;
								}

								// A name that resolves outside the folder throws here, so only
								// this attachment is skipped, logged as CXF003.
								string strFilePath = GetAttachmentPath(strAttachmentsDirectory, strfilename);
								attach.Save(strFilePath);

								// Only files that actually landed on disk are listed, and the size
								// is read from the saved file.
								if (System.IO.File.Exists(strFilePath))
								{
									long AttachmentSize = new FileInfo(strFilePath).Length;
									string MessageAttachment = "<messageAttachment xml:space=\"preserve\" ";
									string Extension = string.Empty;
									if (attach.Extension != null)
									{
										Extension = attach.Extension;
									}
									else
									{
										// With no Extension value, the text after the last dot is
										// used: report.v2.pdf gives pdf, and a name with no dot
										// gives an empty extension.
										int loc = strfilename.LastIndexOf(".");
										if (loc != -1)
										{
											Extension = strfilename.Substring(loc + 1);
										}
									}
									MessageAttachment = MessageAttachment + "OPFAttachmentContentExtension=\"" + SecurityElement.Escape(Extension) + "\" ";
									// E4 is scientific notation with four decimals, using the
									// current culture's separator: 1234 bytes becomes 1.2340E+003.
									string attsizestring = AttachmentSize.ToString("E4");
									MessageAttachment = MessageAttachment + "OPFAttachmentContentFileSize=\"" + attsizestring + "\" ";
									if (strContentID.Length > 0)
									{
										MessageAttachment = MessageAttachment + "OPFAttachmentContentID=\"" + SecurityElement.Escape(strContentID) + "\" ";
									}
									MessageAttachment = MessageAttachment + "OPFAttachmentContentType=\"" + attach.MimeTag.ToString() + "\" ";
									MessageAttachment = MessageAttachment + "OPFAttachmentName=\"" + SecurityElement.Escape(strfilename) + "\" ";
									var TestPathString = string.Empty;
									// Requires strFilePath to begin with Constants.destination
									// plus one character. With destination /out, the path
									// /out/Inbox/com.microsoft.__Attachments/a.pdf gives
									// Inbox/com.microsoft.__Attachments/a.pdf, and backslashes
									// become forward slashes.
									TestPathString = strFilePath.Remove(0, Constants.destination.Length + 1);
									TestPathString = TestPathString.Replace("\\", "/");
									MessageAttachment = MessageAttachment + "OPFAttachmentURL=\"" + SecurityElement.Escape(TestPathString) + "\"></messageAttachment>";
									strResult = strResult + MessageAttachment;
								}
							}
							catch (Exception ex)
							{
								string strWrite = String.Format("{0} exception caught", ex);
								Log.WriteErrorLog(" " + strWrite + " CXF003");
							}
						}
					}
					// Every mailMessage attachment is saved, with no body-text test, under its
					// Name and its content type's media type.
					foreach (Aspose.Email.Attachment attach in mailMessage.Attachments)
					{
						try
						{
							string strFilePath = GetAttachmentPath(strAttachmentsDirectory, attach.Name);
							attach.Save(strFilePath);
							if (System.IO.File.Exists(strFilePath))
							{
								long AttachmentSize = new FileInfo(strFilePath).Length;
								string MessageAttachment = "<messageAttachment xml:space=\"preserve\" ";
								string Extension = string.Empty;
								int loc = attach.Name.LastIndexOf(".");
								if (loc != -1)
								{
									Extension = attach.Name.Substring(loc + 1);
								}
								MessageAttachment = MessageAttachment + "OPFAttachmentContentExtension=\"" + SecurityElement.Escape(Extension) + "\" ";
								string attsizestring = AttachmentSize.ToString("E4");
								MessageAttachment = MessageAttachment + "OPFAttachmentContentFileSize=\"" + attsizestring + "\" ";
								MessageAttachment = MessageAttachment + "OPFAttachmentContentType=\"" + attach.ContentType.MediaType.ToString() + "\" ";
								MessageAttachment = MessageAttachment + "OPFAttachmentName=\"" + SecurityElement.Escape(attach.Name) + "\" ";
								var TestPathString = string.Empty;
								TestPathString = strFilePath.Remove(0, Constants.destination.Length + 1);
								TestPathString = TestPathString.Replace("\\", "/");
								MessageAttachment = MessageAttachment + "OPFAttachmentURL=\"" + SecurityElement.Escape(TestPathString) + "\"></messageAttachment>";
								strResult = strResult + MessageAttachment;
							}
						}
						catch (Exception ex)
						{
							string strWrite = String.Format("{0} exception caught", ex);
							Log.WriteErrorLog(" " + strWrite + " CXF004");
						}
					}

					// The list goes just before the first <OPFMessageCopyBody tag. If the template
					// lacks that tag, IndexOf gives -1, Insert throws, and the list is dropped
					// with CXF005.
					if ((mailMessage.Attachments.Count > 0) || (mapiMessage.Attachments.Count > 0))
					{
						strResult = strResult + "</OPFMessageCopyAttachmentList>";
						int loc = strXMLContent.IndexOf("<OPFMessageCopyBody", 0);
						strXMLContent = strXMLContent.Insert(loc, strResult);
					}
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF005");
				}

				#endregion

				#region BodyHTML

				try
				{
					string prefix = string.Empty;
					string suffix = string.Empty;
					// The body type picks which element is replaced. The element that is not
					// picked keeps its template text.
					if (mapiMessage.BodyType == BodyContentType.Html)
					{
						prefix = "<OPFMessageCopyHTMLBody";
						suffix = "</OPFMessageCopyHTMLBody>";
					}
					else
					{
						prefix = "<OPFMessageCopyBody";
						suffix = "</OPFMessageCopyBody>";
					}
					int start = strXMLContent.IndexOf(prefix, 0);
					int end = strXMLContent.IndexOf(suffix, start);
					end = end + suffix.Length;
					strXMLContent = strXMLContent.Remove(start, (end - start));
					string strReplace = string.Empty;
					string body = string.Empty;
					body = mapiMessage.BodyType == BodyContentType.Html ? mapiMessage.BodyHtml : mapiMessage.Body;

					// Ampersands must be escaped first; escaping them after the angle brackets
					// would turn &lt; into &amp;lt;. For example, a<b&c becomes a&lt;b&amp;c.
					body = body.Replace("&", "&amp;");
					body = body.Replace("<", "&lt;");
					body = body.Replace(">", "&gt;");
					// The prefix has no closing bracket, so the attribute and > are appended here;
					// any attributes the template had on this tag are dropped.
					strReplace = prefix + " xml:space=\"preserve\">" + body + suffix;
					strXMLContent = strXMLContent.Insert(start, strReplace);
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF006");
				}

				#endregion

				#region Sent & Receipt IDs

				try
				{
					string strResult = string.Empty;

					// The CC block is built only when CC addresses exist. It is inserted before
					// the To element rather than replacing a template element.
					if (mailMessage.CC.Count > 0)
					{
						strResult = "<OPFMessageCopyCCAddresses xml:space=\"preserve\">";
					}
					for (int k = 0; k < mailMessage.CC.Count; k++)
					{
						// Escaped because the values go inside double-quoted attribute values.
						string ToDisplayName = SecurityElement.Escape(mailMessage.CC[k].User);
						string ToEmailAddress = SecurityElement.Escape(mailMessage.CC[k].Address);
						strResult = strResult + "<emailAddress xml:space=\"preserve\" ";
						strResult = strResult + "OPFContactEmailAddressAddress=\"" + ToEmailAddress + "\" ";
						strResult = strResult + "OPFContactEmailAddressName=\"" + ToDisplayName + "\" ";
						strResult = strResult + "OPFContactEmailAddressType=\"0\"></emailAddress>";
					}
					if (mailMessage.CC.Count > 0)
					{
						strResult = strResult + "</OPFMessageCopyCCAddresses>";
					}
					if ((mailMessage.CC.Count > 0) && (strResult.Length > 0))
					{
						int loc = strXMLContent.IndexOf("<OPFMessageCopyToAddresses", 0);
						strXMLContent = strXMLContent.Insert(loc, strResult);
					}
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF007");
				}

				//From
				try
				{
					string prefix = "<OPFMessageCopyFromAddresses";
					string suffix = "</OPFMessageCopyFromAddresses>";
					// From is replaced outright, so a message with no From addresses leaves an
					// empty element instead of the template content.
					int start = strXMLContent.IndexOf(prefix, 0);
					int end = strXMLContent.IndexOf(suffix, start);
					end = end + suffix.Length;
					strXMLContent = strXMLContent.Remove(start, (end - start));
					string strResult = string.Empty;
					strResult = "<OPFMessageCopyFromAddresses xml:space=\"preserve\">";
					for (int i = 0; i < mailMessage.From.Count; i++)
					{
						string FromDisplayName = SecurityElement.Escape(mailMessage.From[i].User);
						string FromEmailAddress = SecurityElement.Escape(mailMessage.From[i].Address);
						strResult = strResult + "<emailAddress xml:space=\"preserve\" ";
						strResult = strResult + "OPFContactEmailAddressAddress=\"" + FromEmailAddress + "\" ";
						strResult = strResult + "OPFContactEmailAddressName=\"" + FromDisplayName + "\" ";
						strResult = strResult + "OPFContactEmailAddressType=\"0\"></emailAddress>";
					}

					strResult = strResult + "</OPFMessageCopyFromAddresses>";
					strXMLContent = strXMLContent.Insert(start, strResult);
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF008");
				}

				//To
				try
				{
					string prefix = "<OPFMessageCopyToAddresses";
					string suffix = "</OPFMessageCopyToAddresses>";
					// This runs after the CC insert. The CC block's tag name differs, so IndexOf
					// still finds the template's To element.
					int start = strXMLContent.IndexOf(prefix, 0);
					int end = strXMLContent.IndexOf(suffix, start);
					end = end + suffix.Length;
					strXMLContent = strXMLContent.Remove(start, (end - start));
					string strResult = string.Empty;
					strResult = "<OPFMessageCopyToAddresses xml:space=\"preserve\">";
					for (int i = 0; i < mailMessage.To.Count; i++)
					{
						string ToDisplayName = SecurityElement.Escape(mailMessage.To[i].User);
						string ToEmailAddress = SecurityElement.Escape(mailMessage.To[i].Address);
						strResult = strResult + "<emailAddress xml:space=\"preserve\" ";
						strResult = strResult + "OPFContactEmailAddressAddress=\"" + ToEmailAddress + "\" ";
						strResult = strResult + "OPFContactEmailAddressName=\"" + ToDisplayName + "\" ";
						strResult = strResult + "OPFContactEmailAddressType=\"0\"></emailAddress>";
					}

						strResult = strResult + "</OPFMessageCopyToAddresses>";
					strXMLContent = strXMLContent.Insert(start, strResult);
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF009");
				}
				#endregion

				#region OPFMessageCopySubject

				try
				{
					string prefix = "<OPFMessageCopySubject";
					string suffix = "</OPFMessageCopySubject>";
					int start = strXMLContent.IndexOf(prefix, 0);
					int end = strXMLContent.IndexOf(suffix, start);
					end = end + suffix.Length;
					strXMLContent = strXMLContent.Remove(start, (end - start));
					string strReplace = string.Empty;
					// SecurityElement.Escape also covers quotes and apostrophes, unlike the manual
					// body escaping above.
					strReplace = prefix + " xml:space=\"preserve\">" + SecurityElement.Escape(mapiMessage.Subject) + suffix;
					strXMLContent = strXMLContent.Insert(start, strReplace);
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF010");
				}

				#endregion

				#region OPFMessageCopyModDate

				try
				{
					string prefix = "<OPFMessageCopyModDate";
					string suffix = "</OPFMessageCopyModDate>";
					int start = strXMLContent.IndexOf(prefix, 0);
					int end = strXMLContent.IndexOf(suffix, start);
					end = end + suffix.Length;
					strXMLContent = strXMLContent.Remove(start, (end - start));
					// Parts are joined without zero padding: month 3, hour 9 and minute 5 give -3-
					// and T9:5 rather than -03- and T09:05.
					string strDate = mapiMessage.DeliveryTime.Year.ToString() + "-" + mapiMessage.DeliveryTime.Month.ToString() + "-" +
					mapiMessage.DeliveryTime.Day.ToString() + "T" + mapiMessage.DeliveryTime.Hour.ToString() + ":" +
					mapiMessage.DeliveryTime.Minute.ToString() + ":" + mapiMessage.DeliveryTime.Second.ToString();
					string strReplace = string.Empty;
					strReplace = prefix + " xml:space=\"preserve\">" + strDate + suffix;
					strXMLContent = strXMLContent.Insert(start, strReplace);
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF011");
				}

				#endregion

				#region OPFMessageCopyReceivedTime

				try
				{
					string prefix = "<OPFMessageCopyReceivedTime";
					string suffix = "</OPFMessageCopyReceivedTime>";
					int start = strXMLContent.IndexOf(prefix, 0);
					int end = strXMLContent.IndexOf(suffix, start);
					end = end + suffix.Length;
					strXMLContent = strXMLContent.Remove(start, (end - start));
					// Built from the same DeliveryTime as the modification date, so both elements
					// carry identical text.
					string strDate = mapiMessage.DeliveryTime.Year.ToString() + "-" + mapiMessage.DeliveryTime.Month.ToString() + "-" +
					mapiMessage.DeliveryTime.Day.ToString() + "T" + mapiMessage.DeliveryTime.Hour.ToString() + ":" +
					mapiMessage.DeliveryTime.Minute.ToString() + ":" + mapiMessage.DeliveryTime.Second.ToString();
					string strReplace = string.Empty;
					strReplace = prefix + " xml:space=\"preserve\">" + strDate + suffix;
					strXMLContent = strXMLContent.Insert(start, strReplace);
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF012");
				}

				#endregion

				#region OPFMessageCopySentTime

				try
				{
					string prefix = "<OPFMessageCopySentTime";
					string suffix = "</OPFMessageCopySentTime>";
					int start = strXMLContent.IndexOf(prefix, 0);
					int end = strXMLContent.IndexOf(suffix, start);
					end = end + suffix.Length;
					strXMLContent = strXMLContent.Remove(start, (end - start));
					// Of the three dates, only the sent time comes from ClientSubmitTime rather
					// than DeliveryTime.
					string strDate = mapiMessage.ClientSubmitTime.Year.ToString() + "-" + mapiMessage.ClientSubmitTime.Month.ToString() + "-" +
						mapiMessage.ClientSubmitTime.Day.ToString() + "T" + mapiMessage.ClientSubmitTime.Hour.ToString() + ":" +
						mapiMessage.ClientSubmitTime.Minute.ToString() + ":" + mapiMessage.ClientSubmitTime.Second.ToString();
					string strReplace = string.Empty;
					strReplace = prefix + " xml:space=\"preserve\">" + strDate + suffix;
					strXMLContent = strXMLContent.Insert(start, strReplace);
				}
				catch (Exception ex)
				{
					string strWrite = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strWrite + " CXF013");
				}

				#endregion

				#region OPFMessageGetHasHTML

				// Only HTML bodies set the flag to 1; for other bodies the template's element
				// stays untouched.
				if (mapiMessage.BodyType == BodyContentType.Html)
				{
					try
					{
						string prefix = "<OPFMessageGetHasHTML";
						string suffix = "</OPFMessageGetHasHTML>";
						int start = strXMLContent.IndexOf(prefix, 0);
						int end = strXMLContent.IndexOf(suffix, start);
						end = end + suffix.Length;
						strXMLContent = strXMLContent.Remove(start, (end - start));
						string strReplace = string.Empty;
						strReplace = prefix + " xml:space=\"preserve\">1" + suffix;
						strXMLContent = strXMLContent.Insert(start, strReplace);
					}
					catch (Exception ex)
					{
						string strWrite = String.Format("{0} exception caught", ex);
						Log.WriteErrorLog(" " + strWrite + " CXF014");
					}
				}
				#endregion
				// The sections that succeeded are written back over the template copy as UTF-8.
				System.IO.File.WriteAllBytes(strXMLPath, Encoding.UTF8.GetBytes(strXMLContent));
			}
			catch (Exception ex)
			{
				// The caller counts the message as failed.
				string strWrite = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strWrite + " CXF015");
				throw;
			}
		}

	}
}
