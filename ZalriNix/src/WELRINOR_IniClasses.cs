 /*
  * Holds INI data in memory: a section has a name and an untyped list of key entries, each with
  * key, value and comment strings. Lookups walk that list in order and match names without regard
  * to case, and a bad index shows a message box instead of throwing.
  */
 using System;
using System.Windows.Forms;
using System.Collections;
using System.Security.Cryptography;

namespace ZalriNix
{
	/// <summary>
	/// Summary description for WELRINOR_IniKey.
	/// </summary>
	public class WELRINOR_IniKey
	{
		public string mKey;
		public string mValue;
        public string mComment;
		
		public WELRINOR_IniKey()
		{
			// mComment is not set here, so it stays null.
			mKey = "";
			mValue = "";
		}
	}

	/// <summary>
	/// Summary description for WELRINOR_IniSection.
	/// </summary>
	public class WELRINOR_IniSection
	{
		public string mSection;

	    //This will hold WELRINOR_IniKeys.
        public ArrayList mKeys;

		public WELRINOR_IniSection() 
		{
			mSection = "";
            mKeys = new ArrayList();
		}
        
        public int CountKeys()
        {
            return mKeys.Count;
        }

        public WELRINOR_IniKey KeyFind(string key)
        {
            for ( int i = 0; i < mKeys.Count; i++ )
            {
                WELRINOR_IniKey iniKey = (WELRINOR_IniKey)mKeys[i];
                // Only the first match is returned, so any later duplicate key is never found;
                // null means no match.
                if (string.Compare(key, iniKey.mKey, true) == 0)
                {
                    return iniKey;
                }
            }
            return null;
        }

        public string GetKeyNameByIndex ( int keyIndex )
        {
            // With three keys, only indexes 0 to 2 pass; 3 or -1 falls through to the message.
            if ((keyIndex < mKeys.Count) && (keyIndex >= 0))
            {
                return ((WELRINOR_IniKey)mKeys[keyIndex]).mKey;
            }
           
            String msg = "Section: " + mSection + "     KeyIndex: " + keyIndex.ToString() + "\n\nKeyIndex not found!";
            MessageBox.Show(msg, "GetKeyNameByIndex", MessageBoxButtons.OK);
            // The empty string is returned once the user closes the box.
            return String.Empty;
        }
	}
}//end of ZalriNix namespace
