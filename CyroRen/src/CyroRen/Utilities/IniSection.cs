/*
 * Groups IniKey entries under one section name in insertion order, with case-insensitive lookup by
 * name and bounds-checked lookup by position.
 */
using System;
using System.Collections;
using System.Windows.Forms;	// MessageBox

namespace CyroRen.Utilities
{
	/// <summary>
	/// Summary description for IniSection.
	/// </summary>
	public class IniSection
	{
		public string mSection;
		public ArrayList mKeys;


		public IniSection()
		{
			mSection = "";
			mKeys = new ArrayList();
		}
		
		public int CountKeys()
		{
			return mKeys.Count;
		}
		
		public IniKey KeyFind(string key)
		{
			for(int i=0; i<mKeys.Count; i++)
			{
				IniKey k = (IniKey)mKeys[i];
				// Case is ignored, so "Path" matches "PATH"; if names repeat, the earliest entry
				// in the list is returned.
				if(0 == String.Compare(key, k.mKey, true))
				{
					return k;
				}
			}
			return null;
		}
		
		public string GetKeyNameByIndex(int keyIndex)
		{
			if(keyIndex<mKeys.Count && keyIndex >= 0)
			{
				return ((IniKey)mKeys[keyIndex]).mKey;
			}

			// For an index outside 0..Count-1 (e.g. 3 when there are 3 keys), a message box is
			// shown and an empty string is returned instead of throwing.
			string msg = "Section: " + mSection + "     KeyIndex: " + keyIndex.ToString() + "\n\nKeyIndex not found!";
			System.Windows.Forms.MessageBox.Show(msg, "GetKeyNameByIndex", MessageBoxButtons.OK);

			return "";
		}
	}
}
