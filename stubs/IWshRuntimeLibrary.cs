// Stand-in for Windows Script Host's IWshRuntimeLibrary (a Windows COM library that writes .lnk shell links).
// Save() writes the shortcut to its path as text, one Name=value line a property.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// Any path is accepted here. The real WshShell.CreateShortcut rejects a name that does not
        /// end in .lnk or .url.
        /// </summary>
        public object CreateShortcut(string path)
        {
            return new Shortcut { FullName = path };
        }

        private class Shortcut : IWshShortcut
        {
            public string FullName { get; set; }
            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string Description { get; set; }
            public string WorkingDirectory { get; set; }
            public string IconLocation { get; set; }

            public void Save()
            {
                File.WriteAllLines(FullName, new[]
                {
                    "TargetPath=" + TargetPath,
                    "Arguments=" + Arguments,
                    "Description=" + Description,
                    "WorkingDirectory=" + WorkingDirectory,
                    "IconLocation=" + IconLocation
                });
            }
        }
    }
}
