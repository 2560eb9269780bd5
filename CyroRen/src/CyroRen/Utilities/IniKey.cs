/*
 * Holds one key/value entry of an INI section, with an optional comment.
 */
namespace CyroRen.Utilities
{
	public class IniKey
	{
		public string mKey;
		public string mValue;
		public string mComment;

		public IniKey()
		{
			mKey = "";
			mValue = "";
		}
	}
}
