/*
 * Integration tests that start the built Unzipper.exe through mono in a separate process, passing
 * a zip path, a target directory and an application path, then check its printed output and the
 * file system. Each test instance gets a fresh temporary work folder holding a target directory
 * and a shell script that creates a marker file when run, so the test can tell whether the app was
 * started. Zips are built with DotNetZip, each entry containing "new " plus its name. Dispose
 * deletes the whole work folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ionic.Zip;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs the built Unzipper.exe under Mono, as a user starts it.
    /// </summary>
    public class UnzipperTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives every test instance its own folder, and xUnit creates one
        /// instance per test, so tests share no files.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "unzipper-" + Guid.NewGuid().ToString("N"));
        private readonly string target;
        private readonly string zip;
        private readonly string app;
        private readonly string mark;

        public UnzipperTests()
        {
            target = Path.Combine(work, "target");
            Directory.CreateDirectory(target);
            zip = Path.Combine(work, "update.zip");
            mark = Path.Combine(work, "app-started");
            app = Path.Combine(work, "app.sh");
            File.WriteAllText(app, "#!/bin/sh\ntouch '" + mark + "'\n");
            // chmod +x lets the script be run directly as a program.
            Run("chmod", "+x \"" + app + "\"");
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        private static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(info))
            {
                // Reading all output before WaitForExit avoids a deadlock if the child fills the
                // pipe buffer.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string Unzipper(string zipPath, string targetPath, string appPath)
        {
            // Unzipper.exe is looked up beside the test assembly in the build output folder.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Unzipper.exe");
            return Run("mono", string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"", exe, zipPath, targetPath, appPath));
        }

        private void MakeZip(params string[] entries)
        {
            using (var file = new ZipFile())
            {
                foreach (string entry in entries)
                    file.AddEntry(entry, "new " + entry);
                file.Save(zip);
            }
        }

        private bool AppStarted()
        {
            // Polls up to 50 times at 100 ms, about 5 seconds, because the script may run after
            // the Unzipper's output has been read.
            for (int i = 0; i < 50 && !File.Exists(mark); i++)
                Thread.Sleep(100);
            return File.Exists(mark);
        }

        [Fact]
        public void UpdateUnpacksOverwritesDeletesZipAndStartsApp()
        {
            File.WriteAllText(Path.Combine(target, "app.cfg"), "old");
            MakeZip("app.cfg", "lib/module.dll");

            Unzipper(zip, target, app);

            Assert.Equal("new app.cfg", File.ReadAllText(Path.Combine(target, "app.cfg")));
            Assert.Equal("new lib/module.dll", File.ReadAllText(Path.Combine(target, "lib", "module.dll")));
            Assert.False(File.Exists(zip));
            Assert.True(AppStarted());
        }

        [Fact]
        public void EntryOutsideTargetIsSkippedTheRestLandsAndTheZipStays()
        {
            MakeZip("../x.txt", "inside.txt");

            string output = Unzipper(zip, target, app);

            Assert.Contains("zip entry \"../x.txt\" is outside of the target directory", output);
            // "../x.txt" resolved against target would land in the work folder, so this checks
            // nothing escaped there.
            Assert.False(File.Exists(Path.Combine(work, "x.txt")));
            Assert.Equal("new inside.txt", File.ReadAllText(Path.Combine(target, "inside.txt")));
            Assert.True(File.Exists(zip));
            Assert.True(AppStarted());
        }

        [Fact]
        public void MissingArgumentPathsPrintTheirMessageAndChangeNothing()
        {
            MakeZip("a.txt");
            string missing = Path.Combine(work, "missing");

            Assert.Contains("zip file \"" + missing + "\" does not exist", Unzipper(missing, target, app));
            Assert.Contains("Directory \"" + missing + "\" does not exist", Unzipper(zip, missing, app));
            Assert.Contains("Application file \"" + missing + "\" does not exist", Unzipper(zip, target, missing));

            Assert.True(File.Exists(zip));
            // An empty target shows that none of the three failed calls extracted anything.
            Assert.Empty(Directory.GetFileSystemEntries(target));
            Assert.False(File.Exists(mark));
        }
    }
}
