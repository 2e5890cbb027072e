// Stand-in for the laptop's hardware, shared by the StaticTools and FlipServices stand-ins:
// FlipDevice.ini in the current directory, one Key=Value a line. A missing file or key reads as
// empty; a write replaces the key's line, or adds one, and keeps the file's other lines.
using System.Collections.Generic;
using System.IO;

namespace StaticTools
{
    internal static class DeviceFile
    {
        private const string FileName = "FlipDevice.ini";
        private static readonly object _sync = new object();

        public static string Read(string key)
        {
            lock (_sync)
            {
                List<string> lines = ReadLines();
                int index = IndexOf(lines, key);
                return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        public static bool ReadBool(string key)
        {
            bool value;
            return bool.TryParse(Read(key), out value) && value;
        }

        public static void Write(string key, object value)
        {
            lock (_sync)
            {
                List<string> lines = ReadLines();
                int index = IndexOf(lines, key);
                if (index < 0)
                    lines.Add(key + "=" + value);
                else
                    lines[index] = key + "=" + value;
                File.WriteAllLines(FileName, lines);
            }
        }

        private static List<string> ReadLines()
        {
            return new List<string>(File.Exists(FileName) ? File.ReadAllLines(FileName) : new string[0]);
        }

        private static int IndexOf(List<string> lines, string key)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                int equals = lines[i].IndexOf('=');
                if (equals > 0 && lines[i].Substring(0, equals).Trim() == key)
                    return i;
            }
            return -1;
        }
    }
}
