/*
 * Reads shortcut definitions from an XML file named on the command line and applies them to the
 * common desktop, a subfolder of the common Start menu and a per-user folder. Main parses the
 * arguments through ReadShortCuts, which fills the shared Options object. It then removes two
 * fixed menu subfolders, groups the definitions by their Type text and runs the create and delete
 * passes in a fixed order. The create passes are chained with short-circuiting ANDs, and the exit
 * code is 0 only when every pass that ran reported success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using CommandLine.Text;
using System.Xml.Linq;

namespace ShortCutsBuilder
{
    internal static class Program
    {
        public static void Main(String[] args)
        {
            var options = new Options();
            // ToList forces the lazy reader to run here, so options is filled before its Suffix is
            // used below. A parse failure yields no items and ends in the empty-list exit.
            var shortcuts = ReadShortCuts(args, options).ToList();
            if (shortcuts.Count == 0)
            {
                System.Console.WriteLine("Shortcuts list is empty, exit -1");
                System.Environment.Exit(-55);
            }

            // Runs before any menu shortcut is created, so links left in these two subfolders by
            // an earlier run do not survive.
            DeleteAllPreviousShortcuts(ShortCut.GetMenuPath());

            // Matching ignores case, so "desktop" and "DESKTOP" fall in the same group. A Type
            // that matches none of the six names is not acted on.
            var desktopShortcuts = shortcuts.Where(x => String.Compare(x.Type, "Desktop", StringComparison.CurrentCultureIgnoreCase) == 0);
            bool res = CreateDesktopIcons(desktopShortcuts);
            var menuShortcuts = shortcuts.Where(x => String.Compare(x.Type, "Menu", StringComparison.CurrentCultureIgnoreCase) == 0);
            // Because of &&, once a pass returns false the later create passes are not run at all.
            res = res && CreateMenuIcons(menuShortcuts, options);
            var globalShortcuts = shortcuts.Where(x => String.Compare(x.Type, "Global", StringComparison.CurrentCultureIgnoreCase) == 0);
            res = res && CreateWin2012GlobalIcons(globalShortcuts);
            var globalDelShortcuts = shortcuts.Where(x => String.Compare(x.Type, "GlobalDelete", StringComparison.CurrentCultureIgnoreCase) == 0);
            res = res && CreateWin2012GlobalIcons(globalDelShortcuts);
            var menuDelShortcuts = shortcuts.Where(x => String.Compare(x.Type, "MenuDelete", StringComparison.CurrentCultureIgnoreCase) == 0);
            // The delete passes return nothing and do not affect the exit code.
            DeleteMenuIconsIfExists(menuDelShortcuts, options);
            var desktopDelShortcuts = shortcuts.Where(x => String.Compare(x.Type, "DesktopDelete", StringComparison.CurrentCultureIgnoreCase) == 0);
            DeleteDesktopIconsIfExists(desktopDelShortcuts);
            DeleteGlobalIconsIfExists(globalDelShortcuts);
            Environment.Exit(res ? 0 : -1);
        }

        private static void DeleteAllPreviousShortcuts(string menuShortCut)
        {
            var plus = System.IO.Path.Combine(menuShortCut, @"DorlebexPlus");
            var galaxy = System.IO.Path.Combine(menuShortCut, @"DorlebexGalaxy"); 
            if (System.IO.Directory.Exists(plus))
            {
                System.IO.Directory.Delete(plus, true);
            }
            if (System.IO.Directory.Exists(galaxy))
            {
                System.IO.Directory.Delete(galaxy, true);
            }
        }

        private static bool CreateWin2012GlobalIcons(IEnumerable<ShortCut> globalShortCutsList)
        {
            // The seed is true and each step uses &&, so after the first false result the
            // remaining shortcuts in the group are not attempted. An empty group gives true.
            return globalShortCutsList.Aggregate(true, (bool current, ShortCut sh) => current && sh.CreateGlobalShortcut());
        }
        private static bool CreateDesktopIcons(IEnumerable<ShortCut> desktopShortCutsList)
        {
            return desktopShortCutsList.Aggregate(true, (bool current, ShortCut sh) => current && sh.CreateDesktopShortcut());
        }

        private static bool CreateMenuIcons(IEnumerable<ShortCut> menuShortCutsList, Options op)
        {
            return menuShortCutsList.Aggregate(true, (bool current, ShortCut sh) => current && sh.CreateMenuShortcut(op.Suffix));
        }

        private static void DeleteMenuIconsIfExists(IEnumerable<ShortCut> menuShortCutsList, Options op)
        {
            menuShortCutsList.ToList().ForEach((ShortCut sh) => sh.deleteMenuShIfExist(op.Suffix));
        }

        private static void DeleteDesktopIconsIfExists(IEnumerable<ShortCut> desktopShortCutsList)
        {
            desktopShortCutsList.ToList().ForEach((ShortCut sh) => sh.deleteDesktopShIfExist());
        }

        private static void DeleteGlobalIconsIfExists(IEnumerable<ShortCut> globalShortCutsList)
        {
            globalShortCutsList.ToList().ForEach((ShortCut sh) => sh.deleteGlobalShIfExist());
        }

        static IEnumerable<ShortCut> ReadShortCuts(string[] args, Options options)
        {

            // The parser fills options from args. If parsing fails, the iterator ends without
            // yielding anything.
            if (CommandLine.Parser.Default.ParseArguments(args, options))
            {
                if(String.IsNullOrEmpty(options.FileName)) Environment.Exit(-1);
                XDocument doc = XDocument.Load(options.FileName);
                // This is the root element sequence. LoadShortCuts searches all descendants under
                // it for the given tag name.
                IEnumerable<XElement> list = doc.Elements();

                var itemTagName = @"serviceimpl.tools.ShortcutsGenerator.ShortCut";
                var items = LoadShortCuts(list, itemTagName).ToList();
                if (items.Any())
                {
                    foreach (var i in items)
                    {
                        yield return i;
                    }
                }

                // Items under both tag names are returned: first those of the first tag, then
                // those of this one.
                itemTagName = @"com.dorlebex.tools.ShortCut";
                var items2 = LoadShortCuts(list, itemTagName).ToList();
                foreach (var i in items2)
                {
                    yield return i;
                }
            }
        }

        private static IEnumerable<ShortCut> LoadShortCuts(IEnumerable<XElement> list, string xName)
        {
            foreach (XElement el in list.Descendants(xName))
            {
                // The PascalCase child names are tried first, then camelCase. The form is chosen
                // by the Args child alone, so if any other child is missing in that form, reading
                // its Value throws NullReferenceException.
                if (el.Element("Args") != null)
                {
                    yield return new ShortCut()
                    {
                        Args = el.Element("Args").Value,
                        Description = el.Element("Description").Value,
                        ExePath = el.Element("ExePath").Value,
                        Type = el.Element("Type").Value,
                        Name = el.Element("Name").Value,
                        WorkingDir = el.Element("WorkingDir").Value
                    };
                }
                else if (el.Element("args") != null)
                {
                    yield return new ShortCut()
                    {
                        Args = el.Element("args").Value,
                        Description = el.Element("description").Value,
                        ExePath = el.Element("exePath").Value,
                        Type = el.Element("type").Value,
                        Name = el.Element("name").Value,
                        WorkingDir = el.Element("workingDir").Value
                    };
                }
                else
                {
                    // An element with neither Args nor args stops the whole read with this
                    // exception.
                    throw new Exception("cant parse xml");
                }
                
            }
        }
    }
}
