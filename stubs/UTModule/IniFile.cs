// Stands in for IniFile of the maker's UTModule, which is not in this repo: the members that WelreLix
// calls, on plain INI text ([Section], key=value). A missing file, section or key gives the default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UTModule
{
    public class IniFile
    {
        private static readonly object FileLock = new object();
        private readonly string Path;

        public IniFile(string Path)
        {
            this.Path = Path;
        }

        public string ReadString(string Section, string Key, string Default)
        {
            lock (FileLock)
            {
                List<string> Lines = ReadLines();
                int Index = FindKey(Lines, Section, Key);
                if (Index < 0)
                    return Default;
                string Line = Lines[Index];
                return Line.Substring(Line.IndexOf('=') + 1).Trim();
            }
        }

        public int ReadInt(string Section, string Key, int Default)
        {
            int Value;
            if (int.TryParse(ReadString(Section, Key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out Value))
                return Value;
            return Default;
        }

        public float ReadFloat(string Section, string Key, float Default)
        {
            float Value;
            if (float.TryParse(ReadString(Section, Key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out Value))
                return Value;
            return Default;
        }

        public bool ReadBool(string Section, string Key, bool Default)
        {
            bool Value;
            if (bool.TryParse(ReadString(Section, Key, ""), out Value))
                return Value;
            return Default;
        }

        public void WriteValue(string Section, string Key, int Value)
        {
            WriteValue(Section, Key, Value.ToString(CultureInfo.InvariantCulture));
        }

        public void WriteValue(string Section, string Key, float Value)
        {
            WriteValue(Section, Key, Value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void WriteValue(string Section, string Key, bool Value)
        {
            WriteValue(Section, Key, Value.ToString());
        }

        public void WriteValue(string Section, string Key, string Value)
        {
            lock (FileLock)
            {
                List<string> Lines = ReadLines();
                string NewLine = Key + "=" + Value;
                int Index = FindKey(Lines, Section, Key);
                if (Index >= 0)
                {
                    Lines[Index] = NewLine;
                }
                else
                {
                    int SectionIndex = FindSection(Lines, Section);
                    if (SectionIndex < 0)
                    {
                        Lines.Add("[" + Section + "]");
                        Lines.Add(NewLine);
                    }
                    else
                    {
                        int End = SectionIndex + 1;
                        while (End < Lines.Count && !IsSection(Lines[End]))
                            End++;
                        while (End > SectionIndex + 1 && Lines[End - 1].Trim().Length == 0)
                            End--;
                        Lines.Insert(End, NewLine);
                    }
                }
                File.WriteAllLines(Path, Lines.ToArray());
            }
        }

        private List<string> ReadLines()
        {
            if (!File.Exists(Path))
                return new List<string>();
            return new List<string>(File.ReadAllLines(Path));
        }

        private static bool IsSection(string Line)
        {
            string Text = Line.Trim();
            return Text.StartsWith("[") && Text.EndsWith("]");
        }

        private static int FindSection(List<string> Lines, string Section)
        {
            for (int i = 0; i < Lines.Count; i++)
            {
                string Text = Lines[i].Trim();
                if (IsSection(Text) && string.Equals(Text.Substring(1, Text.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private static int FindKey(List<string> Lines, string Section, string Key)
        {
            int SectionIndex = FindSection(Lines, Section);
            if (SectionIndex < 0)
                return -1;
            for (int i = SectionIndex + 1; i < Lines.Count && !IsSection(Lines[i]); i++)
            {
                int Equal = Lines[i].IndexOf('=');
                if (Equal > 0 && string.Equals(Lines[i].Substring(0, Equal).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
