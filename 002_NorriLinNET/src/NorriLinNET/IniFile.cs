/*
 * Wraps the Windows private-profile functions so that each read or write goes to the INI file
 * named by path, which the constructor sets.
 */
using System.Text;

using System.Runtime.InteropServices; // DLL support


namespace FenneNix
{
	// ========================================================

	public class
		IniFile
	{
		/// <summary>
		/// Every read and write passes this value, so reassigning the public field points the same
		/// object at another file.
		/// </summary>
		public string path;

		[DllImport("kernel32")]
		static extern long WritePrivateProfileString(
			string section, 
			string key, 
			string val, 
			string filePath);

		[DllImport("kernel32")]
		static extern int GetPrivateProfileString(
			string section, 
			string key, 
			string def, 
			StringBuilder retVal,
			int size, 
			string filePath);

		[DllImport("kernel32")]
		static extern int GetPrivateProfileInt(
			string section, 
			string key, 
			int def, 
			string filePath);


		public
		IniFile(
			string INIPath)
		{
			path = INIPath;
		}

		public void
			IniWriteStr(
				string Section,
				string Key,
				string Value)
		{
			WritePrivateProfileString(Section, Key, Value, this.path);
		}


		public string
			IniGetStr(
				string Section,
				string Key)
		{
			StringBuilder Item = new StringBuilder(1024);

			// A missing key yields an empty string, because that is the default passed here.
			GetPrivateProfileString(Section, Key, "", Item, 255, this.path);
			return Item.ToString();
		}

		public int
			IniGetInt(
				string Section,
				string Key)
		{
			// A missing key yields the default of 0 passed here.
			return GetPrivateProfileInt(Section, Key, 0, this.path);
		}
	}
}
