/*
 * A console updater manages a single executable, Power_Cast.exe, in the current working directory
 * through a one-key menu. Option 1 reads the installed version from the file's version resource
 * and fetches the latest version string from a primary URL or a mirror. It then either stages and
 * swaps in a new build, or offers a reinstall when the two strings match. Options 2 to 4
 * reinstall, restore or back up the executable, using timestamped "Power Cast - ….bak" copies kept
 * beside it. Every paths is relative, so each resolves against the working directory, which need
 * not be the updater's own folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Power_Cast.Updater
{
    /// <summary>
    /// All logic sits in Main, plus the four static endpoint URLs declared after it. No state is
    /// shared beyond those fields and the local exePath.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Runs one menu action and then returns. Each action ends with its own "press any key"
        /// pause, and any break inside a case leaves the switch and so ends the program.
        /// </summary>
        static void Main()
        {
            // Path tracking the Power_Cast executable
            string exePath = "Power_Cast.exe";

            // Get the current version executable's version variable
            string currentVersion;
            // Reading version info throws if the file is absent, so a missing executable falls
            // into the catch below instead of stopping the updater.
            try
            {
                var fvi = FileVersionInfo.GetVersionInfo(exePath);
                // ProductVersion mirrors AssemblyInformationalVersion
                currentVersion = string.IsNullOrWhiteSpace(fvi?.ProductVersion) ? "0.0.0.0" : fvi.ProductVersion;
            }
            catch
            {
                currentVersion = "0.0.0.0";
            }

            // UTF-8 output lets the ✔, ✖, ⚠ and → symbols in later messages reach the console as
            // those characters.
            Console.OutputEncoding = Encoding.UTF8;
            Console.WriteLine("Power_Cast Updater v1.1");
            Console.WriteLine("------------------------");
            Console.WriteLine("Select an action:");
            Console.WriteLine("1. Update to the latest version");
            Console.WriteLine("2. Restore Power Cast while keeping wwwroot");
            Console.WriteLine("3. Restore Power Cast Backup");
            Console.WriteLine("4. Backup Power Cast (excluding wwwroot)");
            Console.WriteLine("Any other key to cancel.");
            Console.Write("Choice: ");
            // never print the key, just store it
            char choice = Console.ReadKey(true).KeyChar;
            Console.WriteLine();

            // Only the characters '1' to '4' start an action. Anything else, including keys that
            // produce no character, reaches default.
            switch (choice)
            {
                // Switch Case: 1 (Update)
                case '1':
                    Console.WriteLine("The Power Cast tab must be closed to complete the operation");
                    Console.WriteLine("Starting update...");
                    Console.WriteLine(@"Current version: " + currentVersion);

                    // Execute update check
                    Console.WriteLine("Checking for updates...");
                    string latestVersion = null;
                    try
                    {
                        using (var wc = new WebClient())
                        {
                            // Trim strips trailing newlines or spaces from the downloaded text,
                            // which would otherwise make equal versions compare unequal.
                            latestVersion = wc.DownloadString(versionUrl).Trim();
                        }
                    }
                    catch (Exception)
                    {
                        // Check backup link
                        try
                        {
                            using (var wc = new WebClient())
                            {
                                // Reached on any exception from the primary fetch, such as a
                                // name-resolution failure, a timeout or an HTTP error status,
                                // which WebClient raises as WebException.
                                latestVersion = wc.DownloadString(backupVersionUrl).Trim();
                            }
                        }
                        catch (Exception)
                        {
                            // Cannot retrieve information, no update available, exit
                            Console.WriteLine(@"✖  Unable to retrieve update information.");
                            Console.WriteLine(@"No update is available.");
                            Console.WriteLine(@"Press any key to exit...");
                            Console.ReadKey();
                            // Leaves the switch and skips the comparison; since nothing follows
                            // the switch, Main returns.
                            break;
                        }
                    }
                    // Compare latest version information with the current version
                    if (latestVersion == currentVersion)
                    {
                        // Inform user that they are on the latest version
                        Console.WriteLine(@"✔  You already have the latest version (" + currentVersion + ").");
                        // Offer to re-add the latest version, overwriting what was previously added
                        Console.Write(@"Would you like to reset Power_Cast while keeping wwwroot? (Y/N): ");
                        // This ReadKey echoes the key, unlike the menu read, so the following
                        // messages start with a newline. Either case of Y maps to ConsoleKey.Y and
                        // proceeds.
                        if (Console.ReadKey().Key != ConsoleKey.Y)
                        {
                            Console.WriteLine("\nNo action taken.");
                        }
                        else
                        {
                            // Clear and re-download newest version
                            Console.WriteLine("\nResetting application...");
                            try
                            {
                                // Moving the executable to a "Power Cast - ….bak" name frees
                                // exePath for the download and leaves a backup that option 3
                                // lists. If the move throws, control goes to the mirror attempt in
                                // the catch.
                                if (File.Exists(exePath)) File.Move(exePath, @"Power Cast - " + DateTime.Now.ToString("(yyyy-MM-dd)(HH-mm-ss)") + @".bak");
                                using (var wc = new WebClient())
                                {
                                    wc.DownloadFile(downloadUrl, exePath);
                                }
                                Console.WriteLine(@"✔  Power_Cast reset successfully.");
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    // Removes whatever is at exePath, such as a partly written
                                    // file from the failed primary download, before the mirror
                                    // download writes there.
                                    if (File.Exists(exePath)) File.Delete(exePath);
                                    using (var wc = new WebClient())
                                    {
                                        wc.DownloadFile(backupDownloadUrl, exePath);
                                    }
                                    Console.WriteLine(@"✔  Power_Cast reset successfully.");
                                }
                                catch (Exception)
                                {
                                    // ex is the primary failure, so when both attempts fail the
                                    // user sees the first error, not the mirror's.
                                    Console.WriteLine("✖  Reset failed: " + ex.Message);
                                }
                            }
                        }

                        Console.WriteLine(@"Press any key to exit...");
                        Console.ReadKey();
                    }
                    else
                    {
                        Console.WriteLine(@"✔  Update available: " + currentVersion + @" → " + latestVersion);
                        Console.Write(@"Would you like to update now? (Y/N): ");
                        if (Console.ReadKey().Key != ConsoleKey.Y)
                        {
                            Console.WriteLine("\nUpdate cancelled.");
                            Console.WriteLine(@"Press any key to exit...");
                            Console.ReadKey();
                        }
                        else
                        {
                            Console.WriteLine("\nDownloading update...");

                            // Download chosen update to a temporary location on the executable's volume
                            string tempPath = Path.GetFullPath("Power_Cast_New.exe");
                            try
                            {
                                using (var wc = new WebClient())
                                {
                                    wc.DownloadFile(downloadUrl, tempPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    using (var wc = new WebClient())
                                    {
                                        wc.DownloadFile(backupDownloadUrl, tempPath);
                                    }
                                }
                                catch (Exception)
                                {
                                    // ex is the primary download's exception; the mirror's error
                                    // is discarded.
                                    Console.WriteLine(@"✖  Download failed: " + ex.Message);
                                    Console.WriteLine(@"Press any key to exit...");
                                    Console.ReadKey();
                                    break;
                                }
                            }

                            // If executable is running, wait for it to close
                            Console.WriteLine("Waiting for Power_Cast to exit...");
                            // Polls every 500 ms with no timeout, so the updater waits as long as
                            // any process named Power_Cast is alive.
                            while (Process.GetProcessesByName("Power_Cast").Any())
                                Thread.Sleep(500);

                            // Replace file, overwriting Power_Cast.exe with the newly downloaded version
                            Console.WriteLine("Replacing executable...");
                            try
                            {
                                // File.Replace swaps the staged file into place and keeps the
                                // previous executable as Power_Cast.exe.bak, overwriting any
                                // earlier file of that name. That name does not match the "Power
                                // Cast - *.bak" pattern, so option 3 does not list it. After a
                                // successful replace or move, tempPath no longer exists.
                                if (File.Exists(exePath)) File.Replace(tempPath, exePath, exePath + ".bak");
                                else File.Move(tempPath, exePath);
                                Console.WriteLine(@"✔  Replacement successful.");
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("✖  Replacement failed: " + ex.Message);
                                Console.WriteLine(@"Press any key to exit...");
                                Console.ReadKey();
                                break;
                            }

                            // Open executable after successful update
                            Console.WriteLine("Launching updated Power_Cast...");
                            try
                            {
                                // Starts the executable by its relative path in the working
                                // directory. A launch failure is reported, but the file
                                // replacement has already completed by then.
                                Process.Start(exePath);
                                Console.WriteLine(@"✔  Update complete!");
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("✖  Launch failed: " + ex.Message);
                            }

                            Console.WriteLine(@"Press any key to exit...");
                            Console.ReadKey();
                        }
                    }
                    break;

                // Switch Case: 2 (Reset, backup to .bak)
                case '2':
                    Console.WriteLine("The Power Cast tab must be closed to complete the operation");
                    // Create backup of the existing .exe within the executable directory
                    Console.WriteLine("Resetting application...");
                    try
                    {
                        // Backup current executable
                        if (File.Exists(exePath))
                        {
                            // Copy then Delete has the same result as a move: a timestamped backup
                            // and no file at exePath. Copy without overwrite throws if a backup
                            // with the same second-resolution name already exists, which sends
                            // control to the catch.
                            string timestamp = DateTime.Now.ToString("(yyyy-MM-dd)(HH-mm-ss)");
                            string backupFileName = @"Power Cast - " + timestamp + @".bak";
                            File.Copy(exePath, backupFileName);
                            File.Delete(exePath);
                        }

                        // Download latest version from standard route, copy to executable directory overwriting existing file
                        using (var wc = new WebClient())
                        {
                            // Because the old file was deleted above, the download writes a fresh
                            // file at exePath.
                            wc.DownloadFile(downloadUrl, exePath);
                        }
                        Console.WriteLine(@"✔  Power Cast has been reset to the latest version.");
                        Console.WriteLine(@"Press any key to exit...");
                        Console.ReadKey();
                    }
                    catch (Exception downloadEx)
                    {
                        // Retries the sequence against the mirror. If the primary failure came
                        // after the backup, exePath no longer exists, so this backup step is
                        // skipped and only the download runs. If the Copy itself failed, the
                        // backup is attempted again.
                        try
                        {
                            // Backup current executable
                            if (File.Exists(exePath))
                            {
                                string timestamp = DateTime.Now.ToString("(yyyy-MM-dd)(HH-mm-ss)");
                                string backupFileName = @"Power Cast - " + timestamp + @".bak";
                                File.Copy(exePath, backupFileName);
                                File.Delete(exePath);
                            }

                            // Download latest version from backup route, copy to executable directory overwriting existing file
                            using (var wc = new WebClient())
                            {
                                wc.DownloadFile(backupDownloadUrl, exePath);
                            }
                            Console.WriteLine(@"✔  Power Cast has been reset to the latest version.");
                            Console.WriteLine(@"Press any key to exit...");
                            Console.ReadKey();
                        }
                        catch (Exception)
                        {
                            // Reports downloadEx, the first failure, even when the mirror attempt
                            // failed for a different reason.
                            Console.WriteLine("✖  Reset failed: " + downloadEx.Message);
                            Console.WriteLine(@"Press any key to exit...");
                            Console.ReadKey();
                        }
                    }
                    break;

                // Switch Case: 3 (Restore)
                case '3':
                    // List all backups, sorted by date descending
                    var backups = Directory.GetFiles(Directory.GetCurrentDirectory(), "Power Cast - *.bak")
                                           .OrderByDescending(f => File.GetLastWriteTime(f))
                                           .ToArray();

                    // Backups are ordered by last write time, newest first, so entry 1 in the list
                    // below is the most recently modified file. When none match the pattern, the
                    // action ends here.
                    if (backups.Length == 0)
                    {
                        Console.WriteLine(@"⚠  No backups found.");
                        Console.WriteLine(@"Press any key to exit...");
                        Console.ReadKey();
                        break;
                    }

                    // Present numbered list
                    Console.WriteLine(@"Available backups:");
                    for (int i = 0; i < backups.Length; i++)
                    {
                        string fileName = Path.GetFileName(backups[i]);
                        // The list is shown 1-based, and the user's entry maps back through
                        // choiceIndex - 1.
                        Console.WriteLine($"{i + 1}. {fileName}");
                    }

                    // Prompt user for which backup to restore
                    Console.Write(@"Enter the number of the backup to restore: ");
                    var input = Console.ReadLine();
                    // With three backups, "3" selects backups[2], while "0", "4", blank or
                    // non-numeric input fail the check. ReadLine returns null at end of input,
                    // which TryParse also rejects.
                    if (!int.TryParse(input, out int choiceIndex) || choiceIndex < 1 || choiceIndex > backups.Length)
                    {
                        Console.WriteLine(@"❌  Invalid selection. Aborting.");
                        Console.ReadKey();
                        break;
                    }

                    var pickedFile = backups[choiceIndex - 1];
                    try
                    {
                        // Restore Power_Cast.exe with selected backup file
                        if (File.Exists(exePath)) File.Delete(exePath);
                        // Copying rather than moving keeps the chosen .bak in place, so it can be
                        // restored again later. Deleting exePath first is needed because Copy
                        // without overwrite throws when the destination exists.
                        File.Copy(pickedFile, exePath);
                        Console.WriteLine(@"✔  Restored from " + Path.GetFileName(pickedFile));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("✖  Restore failed: " + ex.Message);
                    }

                    Console.WriteLine(@"Press any key to exit...");
                    Console.ReadKey();

                    break;

                // Switch Case: 4 (Backup)
                case '4':
                    if (File.Exists(exePath))
                    {
                        string timestamp = DateTime.Now.ToString("(yyyy-MM-dd)(HH-mm-ss)");
                        string backupName = @"Power Cast - " + timestamp + @".bak";
                        // Unlike the other backup paths, this copy overwrites an existing file
                        // with the same name, so two backups within one second leave only the
                        // later one.
                        File.Copy(exePath, backupName, true);
                        Console.WriteLine(@"✔  Backup completed successfully, Press any key to continue...");
                        Console.ReadKey();
                    }
                    else
                    {
                        Console.WriteLine(@"✖  Backup Failed, Press any key to exit...");
                        Console.ReadKey();
                    }
                    break;

                // Cancel/exit
                default:
                    // Reached for any key other than '1' to '4'; no file is touched.
                    Console.WriteLine(@"✖  Cancelled. Press any key to exit...");
                    Console.ReadKey();
                    break;
            }
        }
        /// <summary>
        /// Primary endpoints, tried first for both the version string and the executable. Static
        /// fields are initialized before Main first uses them, so declaring them after Main works.
        /// </summary>
        static string downloadUrl = "http://updates.example:3330/powercastservice/Power_Cast.exe";
        static string versionUrl = "http://updates.example:3330/powercastservice/version.txt";
        /// <summary>
        /// Mirror endpoints, used only after the matching primary request throws.
        /// </summary>
        static string backupDownloadUrl = "https://mirror.example/downloads/Power_Cast.exe";
        static string backupVersionUrl = "https://mirror.example/version.txt";
    }
}
