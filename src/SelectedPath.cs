/*
 * Pairs a display path with a source path and a flag saying whether it names a folder.
 */
using AppKit;
using Foundation;

namespace IxvaNex
{
	public class SelectedPath
	{
		public string MBOXPath { get; set; }
		public bool isFolder { get; set; }
		public string SourcePath { get; set; }

		public SelectedPath(string mboxpath, string source, bool isfolder)
		{
			MBOXPath = mboxpath;
			isFolder = isfolder;
			SourcePath = source;
		}
	}
}
