// Stand-in for the Windows Script Host Object Model (COM), which exists only on Windows. A
// shortcut's Save writes a small text file at the shortcut's path with what it points to.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName)
            {
                FullName = fullName;
            }

            public string FullName { get; private set; }
            public string TargetPath { get; set; }
            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                File.WriteAllText(FullName, "[Shortcut]\nTargetPath=" + TargetPath + "\nWorkingDirectory=" + WorkingDirectory
                    + "\nIconLocation=" + IconLocation + "\nDescription=" + Description + "\n");
            }
        }
    }
}
