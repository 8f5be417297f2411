using AppKit;

namespace IxvaNex
{
	static class MainClass
	{
		static void Main(string[] args)
		{
			// Init has to run before Main, which starts the event loop.
			NSApplication.Init();
			NSApplication.Main(args);
		}
	}
}
