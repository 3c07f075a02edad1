// Stand-in for Windows' user32.dll, which Mono does not have: GetSystemMetrics answers the
// screen width (0) and height (1) from System.Windows.Forms.Screen.
using System;
using System.Windows.Forms;

namespace Dll
{
	public class USER32
	{
		public static int GetSystemMetrics(int index)
		{
			if(index == 0)
			{
				return Screen.PrimaryScreen.Bounds.Width;
			}
			if(index == 1)
			{
				return Screen.PrimaryScreen.Bounds.Height;
			}
			return 0;
		}
	}
}
