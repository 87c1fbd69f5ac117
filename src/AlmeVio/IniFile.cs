using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AlmeVio
{
    /// <summary>
    /// Reads and writes an INI file. Path.INI lies beside the program; its [Path] path names the
    /// folder of every other INI file, read into App.ProgramDataPath where no caller has set it yet.
    /// </summary>
    public class IniFile
    {
        protected readonly string FilePath;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        protected static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        public IniFile(string fileName)
        {
            bool isPathIni = fileName.Equals("Path.INI", StringComparison.OrdinalIgnoreCase);
            if (!isPathIni && string.IsNullOrEmpty(App.ProgramDataPath))
                App.ProgramDataPath = new IniFile("Path.INI").Read("path", "Path");
            string folder = isPathIni ? AppDomain.CurrentDomain.BaseDirectory : App.ProgramDataPath;
            FilePath = Path.Combine(folder ?? string.Empty, fileName);
        }

        public string Read(string key, string section)
        {
            var value = new StringBuilder(4096);
            GetPrivateProfileString(section, key, string.Empty, value, value.Capacity, FilePath);
            return value.ToString();
        }

        public void Write(string key, string value, string section)
        {
            WritePrivateProfileString(section, key, value, FilePath);
        }
    }

    /// <summary>
    /// An INI file kept in UTF-16, so that values in any script survive the write.
    /// </summary>
    public class IniFileForUnicode : IniFile
    {
        public IniFileForUnicode(string fileName) : base(fileName) { }

        public void WriteUnicode(string key, string value, string section)
        {
            if (!File.Exists(FilePath))
                File.WriteAllText(FilePath, string.Empty, Encoding.Unicode);
            WritePrivateProfileString(section, key, value, FilePath);
        }
    }
}
