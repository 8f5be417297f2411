using System;
using System.IO;
using Foundation;

namespace IxvaNex
{
	// The upload loop that GoogleDrive and DropBox share.
	public static class CloudUpload
	{
		// Sends each file of Constants.lUploadFiles, or for the final upload of a folder (iLastUpload 1) every .eml still
		// under dir. A sent file is deleted; one that fails becomes "<file>.failed", logged under code. Each file moves
		// the progress on and is counted through a notification.
		public static void Each(string dir, Action<string> send, string code)
		{
			if (Constants.iLastUpload == 1)
			{
				Constants.lUploadFiles.Clear();
				if (Directory.Exists(dir))
					Constants.lUploadFiles.AddRange(Directory.EnumerateFiles(dir, "*.eml", SearchOption.AllDirectories));
			}
			foreach (string file in Constants.lUploadFiles.ToArray())
			{
				Constants.iFileIndexForProgress++;
				bool ok = false;
				try
				{
					send(file);
					File.Delete(file);
					ok = true;
				}
				catch (Exception ex)
				{
					String strResult = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + strResult + " in " + code + "01 " + file);
					try
					{
						File.Move(file, file + ".failed");
					}
					catch (Exception ex2)
					{
						String strResult2 = String.Format("{0} exception caught", ex2);
						Log.WriteErrorLog(" " + strResult2 + " in " + code + "02");
					}
				}
				NSNotificationCenter.DefaultCenter.PostNotificationName(ok ? "UpdateProgressBarFromGDThread1" : "UpdateFailedProgressBarFromGDThread1", Constants.nSObject);
			}
		}
	}
}
