/*
 * Reads and writes one INI file through the Windows private-profile functions in kernel32. The
 * file name is fixed at construction, while the section chosen by GoToSection or cleared by
 * GetSections is kept in _section and used by every later read and write. Reads pass a
 * space-filled string as the buffer and then cut it to the character count the call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace EZTerm
{
	public class CINIFile
	{
		// GetPrivateProfileString
		[DllImport("KERNEL32.DLL",CharSet = CharSet.Unicode, SetLastError=true) ] 
		static extern int GetPrivateProfileStringW(string lpAppName, string lpKeyName, string lpDefault,string Buffer,int BufferLen, string lpFileName);
		[DllImport("KERNEL32.DLL",CharSet = CharSet.Unicode, SetLastError=true) ] 
		static extern int GetPrivateProfileSectionW(string lpAppName,string Buffer,int BufferLen, string lpFileName);
		[DllImport("KERNEL32.DLL",CharSet = CharSet.Unicode, SetLastError=true) ] 
		static extern int WritePrivateProfileStringW( string lpAppName, string lpKeyName, string Buffer, string lpFileName);
		private string _fileName;
		private string _section;
		private string _key;

		public CINIFile(string FileName)
		{
			_fileName = FileName;
			_section = null;
			_key = null;
		}
		private int GetValue(string Key, ref string s)
		{
			int i;
			_key = Key;
			s = "";
			// 26 passes of ten spaces give a 260-character buffer, and that length is passed to
			// the call as the buffer size.
			for (int j=0; j<256; j+= 10)
				s = s + "          ";
			i = GetPrivateProfileStringW(_section,_key,"",s,s.Length ,_fileName);
			s = s.Substring(0,i);
			return i;
		}
		public void GoToSection(string Section)
		{
			_section = Section;
		}
		public int GetKeys(ref string s)
		{
			return GetValue(null, ref s);
		}
		
		public int GetSections(ref string s)
		{
			// With a null section, the profile call returns the names of all sections, separated
			// by null characters.
			_section = null;
			return GetValue(null, ref s);
		}

		public string GetValue(string Key)
		{
			string s = "";
			GetValue(Key, ref s);
			return s;
		}

		public int PutValue(string Key, string s)
		{
			_key = Key;
			return WritePrivateProfileStringW(_section, _key, s, _fileName);
		}

		public string GetSection(string Section)
		{
			int i;
			string sx = "";
			sx = sx.PadRight(1024,' ');
			i = GetPrivateProfileSectionW(Section,sx, sx.Length ,_fileName);
			sx = sx.Substring(0,i);
			// The separators between entries are nulls, so "a=1\0b=2" comes back as "a=1,b=2".
			for (int j=0; j<i;j++)
			{
				if (sx.Substring(j,1) == "\0")
					sx = sx.Substring(0,j) + "," + sx.Substring(j+1);
			}
			return sx;
		}
	}
}
