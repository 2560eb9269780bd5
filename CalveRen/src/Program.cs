using System;
using System.Windows.Forms;

namespace CalveRen
{
	/// <summary>
	/// Entry point: opens the main window.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new CalveRen());
		}
	}
}
