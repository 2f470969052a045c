/*
 * Describes one shortcut and writes or removes its .lnk file through the Windows Script Host
 * shortcut object. The static constructor reads the machine-wide desktop and Start menu folders
 * from the registry once, and derives a per-user folder from them. Each create or delete method
 * builds its path from one of these folders plus Name plus ".lnk". The public string properties
 * are set by the reader before any method is called.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.IO;
using IWshRuntimeLibrary;

namespace ShortCutsBuilder
{
    public class ShortCut
    {
        private static readonly string DesktopPath;
        private static readonly string MenuShortCutPath;
        private static readonly string GlobalShortCutsPath;
        private const string RegistryShellFolders = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        private const string CommonDesktop = "Common Desktop";
        private const string CommonPrograms = "Common Programs";
        private const string AppData = "appdata";
        private const string Allusersprofile = "ALLUSERSPROFILE";
        public String Name { get; set; }
        public String Description { get; set; }
        public String ExePath { get; set; }
        public String Args { get; set; }
        public String WorkingDir { get; set; }
        public String Type { get; set; }
        static ShortCut()
        {
            // Runs on first use of the class. If the Shell Folders key is absent, the process
            // exits with code 1.
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegistryShellFolders))
            {
                if (regKey == null)
                {
                    Environment.Exit(1);
                }
                DesktopPath = regKey.GetValue(CommonDesktop).ToString();
                System.Console.WriteLine("DesktopPath reg: " + DesktopPath);
                MenuShortCutPath = regKey.GetValue(CommonPrograms).ToString();
                System.Console.WriteLine("CommonPrograms reg: " + MenuShortCutPath);
                // Keeps the last four segments of the common programs path and appends them to
                // %appdata%. For example, C:\ProgramData\Microsoft\Windows\Start Menu\Programs
                // gives %appdata%\Microsoft\Windows\Start Menu\Programs.
                var suffix = string.Join(@"\",
                    (MenuShortCutPath).Split('\\').Reverse().Take(4).Reverse().ToArray());
                GlobalShortCutsPath = Environment.GetEnvironmentVariable(AppData) + "\\" + suffix;
            }
        }


        public static String GetMenuPath()
        {
            return MenuShortCutPath;
        }

        private static bool NeedGlobalShortcuts()
        {
            var os = Environment.OSVersion;
            // Evaluates to true only on Win32NT with a major version below 6, and
            // CreateGlobalShortcut then does nothing.
            return (os.Platform == PlatformID.Win32NT) && os.Version.Major < 6 && ((os.Version.Major != 6) || os.Version.Minor >= 2);

        }

        public bool CreateGlobalShortcut()
        {
            if (NeedGlobalShortcuts())
            {
                return true;
            }
            // A missing per-user folder also counts as success; that folder is not created here.
            if (!System.IO.Directory.Exists(GlobalShortCutsPath)) return true;
            return CreateShortcut(GlobalShortCutsPath);

        }

        public bool CreateDesktopShortcut()
        {
            return CreateShortcut(DesktopPath);
        }

        public bool CreateMenuShortcut(String menuGroupName)
        {
            return CreateShortcut(Path.Combine(MenuShortCutPath, menuGroupName));
        }

        public bool CreateShortcut(String linkPath)
        {
            Console.WriteLine("Creating link {0} : {1}", ExePath, linkPath);
            if (!System.IO.File.Exists(ExePath))
            {
                Console.WriteLine("{0}doesnt exist", ExePath);
                // A missing target is logged and reported as success, so it does not break the
                // caller's && chain.
                return true;
            }
            if (!Directory.Exists(linkPath))
            {
                Console.WriteLine("{0}doesnt exist creating one", linkPath);
                Directory.CreateDirectory(linkPath);
            }
            var shell = new WshShell();
            // Name is the file name, so two definitions with the same Name in one folder write the
            // same link.
            var path = Path.Combine(linkPath, Name) + ".lnk";
            Console.WriteLine("Creating link {0}", path);


            // An existing link is removed first, so Save writes a fresh one.
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            var shortcut = (IWshShortcut)shell.CreateShortcut(path);
            shortcut.TargetPath = ExePath;
            shortcut.Arguments = Args;
            shortcut.Description = Description;
            // An empty WorkingDir defaults to the folder holding the target, e.g. C:\App\run.exe
            // gives C:\App.
            shortcut.WorkingDirectory = String.IsNullOrEmpty(WorkingDir) ? Directory.GetParent(ExePath).ToString() : WorkingDir;
            shortcut.IconLocation = ExePath;
            shortcut.Save();

            Console.WriteLine("shortcut for {0} created succesfully", ExePath);
            return true;
        }

        public void deleteMenuShIfExist(String suffix)
        {
            this.deleteShIfExist(Path.Combine(MenuShortCutPath, suffix));
        }

        public void deleteDesktopShIfExist()
        {
            this.deleteShIfExist(DesktopPath);
        }

        public void deleteGlobalShIfExist()
        {
            this.deleteShIfExist(GlobalShortCutsPath);
        }

        public void deleteShIfExist(String shortCutPath)
        {
            // Builds the same path as CreateShortcut, so it removes a link created with the same
            // Name in the same folder. A missing file is not an error.
            var path = Path.Combine(shortCutPath, this.Name) + ".lnk";
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
    }
}
