// Stand-in of the macOS host (AppKit/Foundation):
// CoreGraphics' CGRect, the frame of the views the program builds in code.
using System.Runtime.InteropServices;

namespace CoreGraphics
{
	public struct CGRect
	{
		public CGRect(NFloat x, NFloat y, NFloat width, NFloat height)
		{
		}
	}
}
