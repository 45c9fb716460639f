// Stand-in for the Windows Script Host shell object (IWshRuntimeLibrary.WshShell), which can't be
// had here: a small working replacement with only CreateShortcut. The shortcut it hands back keeps
// what is set, and Save writes it at its path as plain text (target, working folder, icon and
// description), replacing a file that is there.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName)
            {
                FullName = fullName;
            }

            public string FullName { get; }
            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                File.WriteAllLines(FullName, new[]
                {
                    "TargetPath=" + TargetPath,
                    "WorkingDirectory=" + WorkingDirectory,
                    "IconLocation=" + IconLocation,
                    "Description=" + Description,
                });
            }
        }
    }
}
