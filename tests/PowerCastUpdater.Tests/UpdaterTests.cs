/*
 * Runs the built updater end to end in a private temporary Power Cast folder. The constructor lays
 * out an installed Power_Cast.exe and a wwwroot page, puts a newer exe where the Python update
 * service serves it, and starts that service on a free loopback port. Each test writes the version
 * to offer, or none, and feeds the updater keystrokes through a pseudo-terminal. It then checks
 * the printed messages and the bytes of the exe and its backups. Dispose kills the service and
 * deletes the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Power_Cast.Updater.Tests
{
    // Runs the built PowerCastUpdater.exe as a user does, in a Power Cast folder under the temp folder,
    // against the stand-in update service and the stand-in Power_Cast.exe.
    public sealed class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The test output folder, which must hold PowerCastUpdater.exe, Power_Cast.exe,
        /// served/Power_Cast.exe and update_service.py.
        /// </summary>
        static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and
        /// service.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "PowerCastUpdaterTests-" + Guid.NewGuid().ToString("N"));
        readonly string app, served, exe;
        /// <summary>
        /// The bytes from before any run, compared against after the updater rewrites or restores
        /// files.
        /// </summary>
        readonly byte[] installed, update;
        readonly int port;
        readonly Process service;

        public UpdaterTests()
        {
            // CreateDirectory makes both "Power Cast" and "wwwroot", and Parent gives back the
            // "Power Cast" folder.
            app = Directory.CreateDirectory(Path.Combine(root, "Power Cast", "wwwroot")).Parent.FullName;
            // The service is started with the parent "served" folder, so these files sit under a
            // powercastservice subfolder of what it serves.
            served = Directory.CreateDirectory(Path.Combine(root, "served", "powercastservice")).FullName;
            // The reset test checks that this page survives.
            File.WriteAllText(Path.Combine(app, "wwwroot", "index.html"), "<p>Power Cast</p>");
            File.Copy(Path.Combine(Built, "PowerCastUpdater.exe"), Path.Combine(app, "PowerCastUpdater.exe"));
            exe = Path.Combine(app, "Power_Cast.exe");
            File.Copy(Path.Combine(Built, "Power_Cast.exe"), exe);
            File.Copy(Path.Combine(Built, "served", "Power_Cast.exe"), Path.Combine(served, "Power_Cast.exe"));
            installed = File.ReadAllBytes(exe);
            update = File.ReadAllBytes(Path.Combine(served, "Power_Cast.exe"));

            // Port 0 makes the system pick a free port; stopping the listener frees it for the
            // service.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            service = Process.Start(new ProcessStartInfo("python3", $"update_service.py \"{Path.GetDirectoryName(served)}\" {port}")
            {
                WorkingDirectory = Built, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // Blocks until the service writes its first line, so no test runs before that.
            service.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            service.Kill();
            Directory.Delete(root, true);
        }

        string Run(string keys)
        {
            // script runs the updater under a pseudo-terminal, so its console key reads work with
            // piped input; /dev/null discards the session log.
            var start = new ProcessStartInfo("script", "-qec \"mono PowerCastUpdater.exe\" /dev/null")
            {
                WorkingDirectory = app, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["TERM"] = "xterm";
            // Routes the updater's HTTP requests to the local service.
            start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            using (var updater = Process.Start(start))
            {
                // All keys are written at once, and the updater consumes them in order as it
                // prompts.
                updater.StandardInput.Write(keys);
                updater.StandardInput.Flush();
                // Reading starts before the wait, so a full output pipe cannot stall the updater
                // until the timeout.
                var output = updater.StandardOutput.ReadToEndAsync();
                if (!updater.WaitForExit(60000))
                {
                    updater.Kill();
                    throw new TimeoutException("The updater still waits after the keys " + keys);
                }
                return output.Result;
            }
        }

        /// <summary>
        /// With no version.txt at all, nothing is offered, as the no-version test relies on.
        /// </summary>
        void Serve(string version) => File.WriteAllText(Path.Combine(served, "version.txt"), version + "\n");

        /// <summary>
        /// Matches only dated backups such as "Power Cast - (2026-02-01)(10-00-00).bak", not the
        /// Power_Cast.exe.bak an update leaves.
        /// </summary>
        string[] Backups() => Directory.GetFiles(app, "Power Cast - *.bak");

        [Fact]
        public void UpdateReplacesPowerCastKeepingTheOldOneAsBakOrInstallsAMissingOne()
        {
            // Newer than the installed 1.0.0, so option 1 then "y" downloads it.
            Serve("2.0.0");

            Assert.Contains("Update complete!", Run("1yx"));
            Assert.Equal(update, File.ReadAllBytes(exe));
            Assert.Equal(installed, File.ReadAllBytes(exe + ".bak"));

            // With the exe gone, the same keys install it fresh.
            File.Delete(exe);
            Assert.Contains("Update complete!", Run("1yx"));
            Assert.Equal(update, File.ReadAllBytes(exe));
        }

        [Fact]
        public void OnTheLatestVersionTheUpdateOffersAResetThatDownloadsAgain()
        {
            // Offering the installed version makes the updater report it is current, and "y"
            // accepts the reset it offers instead.
            Serve(FileVersionInfo.GetVersionInfo(exe).ProductVersion);

            string output = Run("1yx");

            Assert.Contains("You already have the latest version (1.0.0)", output);
            Assert.Contains("Power_Cast reset successfully.", output);
            Assert.Equal(update, File.ReadAllBytes(exe));
        }

        [Fact]
        public void WithNoVersionServedTheUpdateLeavesPowerCastAlone()
        {
            // No version is served, so no "y" is sent.
            Assert.Contains("Unable to retrieve update information.", Run("1x"));
            Assert.Equal(installed, File.ReadAllBytes(exe));
        }

        [Fact]
        public void ResetBacksUpAndDownloadsPowerCastKeepingWwwroot()
        {
            Assert.Contains("Power Cast has been reset to the latest version.", Run("2x"));
            Assert.Equal(installed, File.ReadAllBytes(Backups().Single()));
            Assert.Equal(update, File.ReadAllBytes(exe));
            Assert.Equal("<p>Power Cast</p>", File.ReadAllText(Path.Combine(app, "wwwroot", "index.html")));
        }

        [Fact]
        public void RestoreTakesTheBackupPickedNewestFirstAndRefusesAWrongNumber()
        {
            // A January and a February backup, so newest-first order puts February at number 1.
            foreach (var month in new[] { 1, 2 })
            {
                string backup = Path.Combine(app, $"Power Cast - (2026-0{month}-01)(10-00-00).bak");
                File.WriteAllText(backup, "build of month " + month);
                File.SetLastWriteTime(backup, new DateTime(2026, month, 1, 10, 0, 0));
            }

            // Option 3, then number 3, which exceeds the two backups; "\r" ends the number.
            Assert.Contains("Invalid selection. Aborting.", Run("33\rx"));
            Assert.Equal(installed, File.ReadAllBytes(exe));

            Assert.Contains("Restored from Power Cast - (2026-02-01)(10-00-00).bak", Run("31\rx"));
            Assert.Equal("build of month 2", File.ReadAllText(exe));
        }

        [Fact]
        public void BackupCanBeRestored()
        {
            Assert.Contains("Backup completed successfully", Run("4x"));
            Assert.Equal(installed, File.ReadAllBytes(Backups().Single()));
            File.WriteAllText(exe, "broken");

            Run("31\rx");

            Assert.Equal(installed, File.ReadAllBytes(exe));
        }

        [Fact]
        public void AnyOtherKeyCancelsChangingNothing()
        {
            // A snapshot of every file and folder, compared after "q" cancels.
            var before = Directory.GetFileSystemEntries(app, "*", SearchOption.AllDirectories);

            Assert.Contains("Cancelled.", Run("qx"));
            Assert.Equal(before, Directory.GetFileSystemEntries(app, "*", SearchOption.AllDirectories));
            Assert.Equal(installed, File.ReadAllBytes(exe));
        }
    }
}
