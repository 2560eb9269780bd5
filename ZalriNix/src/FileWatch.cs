/*
 * An empty class with a constructor that does nothing and no state.
 */
using System.Windows.Forms;

namespace ZalriNix
{
	public class FileWatch
	{
		public FileWatch()
		{
		}
	}
}
