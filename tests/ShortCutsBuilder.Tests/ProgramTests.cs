/*
 * Tests drive the built program end to end: each test writes an XML shortcut list into its own
 * temp folder, runs the assembly under mono with that folder as working directory, then checks the
 * exit code, the combined output and the text files that the WshShell stub saves in place of
 * shortcuts. Run puts appdata and the registry path into the child's environment so that every
 * shortcut folder lands inside the temp folder. Item builds one list entry with a fixed
 * description, arguments and working directory. Dispose deletes the folder after each test,
 * because xUnit makes a new instance of the class for every test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

namespace ShortCutsBuilder.Tests
{
    // Each test starts ShortCutsBuilder.exe under mono in a new folder, with the registry store in stubs/registry.
    public class ProgramTests : IDisposable
    {
        private const string Programs = "ProgramData/Microsoft/Windows/Start Menu/Programs";
        /// <summary>
        /// A random name under the temp path, created as each instance is built, so no two tests
        /// share shortcut folders.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// The folders where the tests expect desktop and menu shortcuts, inside the run's working
        /// directory.
        /// </summary>
        private string Desktop => Path.Combine(folder, "Public/Desktop");
        private string Menu => Path.Combine(folder, Programs);
        // ShortCut's global folder on Linux: appdata, a backslash, then the whole "Common Programs" value
        private string Global => Path.Combine(folder, "appdata") + "\\" + Programs;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so the registry store
        /// is found two folders up, under stubs, from wherever the tests run.
        /// </summary>
        private static string Registry([CallerFilePath] string here = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "registry"));

        private static string Item(string type, string name, string exePath = "/bin/sh") =>
            $"<serviceimpl.tools.ShortcutsGenerator.ShortCut><Name>{name}</Name><Description>about {name}</Description><ExePath>{exePath}</ExePath>" +
            $"<Args>-x</Args><WorkingDir>/tmp</WorkingDir><Type>{type}</Type></serviceimpl.tools.ShortcutsGenerator.ShortCut>";

        /// <summary>
        /// The items are wrapped as &lt;root&gt;&lt;list&gt;…&lt;/list&gt;&lt;/root&gt;, so a raw
        /// items string can close or reopen the list to put entries at other depths. The default
        /// arguments give the suffix Group and this file.
        /// </summary>
        private int Run(string items, out string output, string args = "-s Group -f list.xml", string registry = null)
        {
            File.WriteAllText(Path.Combine(folder, "list.xml"), "<root><list>" + items + "</list></root>");
            var start = new ProcessStartInfo("mono", "\"" + typeof(ShortCut).Assembly.Location + "\" " + args)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry ?? Registry();
            start.EnvironmentVariables["appdata"] = Path.Combine(folder, "appdata");
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before standard error and before the wait;
                // both go into output, so tests need not care which stream a message went to.
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void CommandLineGivesUsageAndErrors()
        {
            // --help stops parsing at once and prints the usage list with both option names.
            Assert.Equal(201, Run("", out var output, "--help"));
            Assert.Contains("-s, --suffix", output);
            Assert.Contains("-f, --FileName", output);

            // Without -f the parser reports the missing required option, and the program then also
            // reports an empty list.
            Assert.Equal(201, Run(Item("Desktop", "Shell"), out output, "-s Group"));
            Assert.Contains("ERROR: required option -f, --FileName is missing", output);
            Assert.Contains("Shortcuts list is empty, exit -1", output);

            // An empty file name gets through the parser but ends the run with a different code.
            Assert.Equal(255, Run(Item("Desktop", "Shell"), out output, "-s Group -f \"\""));
        }

        [Fact]
        public void DesktopAndMenuItemsGetShortcuts()
        {
            // Lower-case element names, another root element name, an empty workingDir and a
            // lower-case menu type; the assertions below expect the exe's folder, /bin, as its
            // working directory.
            var lowerCase = "<com.dorlebex.tools.ShortCut><name>Tool</name><description>a tool</description><exePath>/bin/ls</exePath>" +
                "<args>-l</args><workingDir/><type>menu</type></com.dorlebex.tools.ShortCut>";
            // An upper-case DESKTOP type whose exe does not exist gives no link, and the run still
            // exits 0.
            Assert.Equal(0, Run(Item("Desktop", "Shell") + lowerCase + Item("DESKTOP", "Missing", "/no/such/file"), out _));

            var shell = File.ReadAllLines(Path.Combine(Desktop, "Shell.lnk"));
            Assert.Equal(new[] { "TargetPath=/bin/sh", "Arguments=-x", "Description=about Shell", "WorkingDirectory=/tmp" }, shell.Take(4));
            var tool = File.ReadAllLines(Path.Combine(Menu, "Group", "Tool.lnk"));
            Assert.Equal(new[] { "TargetPath=/bin/ls", "Arguments=-l", "Description=a tool", "WorkingDirectory=/bin" }, tool.Take(4));
            Assert.False(File.Exists(Path.Combine(Desktop, "Missing.lnk")));

            // items under the root at any depth, each read once
            Assert.Equal(0, Run("</list>" + Item("Desktop", "Top") + "<list><group>" + Item("Desktop", "Deep") + "</group>", out var output));
            Assert.True(File.Exists(Path.Combine(Desktop, "Top.lnk")));
            // Deep, nested inside group, gets exactly one "Creating link" line.
            Assert.Single(output.Split('\n'), line => line.StartsWith("Creating link") && line.EndsWith("Deep.lnk"));
        }

        [Fact]
        public void GlobalItemsLandOnlyInAnExistingGlobalFolder()
        {
            // With no global folder present the item is skipped and no folder is created.
            Assert.Equal(0, Run(Item("Global", "Shell"), out _));
            Assert.False(Directory.Exists(Global));

            Directory.CreateDirectory(Global);
            Assert.Equal(0, Run(Item("Global", "Shell"), out _));
            Assert.True(File.Exists(Path.Combine(Global, "Shell.lnk")));
        }

        [Fact]
        public void DeleteItemsAndOldMenuFoldersAreRemoved()
        {
            // A stale link in each place plus two old menu folders, all made before the run.
            var old = new[] { Path.Combine(Desktop, "Old.lnk"), Path.Combine(Menu, "Group", "Old.lnk"), Path.Combine(Global, "Old.lnk"),
                Path.Combine(Menu, "DorlebexPlus", "Old.lnk"), Path.Combine(Menu, "DorlebexGalaxy", "Old.lnk") };
            foreach (var path in old)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "");
            }

            // Deleting Shell, which was never created, still lets the run exit 0.
            Assert.Equal(0, Run(Item("MenuDelete", "Old") + Item("DesktopDelete", "Old") + Item("GlobalDelete", "Old") + Item("DesktopDelete", "Shell"), out _));
            Assert.All(old.Append(Path.Combine(Global, "Shell.lnk")), path => Assert.False(File.Exists(path), path));
            // The old menu folders are removed even though no item names them.
            Assert.False(Directory.Exists(Path.Combine(Menu, "DorlebexPlus")));
            Assert.False(Directory.Exists(Path.Combine(Menu, "DorlebexGalaxy")));
        }

        [Fact]
        public void BadInputEndsWithAnError()
        {
            Assert.Equal(201, Run("", out var output));
            Assert.Contains("Shortcuts list is empty", output);

            // An entry that has only a name cannot be read and the run fails.
            Assert.NotEqual(0, Run("<com.dorlebex.tools.ShortCut><name>Tool</name></com.dorlebex.tools.ShortCut>", out output));
            Assert.Contains("cant parse xml", output);

            // A registry path to a folder that does not exist gives exit code 1 and no output at
            // all.
            Assert.Equal(1, Run(Item("Desktop", "Shell"), out output, registry: Path.Combine(folder, "empty")));
            Assert.Equal("", output);
        }
    }
}
