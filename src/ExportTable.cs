/*
 * Holds one row of an export table as six string columns, each defaulting to "".
 */
using AppKit;
using Foundation;

namespace IxvaNex
{
	public class ExportTable
	{
		public string FirstColumn { get; set; } = "";
		public string SecondColumn { get; set; } = "";
		public string ThirdColumn { get; set; } = "";
		public string ForthColumn { get; set; } = "";
		public string FifthColumn { get; set; } = "";
		public string SixthColumn { get; set; } = "";

		public ExportTable()
		{
		}
		/// <summary>
		/// Sets only the first five columns; SixthColumn keeps "" unless it is assigned afterwards.
		/// </summary>
		public ExportTable(string FirstColumn,string SecondColumn,string ThirdColumn,string ForthColumn,string FifthColumn)
		{
			this.FirstColumn = FirstColumn;
			this.SecondColumn = SecondColumn;
			this.ThirdColumn = ThirdColumn;
			this.ForthColumn = ForthColumn;
			this.FifthColumn = FifthColumn;
		}
	}
}
