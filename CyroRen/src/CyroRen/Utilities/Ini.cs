using System;
using System.Collections;
using System.IO;
using System.Text;

namespace CyroRen.Utilities
{
	/// <summary>
	/// An INI file held in memory as IniSection and IniKey objects.
	/// Section and key names ignore case; a file that does not exist reads as empty.
	/// A line without '=' is a key-only entry (its value is empty and it is written back without '=').
	/// </summary>
	public class Ini
	{
		public string mFilename;
		public ArrayList mSections;
		// Engine threads read and write the same files at once; as with the system's profile calls, a
		// read sees a whole save, and neither side's open file turns the other away.
		private static readonly object mFileLock = new object();

		public Ini()
		{
			mFilename = "";
			mSections = new ArrayList();
		}

		public Ini(string filename) : this()
		{
			mFilename = filename;
			Load(filename);
		}

		private void Load(string filename)
		{
			if (!File.Exists(filename))
				return;

			IniSection section = null;
			string comment = null;
			string[] lines;
			lock (mFileLock)
			using (StreamReader reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.Default))
				lines = reader.ReadToEnd().Split('\n');
			foreach (string rawLine in lines)
			{
				string line = rawLine.Trim();
				if (line.Length == 0)
					continue;
				if (line.StartsWith(";"))
				{
					comment = comment == null ? line : comment + Environment.NewLine + line;
					continue;
				}
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = SectionGet(line.Substring(1, line.Length - 2).Trim(), true);
					continue;
				}
				if (section == null)
					section = SectionGet("", true);

				IniKey key = new IniKey();
				int eq = line.IndexOf('=');
				key.mKey = eq < 0 ? line : line.Substring(0, eq).Trim();
				key.mValue = eq < 0 ? null : line.Substring(eq + 1).Trim();
				key.mComment = comment;
				comment = null;
				section.mKeys.Add(key);
			}
		}

		private IniSection SectionGet(string section, bool create)
		{
			foreach (IniSection s in mSections)
			{
				if (0 == String.Compare(section, s.mSection, true))
					return s;
			}
			if (!create)
				return null;

			IniSection newSection = new IniSection();
			newSection.mSection = section;
			mSections.Add(newSection);
			return newSection;
		}

		private IniKey KeyGet(string section, string key)
		{
			IniSection s = SectionGet(section, false);
			return s == null ? null : s.KeyFind(key);
		}

		public string GetString(string section, string key)
		{
			return GetString(section, key, "");
		}

		public string GetString(string section, string key, string defaultValue)
		{
			IniKey k = KeyGet(section, key);
			return k == null || k.mValue == null ? defaultValue : k.mValue;
		}

		public void PutString(string section, string key, string value)
		{
			IniSection s = SectionGet(section, true);
			IniKey k = s.KeyFind(key);
			if (k == null)
			{
				k = new IniKey();
				k.mKey = key;
				s.mKeys.Add(k);
			}
			k.mValue = value == null ? "" : value;
		}

		/// <summary>
		/// Adds a key-only line to the section (once).
		/// </summary>
		public void PutSectionString(string section, string keyOnlyEntry)
		{
			IniSection s = SectionGet(section, true);
			if (s.KeyFind(keyOnlyEntry) != null)
				return;
			IniKey k = new IniKey();
			k.mKey = keyOnlyEntry;
			k.mValue = null;
			s.mKeys.Add(k);
		}

		public bool KeyExist(string section, string key)
		{
			return KeyGet(section, key) != null;
		}

		public bool SectionExist(string section)
		{
			return SectionGet(section, false) != null;
		}

		public int CountKeys(string section)
		{
			IniSection s = SectionGet(section, false);
			return s == null ? 0 : s.CountKeys();
		}

		public string GetKeyNameByIndex(string section, int index)
		{
			IniSection s = SectionGet(section, false);
			return s == null ? "" : s.GetKeyNameByIndex(index);
		}

		public void RemoveSection(string section)
		{
			IniSection s = SectionGet(section, false);
			if (s != null)
				mSections.Remove(s);
		}

		/// <summary>
		/// Saves to the file the INI was opened with.
		/// </summary>
		public void Save()
		{
			Save(mFilename);
		}

		public void Save(string filename)
		{
			StringBuilder text = new StringBuilder();
			foreach (IniSection s in mSections)
			{
				if (s.mSection.Length > 0 || text.Length > 0)
					text.AppendLine("[" + s.mSection + "]");
				foreach (IniKey k in s.mKeys)
				{
					if (k.mComment != null)
						text.AppendLine(k.mComment);
					text.AppendLine(k.mValue == null ? k.mKey : k.mKey + "=" + k.mValue);
				}
				text.AppendLine();
			}
			string folder = Path.GetDirectoryName(filename);
			if (folder.Length > 0 && !Directory.Exists(folder))
				Directory.CreateDirectory(folder);
			lock (mFileLock)
			using (StreamWriter writer = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite), Encoding.Default))
				writer.Write(text.ToString());
			mFilename = filename;
		}
	}
}
