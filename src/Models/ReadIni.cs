/*
 * Reads one value from an INI file through the Windows kernel32 private profile API.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ellefen.Models
{
    public static class ReadIni
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
            string key, string def, StringBuilder retVal,
            int size, string filePath);

        public static string IniReadValue(string yol, string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(255);
            // A missing file, section or key yields the empty default, and values longer than 254
            // characters come back cut short, since the size 255 includes the terminating null.
            GetPrivateProfileString(Section, Key, "", temp, 255, yol);
            return temp.ToString();

        }
    }
}
