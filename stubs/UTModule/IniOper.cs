// Stands in for IniOper of the maker's UTModule, which is not in this repo: the two ReadValue forms
// that WelreLix calls, read through IniFile.
namespace UTModule
{
    public class IniOper
    {
        private readonly IniFile Ini;

        public IniOper(string Path)
        {
            Ini = new IniFile(Path);
        }

        public string ReadValue(string Section, string Key, string Default)
        {
            return Ini.ReadString(Section, Key, Default);
        }

        public bool ReadValue(string Section, string Key, bool Default)
        {
            return Ini.ReadBool(Section, Key, Default);
        }
    }
}
