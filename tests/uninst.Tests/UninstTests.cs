/*
 * Tests uninst.exe from outside. The uninstall window, Form1 in mode 2, is run in-process on its
 * own STA thread, and the other modes are run by starting uninst.exe under mono. Each test works
 * in a fresh temp folder from NewFolder. The static constructor points the registry at one shared
 * folder, so the tests and every uninst.exe they start see the same LocalMachine keys. Update
 * tests build an install folder and a release folder, then give uninst.exe that release either as
 * a zip in data (mode 1) or over HTTP from apphub.py (mode 3). UpdateAndCheck then checks the
 * files, the output and the registry values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace uninst.Tests
{
    public class UninstTests
    {
        /// <summary>
        /// Uninstall removes this key and an update writes it. MakeAthermoBaseFolder deletes it
        /// first, so an update must create it again.
        /// </summary>
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AthermoBase";
        /// <summary>
        /// The test build folder, from which uninst.exe, AthermoBase.exe and apphub.py are copied
        /// or run.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs once before any test uses the class. The variable is set in this process, so
        /// Registry calls here and in child processes use the same folder.
        /// </summary>
        static UninstTests()
        {
            // Mono keeps LocalMachine in this folder; uninst.exe started by the tests inherits it.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        static string NewFolder()
        {
            // The "N" GUID format keeps folders apart between tests, and the space in the name
            // means every test path contains a space.
            var dir = Path.Combine(Path.GetTempPath(), "uninst tests " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Form1 for mode 2 as Program.Main builds it, run in its own message loop until it ends.
        static void RunUninstall(string dir, Action<Form1> onShown)
        {
            // WinForms needs an STA thread. Application.Run blocks until the form closes, so the
            // thread ends only once onShown's actions lead to a close.
            var thread = new Thread(() =>
            {
                var form = new Form1(2, null, dir);
                // Shown fires once the window is first displayed, so onShown runs inside the
                // message loop.
                form.Shown += (s, e) => onShown(form);
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A form that never closes fails the test after 30 seconds instead of hanging it.
            Assert.True(thread.Join(30000), "the window did not end");
        }

        [Fact]
        public void UninstallDeletesFilesDataAndRegistryKey()
        {
            var dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "data", "sub"));
            Directory.CreateDirectory(Path.Combine(dir, "games"));
            foreach (var file in new[] { "AthermoBase.exe", "uninst.exe", "settings.ini", Path.Combine("games", "g.txt"), Path.Combine("data", "sub", "s.txt") })
                File.WriteAllText(Path.Combine(dir, file), file);
            // The key exists before uninstalling, so the final assertion proves uninstall deleted
            // it.
            Registry.LocalMachine.CreateSubKey(UninstallKey).Close();

            string question = null, result = null, finish = null, log = null;
            RunUninstall(dir, form =>
            {
                var label = form.Controls["label1"];
                question = label.Text;
                // The handler is attached before the click because the label changes while the
                // uninstall runs; texts other than the success text are ignored.
                label.TextChanged += (s, e) =>
                {
                    if (label.Text != "Successfully uninstalled!") return;
                    result = label.Text;
                    finish = form.Controls["button2"].Text;
                    log = string.Join("\n", ((ListBox)form.Controls["listBox1"]).Items.Cast<string>());
                    // Close is posted so it runs after the TextChanged handler returns, not from
                    // inside the label's event.
                    form.BeginInvoke(new Action(form.Close));
                };
                ((Button)form.Controls["button1"]).PerformClick();
            });

            Assert.StartsWith("Are you sure", question);
            Assert.Equal("Successfully uninstalled!", result);
            Assert.Equal("Finish", finish);
            Assert.Contains("Deleting: settings.ini", log);
            Assert.Contains("Deleting: s.txt", log);
            // Only uninst.exe is left, so AthermoBase.exe and games/g.txt went too, not just the
            // logged files.
            Assert.Equal(new[] { "uninst.exe" }, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
            Assert.False(Directory.Exists(Path.Combine(dir, "data")));
            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
        }

        [Fact]
        public void UninstallWithoutAthermoBaseOffersOnlyCancel()
        {
            var dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "settings.ini"), "x");

            string text = null;
            bool continueVisible = true;
            RunUninstall(dir, form =>
            {
                text = form.Controls["label1"].Text;
                // With no AthermoBase.exe in the folder, button1 (continue) is expected hidden,
                // leaving only button2 to close the window.
                continueVisible = form.Controls["button1"].Visible;
                ((Button)form.Controls["button2"]).PerformClick();
            });

            Assert.Equal("Failed to determine the existence of the application!", text);
            Assert.False(continueVisible);
            // Cancelling must not touch the folder's files.
            Assert.True(File.Exists(Path.Combine(dir, "settings.ini")));
        }

        static Process StartUninst(string dir, string arguments)
        {
            // uninst.exe is found through WorkingDirectory. Stdout is redirected so UpdateAndCheck
            // can read what the started AthermoBase.exe prints.
            return Process.Start(new ProcessStartInfo("mono", "uninst.exe " + arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
        }

        /// <summary>
        /// One argument, a non-numeric mode, and mode 0 must each end within 20 seconds with exit
        /// code 0.
        /// </summary>
        [Theory]
        [InlineData("1")]
        [InlineData("x y")]
        [InlineData("0 x")]
        public void BadArgumentsEndAtOnce(string arguments)
        {
            var dir = NewFolder();
            File.Copy(Path.Combine(Bin, "uninst.exe"), Path.Combine(dir, "uninst.exe"));
            using (var process = StartUninst(dir, arguments))
            {
                Assert.True(process.WaitForExit(20000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        // An AthermoBase folder beside a new release (the stand-in AthermoBase.exe, new files, one in a subfolder, and an uninst.exe not to copy).
        static string MakeAthermoBaseFolder(string hubRelease, string updateUrl)
        {
            var dir = NewFolder();
            File.Copy(Path.Combine(Bin, "uninst.exe"), Path.Combine(dir, "uninst.exe"));
            // uninst.exe reads UpdateUrl from this config.
            File.WriteAllText(Path.Combine(dir, "uninst.exe.config"),
                $"<configuration><appSettings><add key=\"UpdateUrl\" value=\"{updateUrl}\" /></appSettings></configuration>");
            Directory.CreateDirectory(Path.Combine(dir, "data", "sub"));
            foreach (var file in new[] { "AthermoBase.exe", "keep.txt", "drop.txt", Path.Combine("data", "sub", "old.txt") })
                File.WriteAllText(Path.Combine(dir, file), "old");

            Directory.CreateDirectory(Path.Combine(hubRelease, "games"));
            File.WriteAllText(Path.Combine(hubRelease, "games", "game.txt"), "new");
            File.Copy(Path.Combine(Bin, "AthermoBase.exe"), Path.Combine(hubRelease, "AthermoBase.exe"));
            File.WriteAllText(Path.Combine(hubRelease, "new.txt"), "new");
            File.WriteAllText(Path.Combine(hubRelease, "uninst.exe"), "not to copy");

            // Only the WOW6432Node key is present beforehand, giving InstallLocation and
            // UninstallString.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\AthermoBase"))
            {
                key.SetValue("InstallLocation", dir);
                key.SetValue("UninstallString", Path.Combine(dir, "uninst.exe") + " 2 " + dir);
            }
            return dir;
        }

        static void UpdateAndCheck(string dir, string mode)
        {
            // The arguments are the mode and then four names. The expected result keeps keep.txt,
            // uninst.exe and uninst.exe.config, while drop.txt and data/sub/old.txt disappear.
            using (var process = StartUninst(dir, mode + " uninst.exe uninst.exe.config AthermoBase.tmp keep.txt"))
            {
                // Output is read to the end before waiting, so a full stdout pipe cannot stall the
                // child.
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                // AthermoBase.exe prints its working directory, so this proves it was started in
                // the install folder.
                Assert.Contains("AthermoBase started in " + dir, output);
            }

            // Sorting is ordinal so the order matches the literal array; game.txt comes from
            // games.
            Assert.Equal(new[] { "AthermoBase.exe", "game.txt", "keep.txt", "new.txt", "uninst.exe", "uninst.exe.config" },
                Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.True(File.Exists(Path.Combine(dir, "games", "game.txt")));
            // Byte-equal to the build's uninst.exe, so the release's "not to copy" uninst.exe was
            // skipped.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, "uninst.exe")), File.ReadAllBytes(Path.Combine(dir, "uninst.exe")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, "AthermoBase.exe")), File.ReadAllBytes(Path.Combine(dir, "AthermoBase.exe")));
            Assert.False(Directory.Exists(Path.Combine(dir, "data", "AplicationHUB-main")));
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                // DisplayVersion must equal AthermoBase.exe's file version.
                Assert.Equal(FileVersionInfo.GetVersionInfo(Path.Combine(Bin, "AthermoBase.exe")).FileVersion, key.GetValue("DisplayVersion"));
                Assert.Equal(dir, key.GetValue("InstallLocation"));
                Assert.NotNull(key.GetValue("ActualizationTime"));
            }
        }

        [Fact]
        public void UpdateFromArchiveInData()
        {
            var hubRelease = Path.Combine(NewFolder(), "AplicationHUB-main");
            var dir = MakeAthermoBaseFolder(hubRelease, "http://127.0.0.1:9/unused");
            // includeBaseDirectory true makes AplicationHUB-main the top folder inside the
            // archive, the folder checked as removed afterwards.
            ZipFile.CreateFromDirectory(hubRelease, Path.Combine(dir, "data", "AthermoBase.tmp"), CompressionLevel.Optimal, true);

            UpdateAndCheck(dir, "1");
        }

        [Fact]
        public void FailedDownloadLeavesFilesInPlace()
        {
            // The release is not zipped here and nothing is started to answer the URL, so mode 3
            // cannot download.
            var dir = MakeAthermoBaseFolder(NewFolder(), "http://127.0.0.1:9/unused");
            using (var process = StartUninst(dir, "3 uninst.exe uninst.exe.config AthermoBase.tmp keep.txt"))
            {
                // The process gets 6 seconds and is then killed; drop.txt must still be present
                // either way.
                if (!process.WaitForExit(6000)) process.Kill();
            }

            Assert.True(File.Exists(Path.Combine(dir, "drop.txt")));
        }

        [Fact]
        public void DownloadThenUpdate()
        {
            // Port 0 makes the OS choose a free port, and the listener is stopped so apphub.py can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var hubRelease = NewFolder();
            var dir = MakeAthermoBaseFolder(hubRelease, $"http://127.0.0.1:{port}/AplicationHUB/zip/refs/heads/main");

            // apphub.py gets the port and the unzipped release folder.
            using (var hub = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Bin, "apphub.py")}\" {port} \"{hubRelease}\"") { UseShellExecute = false }))
            {
                try
                {
                    for (var tries = 0; ; tries++)
                    {
                        try { new TcpClient("127.0.0.1", port).Close(); break; }
                        catch (SocketException) when (tries < 50) { Thread.Sleep(100); }
                    }
                    UpdateAndCheck(dir, "3");
                }
                finally
                {
                    // Killing in finally stops the server even when UpdateAndCheck throws.
                    hub.Kill();
                }
            }
        }
    }
}
