using System;
using System.IO;
using System.Collections.Generic;
using Aspose.Email.Storage.Pst;
using AppKit;

namespace IxvaNex
{
	public class Log
	{
		//Write InfoFile Entries
		public static bool WriteLog(string message)
		{
			// Appends the message without a timestamp; it returns false when the EmailBackup
			// folder is missing, since FileMode.Append creates the file but not its directories.
			try
			{
				FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/MineNix/EmailBackup/SavingLog.txt", FileMode.Append, FileAccess.Write);

				StreamWriter sw = new StreamWriter(fs);
				sw.WriteLine(message);
				sw.Close();
				fs.Close();
				return true;
			}
			catch (Exception) {
				return false;
			}
		}
		//Write Error Logs
		public static bool WriteErrorLog(string message)
		{
			// Each line is prefixed with the local time; failures return false instead of
			// throwing, so catch blocks can call it.
			try
			{
				FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/IxvaNexErrorLog.txt", FileMode.Append, FileAccess.Write);

				StreamWriter sw = new StreamWriter(fs);
				sw.WriteLine(DateTime.Now.ToString() + " " + message);
				sw.Close();
				fs.Close();
				return true;
			}
			catch (Exception) {
				return false;
			}
		}

		//Create info file
		public static int CreateInfoFile () {
			// The header-only file is created only when absent, so an existing info file keeps its
			// records.
			try{
				string privateDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				privateDir = privateDir + "/MineNix/" + Constants.PRODUCTNAMEDIR;

				if (!Directory.Exists (privateDir)) {
					Directory.CreateDirectory (privateDir);
				} 
				string pathString = privateDir + "/" + Constants.Info_File;
				if (!File.Exists (pathString)) {
					FileStream fs = new FileStream (pathString, FileMode.Create, FileAccess.ReadWrite);

					StreamWriter sw = new StreamWriter (fs);

					sw.WriteLine (Constants.PRODUCTNAMEDIR + " config Info");
					sw.Close ();
					fs.Close ();
				}
			}
			catch (Exception) {
				return 1;
			}
			return 0;
		}

		//For adding entries in info File
		public static int AddEntryToInfoFile (string sScanInfoData, int iLastCount)
		{
			// Copies the info file to privateDir/temp, replacing each record whose decrypted text
			// starts with sScanInfoData + "," with the new count, and appends a new record if none
			// matched. For example, key "Inbox" with count 40 turns "Inbox,12" into "Inbox,40" and
			// leaves "Inbox2,5" alone.
			try
			{
				bool flag = false;
				String privateDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				privateDir = privateDir + "/MineNix/" + Constants.PRODUCTNAMEDIR;
				// A leftover temp file is deleted first because FileMode.Append would otherwise
				// add to it.
				string infoFile1 = privateDir + "/temp";

				if (File.Exists(infoFile1))
				{
					File.Delete(infoFile1);
				}
				using FileStream fs2 = new FileStream(infoFile1, FileMode.Append, FileAccess.Write);
				using StreamWriter sw = new StreamWriter(fs2);

				string infoFile = privateDir + "/" + Constants.Info_File;
				FileStream fs = new FileStream(infoFile, FileMode.Open, FileAccess.Read);
				StreamReader sr = new StreamReader(fs);

				int Cnt = 0;
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					if (Cnt > 0)
					{
						if (Security.Decrypt(line, Constants.encdeckey).StartsWith(sScanInfoData + ","))
						{
							flag = true;
							line = Security.Encrypt(sScanInfoData + "," + iLastCount.ToString(), Constants.encdeckey);
						}
					}
					sw.WriteLine(line);
					Cnt++;
				}
				if (!flag)
				{
					line = Security.Encrypt(sScanInfoData + "," + iLastCount.ToString(), Constants.encdeckey);
					sw.WriteLine(line);
				}
				sw.Close();
				fs2.Close();
				sr.Close();
				fs.Close();

				// The original is deleted before the move because File.Move does not overwrite an
				// existing destination.
				File.Delete(infoFile);
				File.Move(infoFile1, infoFile);
			}
			catch (Exception) {
				return 1;
			}
			return 0;
		}

		//Read Data From info File
		public static int ReadEntryFromInfoFile(ref List<string> data)
		{

			// Adds the decrypted text of every record after the header to data, which must be
			// non-null; records read before an exception stay in data even though 1 is returned.
			try
			{
				String privateDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				privateDir = privateDir + "/MineNix/" + Constants.PRODUCTNAMEDIR;
				string infoFile = privateDir + "/" + Constants.Info_File;
				FileStream fs = new FileStream(infoFile, FileMode.Open, FileAccess.Read);

				StreamReader sr = new StreamReader(fs);

				int Cnt = 0;
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					string decrpted_string = Security.Decrypt(line, Constants.encdeckey);
					if (Cnt > 0)
					{
						data.Add(decrpted_string);
					}
					Cnt++;
				}
				sr.Close();
				fs.Close();
			}
			catch (Exception) {
				return 1;
			}
			return 0;
		}


		//Find Last Successfull Count
		public static int FindEntryInInfoFile(string folder, ref int lastCount, ref bool flag)
		{
			// Splits each record at its last comma, so the key itself may contain commas: "A,B,7"
			// matches folder "A,B" and gives lastCount 7. A missing file sets flag to false and
			// returns 0. No match leaves flag and lastCount as passed in. Any exception, including
			// a count that is not a number, sets lastCount to 1 and returns 1.
			try
			{

				String privateDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				privateDir = privateDir + "/MineNix/" + Constants.PRODUCTNAMEDIR;
				string infoFile = privateDir + "/" + Constants.Info_File;

				if (!File.Exists(infoFile))
				{
					flag = false;
					return 0;
				}

				using FileStream fs = new FileStream(infoFile, FileMode.Open, FileAccess.Read);
				using StreamReader sr = new StreamReader(fs);

				int Cnt = 0;
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					if (Cnt > 0)
					{
						string str_decrypt_data = Security.Decrypt(line, Constants.encdeckey);

						int indexofLast = str_decrypt_data.LastIndexOf(",");
						if (indexofLast != -1)
						{
							string mCount = str_decrypt_data.Substring(indexofLast + 1);
							if (str_decrypt_data.Substring(0, indexofLast) == folder)
							{
								flag = true;
								lastCount = int.Parse(mCount);
								return 0;
							}
						}
					}
					Cnt++;
				}

				sr.Close();
				fs.Close();
			}
			catch (Exception) {
				lastCount = 1;
				return 1;
			}
			return 0;
		}

		//for updating info file entries
		public static int RemoveEntryFromInfoFile(string sScanInfoData)
		{
			// Copies every line except records starting with sScanInfoData + "," to temp and swaps
			// it in; every matching record is dropped, while "Inbox2,5" survives a removal of
			// "Inbox".
			try
			{
				String privateDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				privateDir = privateDir + "/MineNix/" + Constants.PRODUCTNAMEDIR;
				string infoFile1 = privateDir + "/temp";

				if (File.Exists(infoFile1))
				{
					File.Delete(infoFile1);
				}
				using FileStream fs2 = new FileStream(infoFile1, FileMode.Append, FileAccess.Write);
				using StreamWriter sw = new StreamWriter(fs2);

				string infoFile = privateDir + "/" + Constants.Info_File;
				FileStream fs = new FileStream(infoFile, FileMode.Open, FileAccess.Read);
				StreamReader sr = new StreamReader(fs);

				int Cnt = 0;
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					if (Cnt > 0)
					{
						string str_decrypt_data = Security.Decrypt(line, Constants.encdeckey);
						if (str_decrypt_data.StartsWith(sScanInfoData + ","))
						{
							// Cnt still advances for skipped lines, so later lines are never
							// mistaken for the header.
							Cnt++;
							continue;
						}
					}
					sw.WriteLine(line);
					Cnt++;
				}
				sw.Close();
				fs2.Close();
				sr.Close();
				fs.Close();

				File.Delete(infoFile);
				File.Move(infoFile1, infoFile);
			}
			catch (Exception) {
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Sets flag to true when any record contains folder + "," + FullPath for any node in
		/// lList. This is a substring test, so a record for a longer path beginning with that text
		/// also matches. A missing file sets flag to false; no match leaves flag as passed in.
		/// </summary>
		public static int CheckForPrevScan(string folder, List<Node> lList, ref bool flag)
		{
			try
			{

				String privateDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				privateDir = privateDir + "/MineNix/" + Constants.PRODUCTNAMEDIR;
				string infoFile = privateDir + "/" + Constants.Info_File;

				if (!File.Exists(infoFile))
				{
					flag = false;
					return 0;
				}

				using FileStream fs = new FileStream(infoFile, FileMode.Open, FileAccess.Read);

				using StreamReader sr = new StreamReader(fs);

				int Cnt = 0;
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					if (Cnt > 0)
					{
						string str_decrypt_data = Security.Decrypt(line, Constants.encdeckey);
						foreach (Node nNode in lList)
						{
							string data = folder + "," + nNode.FullPath;
							if (str_decrypt_data.IndexOf(data) != -1)
							{
								flag = true;
								return 0;
							}
						}
					}
					Cnt++;
				}

				sr.Close();
				fs.Close();
			}
			catch (Exception e1) {
				Console.WriteLine(e1);
				flag = false;
				return 1;
			}
			return 0;
		}
	}
}
