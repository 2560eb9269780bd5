using System;
using CyroRen.Utilities;

namespace ZalriNix
{
	/// <summary>
	/// The INI file object of the engine: CyroRen's Ini with the close calls the engine uses.
	/// Read with new WELRINOR_Ini(path) and CloseNoSave(); write with Put*, Save(path) and Close().
	/// </summary>
	public class WELRINOR_Ini : Ini
	{
		/// <summary>
		/// The file this object was opened from; empty when it was made empty.
		/// </summary>
		private string mOpenedFilename = "";

		public WELRINOR_Ini()
		{
		}

		public WELRINOR_Ini(string filename) : base(filename)
		{
			mOpenedFilename = filename;
		}

		/// <summary>
		/// Saves the INI back to the file it was opened from, if it was opened from one.
		/// </summary>
		public void Close()
		{
			if (mOpenedFilename.Length > 0)
			{
				Save(mOpenedFilename);
			}
		}

		/// <summary>
		/// Drops the INI without writing anything.
		/// </summary>
		public void CloseNoSave()
		{
		}
	}
}
