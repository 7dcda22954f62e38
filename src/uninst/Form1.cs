/*
 * Runs one of several install-maintenance modes chosen by the integer passed to the constructor.
 * In mode 2 the user confirms, Uninstall deletes every file under the install location except
 * uninst.exe, removes the data folder and the uninstall registry key, and the Finish button
 * schedules this exe's own deletion. Mode 3 first downloads an archive from the UpdateUrl setting
 * to data\AthermoBase.tmp and then continues like mode 1. Mode 1 deletes files beside this exe
 * that are not in the excluded list, unpacks the archive, copies the files over, rewrites the
 * registry entry, starts AthermoBase.exe and exits. The relative "data" and "AthermoBase.exe"
 * paths resolve against the process working directory.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace uninst
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// File names, compared by name only, that the update pass keeps; null in uninstall mode.
        /// </summary>
        string[] excludedFiles;
        /// <summary>
        /// Mode code: 0 exits, 1 updates from an existing archive, 2 uninstalls, 3 downloads and
        /// then updates.
        /// </summary>
        private int odinstaluj = 0;
        /// <summary>
        /// Set to 1 only when Uninstall finishes; button2_Click reads it to decide whether to
        /// schedule self-deletion.
        /// </summary>
        private int odinstalowano = 0;
        private string athermoBaseLocation;

        public Form1(int uninstall, string[] FileList, string athermoBaseLocation)
        {
            InitializeComponent();
            this.odinstaluj = uninstall;
            this.excludedFiles = FileList;
            this.athermoBaseLocation = athermoBaseLocation;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            if (this.odinstaluj == 2)
            {
                // Uninstall never consults the exclusion list, so it is dropped here.
                excludedFiles = null;
                this.Text = "Uninstall";
                // The Continue button stays available only when the main executable is found at
                // the given location; otherwise only Cancel remains.
                if (System.IO.File.Exists(System.IO.Path.Combine(athermoBaseLocation, "AthermoBase.exe")))
                {
                    label1.Text = "Are you sure you want to uninstall the AthermoBase application\nand delete all its files and settings?";
                }
                else
                {
                    button1.Visible = false;
                    label1.Text = "Failed to determine the existence of the application!";
                }
            }
            else if (this.odinstaluj == 3)
            {
                this.Text = "AthermoBase Updater";
                label1.Text = "Deleting application boot files";
                // Both buttons are hidden because the update runs without user input and ends by
                // exiting the application.
                button1.Visible = false;
                button2.Visible = false;
                DownloadFile();
            }
            else if (this.odinstaluj == 1)
            {
                this.Text = "AthermoBase Updater";
                label1.Text = "Deleting application boot files";
                button1.Visible = false;
                button2.Visible = false;
                DeleteFilesandActualizate();
            }
            else if (this.odinstaluj == 0)
            {
                Application.Exit();
            }
        }

        private async void Uninstall()
        {
            label1.Invoke(new Action(() => label1.Text = "Uninstalling AthermoBase"));
            listBox1.Invoke(new Action(() => listBox1.Visible = true));
            progressBar1.Invoke(new Action(() => progressBar1.Visible = true));
            var directory = new System.IO.DirectoryInfo(athermoBaseLocation);
            // The total is counted before the loop so that the percentage can be computed per
            // file; with zero files the loop never runs and nothing is divided.
            var totalFiles = directory.GetFiles("*", System.IO.SearchOption.AllDirectories).Length;
            var counter = 0;
            // The loop runs on a thread-pool thread, so every control update inside it goes
            // through Invoke.
            await Task.Run(() =>
            {
                foreach (var file in directory.GetFiles("*", System.IO.SearchOption.AllDirectories))
                {
                    if (file.Name != "uninst.exe")
                    {
                        listBox1.Invoke(new Action(() => listBox1.Items.Add($"{DateTime.Now.ToString()} - Deleting: {file.Name}")));
                        file.Delete();
                    }
                    // uninst.exe is skipped but still counted, so the bar reaches 100; casting to
                    // double avoids integer division, e.g. 3 of 12 files gives 3/12*100 = 25.
                    counter++;
                    int progressPercentage = (int)((double)counter / totalFiles * 100);
                    progressBar1.Invoke(new Action(() => progressBar1.Value = progressPercentage));
                }
            });
            // After the await the code is back on the UI thread, so the controls below are set
            // directly.
            System.IO.Directory.Delete(System.IO.Path.Combine(athermoBaseLocation, "data"), true);
            string registryKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AthermoBase";
            // Usuń klucz rejestru
            DeleteRegistryKey(registryKeyName);
            progressBar1.Visible = false;
            button2.Enabled = true;
            button2.Text = "Finish";
            label1.Text = "Successfully uninstalled!";
            odinstalowano = 1;

        }


        static void DeleteRegistryKey(string registryKeyName)
        {
            try
            {
                // Otwórz klucz rejestru
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyName, true))
                {
                    // OpenSubKey returns null when the key is absent; that case and any exception
                    // are reported in a message box instead of being thrown.
                    if (key != null)
                    {
                        // Usuń klucz rejestru
                        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(registryKeyName);
                    }
                    else
                    {
                        // Obsłuż błąd, jeśli klucz rejestru nie istnieje
                        MessageBox.Show("Error: Error find Installation File");
                    }
                }
            }
            catch (Exception ex)
            {
                // Obsłuż inne błędy
                MessageBox.Show("Error: " + ex.Message);
            }

        }

        /// <summary>
        /// Copies InstallLocation and UninstallString from the WOW6432Node entry, if present, into
        /// a fresh entry under Software, along with the version and byte size of AthermoBase.exe.
        /// </summary>
        private void UpdateRegistryKey()
        {
            // Nazwa klucza rejestru
            string displayName = "AthermoBase";
            string installLocation = null;
            string uninstallString = null;

            // Ścieżka do klucza rejestru
            string registryKeyName = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\AthermoBase";

            // Otwórz klucz rejestru
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyName))
            {
                if (key != null)
                {
                    // Pobierz wartości z klucza
                    var installLocationValue = key.GetValue("InstallLocation");
                    if (installLocationValue != null)
                    {
                        installLocation = installLocationValue.ToString();
                    }

                    var uninstallStringValue = key.GetValue("UninstallString");
                    if (uninstallStringValue != null)
                    {
                        uninstallString = uninstallStringValue.ToString();
                    }
                }
            }
            
            // Ustawienia klucza rejestru
            try
            {
                var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo("AthermoBase.exe");
                // Convert.ToUInt32 below throws for a file above the DWORD range, and like any
                // other failure here it ends up in the catch.
                long estimatedSize = new System.IO.FileInfo("AthermoBase.exe").Length;

                // Otwórz kontroler rejestru
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true))
                {
                    if (key != null)
                    {
                        // Ustaw wartości klucza rejestru
                        using (Microsoft.Win32.RegistryKey subKey = key.CreateSubKey($@"Microsoft\Windows\CurrentVersion\Uninstall\{displayName}"))
                        {
                            subKey.SetValue("DisplayName", displayName);
                            subKey.SetValue("DisplayVersion", versionInfo.FileVersion);
                            subKey.SetValue("InstallLocation", installLocation);
                            subKey.SetValue("UninstallString", uninstallString);
                            subKey.SetValue("Publisher", "App_Publisher");
                            subKey.SetValue("DisplayIcon", "AthermoBase.exe");
                            subKey.SetValue("EstimatedSize", Convert.ToUInt32(estimatedSize), Microsoft.Win32.RegistryValueKind.DWord);
                            subKey.SetValue("Comments", "AthermoBase Games Launcher by App_Publisher");
                            subKey.SetValue("HelpLink", "https://apphub.example/AplicationHUB");
                            subKey.SetValue("ActualizationTime", DateTime.Now.ToString("G"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Obsłuż wyjątki, jeśli coś pójdzie nie tak
                MessageBox.Show("Critical Error: " + ex.Message);
            }
        }

        private void DownloadFile()
        {
            label1.Text = "Downloading application boot files";
            progressBar1.Visible = true;
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.MarqueeAnimationSpeed = 100;
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownFileCompleted);
            // Completion is reported through DownFileCompleted, which continues the update only
            // when no error occurred.
            webClient.DownloadFileAsync(new Uri(System.Configuration.ConfigurationManager.AppSettings["UpdateUrl"]), System.IO.Path.Combine("data", "AthermoBase.tmp"));
        }
        private void DownFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("Error: " + e.Error.Message);
                // A failed download exits without touching any existing files.
                Application.Exit();
                return;
            }
            DeleteFilesandActualizate();
        }

        private async void DeleteFilesandActualizate()
        {
            progressBar1.Style = ProgressBarStyle.Blocks;
            listBox1.Visible = true;
            progressBar1.Visible = true;
            // Waits two seconds before enumerating and deleting files.
            await Task.Delay(2000);
            string appDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            var directory = new System.IO.DirectoryInfo(appDirectory);
            var totalFiles = directory.GetFiles("*", System.IO.SearchOption.AllDirectories).Length;
            var counter = 0;
            await Task.Run(() =>
            {
                foreach (var file in directory.GetFiles("*", System.IO.SearchOption.AllDirectories))
                {
                    // Sprawdzanie, czy nazwa pliku znajduje się na liście do wykluczenia
                    if (!excludedFiles.Contains(file.Name))
                    {
                        listBox1.Invoke(new Action(() => listBox1.Items.Add($"{DateTime.Now.ToString()} - Deleting: {file.Name}")));
                        file.Delete();
                    }
                    else
                    {
                        listBox1.Invoke(new Action(() => listBox1.Items.Add($"{DateTime.Now.ToString()} - Skipping: {file.Name} (excluded)")));
                    }

                    counter++;
                    int progressPercentage = (int)((double)counter / totalFiles * 100);
                    progressBar1.Invoke(new Action(() => progressBar1.Value = progressPercentage));
                }
                // Extraction happens only after the deletion pass, inside the same background
                // task, so the copy step below sees the unpacked AplicationHUB-main folder.
                ZipFile.ExtractToDirectory(System.IO.Path.Combine("data", "AthermoBase.tmp"), "data");
                SkopiujPliki(System.IO.Path.Combine("data", "AplicationHUB-main"), System.IO.Path.GetDirectoryName(Application.ExecutablePath), "uninst.exe");

            });

            // Runs on the UI thread after the await, so rest can touch controls directly.
            rest();
        }
        /// <summary>
        /// Copies the whole tree under folderZrodlowy into folderDocelowy, overwriting existing
        /// files and skipping, at any depth, every file whose name equals plikDoPominiecia.
        /// </summary>
        private static void SkopiujPliki(string folderZrodlowy, string folderDocelowy, string plikDoPominiecia)
        {
            string[] wszystkiePliki = System.IO.Directory.GetFiles(folderZrodlowy, "*", System.IO.SearchOption.AllDirectories);

            foreach (string aktualnyPlik in wszystkiePliki)
            {
                string nazwaPliku = System.IO.Path.GetFileName(aktualnyPlik);

                // Pomija plik "uninst.exe" podczas kopiowania
                if (nazwaPliku != plikDoPominiecia)
                {
                    // Strips the source prefix and its separator, e.g.
                    // data\AplicationHUB-main\lib\a.dll becomes lib\a.dll under the target folder.
                    string docelowaSciezka = System.IO.Path.Combine(folderDocelowy, aktualnyPlik.Substring(folderZrodlowy.Length + 1));
                    // Creates missing subfolders so that File.Copy has a target directory.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(docelowaSciezka));
                    System.IO.File.Copy(aktualnyPlik, docelowaSciezka, true);
                }
            }
        }
        /// <summary>
        /// Registers the new version, removes the extracted folder and the downloaded archive, then
        /// launches the updated application and exits.
        /// </summary>
        private void rest()
        {
            UpdateRegistryKey();
            System.IO.Directory.Delete(System.IO.Path.Combine("data", "AplicationHUB-main"), true);
            System.IO.File.Delete(System.IO.Path.Combine("data", "AthermoBase.tmp"));
            progressBar1.Visible = false;
            System.Diagnostics.Process.Start("AthermoBase.exe");
            Application.Exit();
        }




        private void button1_Click(object sender, EventArgs e)
        {
            button1.Visible = false;
            // Cancel stays disabled during uninstall so the window cannot be closed mid-deletion;
            // Uninstall re-enables it as Finish.
            button2.Enabled = false;
            if (this.odinstaluj == 2)
            {
                Uninstall();
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // After a finished uninstall the exe's self-deletion is scheduled before exiting;
            // otherwise the button simply closes the application.
            if (odinstalowano == 1)
            {
                OdinstPoprawne();
            }
            Application.Exit();
        }

        /// <summary>
        /// The command waits five seconds before deleting this exe, giving the process time to
        /// exit, since Windows does not let a running executable's file be deleted.
        /// </summary>
        private void OdinstPoprawne()
        {
            // Polecenie do usunięcia bieżącego pliku exe
            System.Diagnostics.Process.Start("cmd.exe", $"/c timeout /t 5 & del \"{Application.ExecutablePath}\"");
        }
    }
}
