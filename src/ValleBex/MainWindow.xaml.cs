/*
 * A game launcher window: the constructor exits at once unless Updater.exe sits beside the
 * launcher, then shows the remote version and polls server status every minute. One button works
 * as a state machine keyed on its label text. "ПРОВЕРИТЬ" (check) runs CheckForUpdates, which
 * either hands a newer launcher to Updater.exe and exits or lists the game files to fetch;
 * DownloadAndInstallUpdate then streams those files and records the versions in a local JSON file.
 * "ИГРАТЬ" (play) starts the game, and "ЗАКРЫТЬ" (close) kills it. The version manifest at
 * UPDATE_URL is downloaded separately by GetVersion, CheckForUpdates, DownloadAndInstallUpdate and
 * FetchServerData, and only the last one caches it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ValleBex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One HttpClient serves every request in the window; it is static, so all instances reuse
        /// it.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Fallback version for when the manifest can't be read, and the default written into new
        /// or unreadable local version records.
        /// </summary>
        private const string VERSION = "1.0.0";
        private const string UPDATE_URL = "https://updates.example/version.json";
        /// <summary>
        /// Runs FetchServerData once a minute on the UI thread; it is started in the constructor
        /// and never stopped.
        /// </summary>
        private DispatcherTimer onlineUpdateTimer;
        /// <summary>
        /// Manifest cached by FetchServerData after its first successful download and reused on
        /// every later tick, so the server URLs in it are read only once per run.
        /// </summary>
        private VersionInfo currentVersionInfo;
        /// <summary>
        /// Connect strings from the last server poll; a failed poll sets both to null, and the copy
        /// handlers then report that the address is unavailable.
        /// </summary>
        private string mainServerConnect;
        private string combatServerConnect;
        /// <summary>
        /// Set when the launcher starts the game; the close action finds game processes by name and
        /// does not use this field.
        /// </summary>
        private Process gameProcess;

        /// <summary>
        /// Bound through DataContext = this; GetVersion sets it to the manifest game version with a
        /// "v" prefix, or to the constant on failure.
        /// </summary>
        public string Version { get; private set; }

        public MainWindow()
        {
            // This check runs before InitializeComponent, so a missing updater shows its message
            // and ends the process before any window is built.
            string updaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");
            if (!File.Exists(updaterPath))
            {
                MessageBox.Show("Не найден файл Updater.exe. Пожалуйста, убедитесь что он находится в той же папке, что и лаунчер.");
                Environment.Exit(0);
                return;
            }

            InitializeComponent();
            // Setting the data context to the window itself lets XAML bindings such as Version
            // resolve against these properties.
            DataContext = this;
            // GetVersion is async void, so the constructor goes on at its first await and the
            // version label is filled in later.
            GetVersion();

            // The click handler branches on this text; starting in the check state forces an
            // update check before the first launch.
            TextBlock_StartGame.Text = "ПРОВЕРИТЬ";
            Button_StartGame.IsEnabled = true;
            OnlineLabel.Text = "";
            CombatOnlineLabel.Text = "";

            // Setup timer for online updates
            onlineUpdateTimer = new DispatcherTimer();
            onlineUpdateTimer.Interval = TimeSpan.FromMinutes(1);
            onlineUpdateTimer.Tick += async (s, e) => await FetchServerData();
            onlineUpdateTimer.Start();

            // Initial fetch
            FetchServerData();
        }

        /// <summary>
        /// Shows "v&lt;game&gt; | v&lt;launcher&gt;" from the manifest, using the constant for the
        /// second half when the manifest has no launcher entry. On any failure both halves show the
        /// constant, for example "v1.0.0 | v1.0.0".
        /// </summary>
        private async void GetVersion()
        {
            try
            {
                string response = await client.GetStringAsync(UPDATE_URL);
                VersionInfo versionInfo = JsonConvert.DeserializeObject<VersionInfo>(response);
                Version = $"v{versionInfo.version}";
                VersionLabel.Text = $"v{versionInfo.version} | v{versionInfo.launcher?.version ?? VERSION}";
            }
            catch (Exception)
            {
                Version = $"v{VERSION}";
                VersionLabel.Text = $"v{VERSION} | v{VERSION}";
            }
        }

        /// <summary>
        /// Reads MonoBleedingEdge/version.txt under the working directory, which is not necessarily
        /// the exe folder. A missing file is created with defaults; a JSON file is parsed;
        /// malformed JSON is overwritten with defaults. Plain text is taken as the game version and
        /// rewritten as JSON. An IO failure shows a message and returns defaults without writing.
        /// </summary>
        private LocalVersion ReadLocalVersions()
        {
            try
            {
                string versionFile = Path.Combine(Environment.CurrentDirectory, "MonoBleedingEdge", "version.txt");
                string versionFileDir = Path.GetDirectoryName(versionFile);

                // Creates MonoBleedingEdge when needed so that the writes below don't fail on a
                // fresh install.
                if (!string.IsNullOrEmpty(versionFileDir) && !Directory.Exists(versionFileDir))
                {
                    Directory.CreateDirectory(versionFileDir);
                }

                if (!File.Exists(versionFile))
                {
                    var newVersions = new LocalVersion
                    {
                        GameVersion = VERSION,
                        LauncherVersion = VERSION
                    };
                    string json = JsonConvert.SerializeObject(newVersions, Formatting.Indented);
                    File.WriteAllText(versionFile, json);
                    return newVersions;
                }

                string content = File.ReadAllText(versionFile).Trim();

                // Only a leading "{" marks the file as JSON. A file holding just "1.2.3" becomes
                // GameVersion "1.2.3" with LauncherVersion set to the constant, and is saved back
                // as JSON.
                if (content.StartsWith("{"))
                {
                    try
                    {
                        var versions = JsonConvert.DeserializeObject<LocalVersion>(content);
                        // Guards against deserialization returning null, so callers always get an
                        // object.
                        if (versions == null)
                        {
                            versions = new LocalVersion { GameVersion = VERSION, LauncherVersion = VERSION };
                        }
                        return versions;
                    }
                    catch
                    {
                        // Replacing bad JSON with defaults on disk makes the next read succeed.
                        // The game version becomes the constant, so a different manifest version
                        // then lists every file for download.
                        var newVersions = new LocalVersion { GameVersion = VERSION, LauncherVersion = VERSION };
                        string json = JsonConvert.SerializeObject(newVersions, Formatting.Indented);
                        File.WriteAllText(versionFile, json);
                        return newVersions;
                    }
                }
                else
                {
                    var versions = new LocalVersion { GameVersion = content, LauncherVersion = VERSION };
                    string json = JsonConvert.SerializeObject(versions, Formatting.Indented);
                    File.WriteAllText(versionFile, json);
                    return versions;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка при работе с файлом версии: {ex.Message}");
                return new LocalVersion { GameVersion = VERSION, LauncherVersion = VERSION };
            }
        }

        /// <summary>
        /// Read-modify-write: a null argument leaves that field as ReadLocalVersions returned it.
        /// That read may itself create or migrate the file before this write replaces it.
        /// </summary>
        private void UpdateLocalVersions(string gameVersion = null, string launcherVersion = null)
        {
            try
            {
                string versionFile = Path.Combine(Environment.CurrentDirectory, "MonoBleedingEdge", "version.txt");
                var versions = ReadLocalVersions();

                if (gameVersion != null)
                {
                    versions.GameVersion = gameVersion;
                }
                if (launcherVersion != null)
                {
                    versions.LauncherVersion = launcherVersion;
                }

                string json = JsonConvert.SerializeObject(versions, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(versionFile, json);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка при обновлении версии: {ex.Message}");
            }
        }

        /// <summary>
        /// Buffers the whole response in memory and then writes it, which suits the single launcher
        /// binary it is used for. Any failure is rethrown as a plain Exception whose message
        /// carries the URL, so the original exception type is lost to callers.
        /// </summary>
        private async Task DownloadFileAsync(string url, string destinationPath)
        {
            try
            {
                Console.WriteLine($"Скачивание файла: {url}");

                byte[] fileBytes = await client.GetByteArrayAsync(url);

                // Creates the destination folder, the temp directory in the only caller, before
                // opening the file.
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

                using (FileStream fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    await fileStream.WriteAsync(fileBytes, 0, fileBytes.Length);
                }

                Console.WriteLine($"Файл сохранен: {destinationPath}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Ошибка скачивания {url}: {ex.Message}");
            }
        }

        /// <summary>
        /// Downloads the manifest again and, when the recorded game version differs and is not
        /// empty, deletes each listed file first. It then streams every file to its path while
        /// showing progress, and finally records the manifest versions. Any exception hides the
        /// progress panel and restores the check label so the user can retry.
        /// </summary>
        private async Task DownloadAndInstallUpdate(List<UpdateFileInfo> filesToDownload)
        {
            try
            {
                UpdateInfo.Visibility = Visibility.Visible;
                string versionJson = await client.GetStringAsync(UPDATE_URL);
                VersionInfo versionInfo = JsonConvert.DeserializeObject<VersionInfo>(versionJson);
                
                var localVersions = ReadLocalVersions();
                // Old files are deleted only on a version change; on a matching version the list
                // holds only files that are missing anyway.
                if (localVersions.GameVersion != versionInfo.version && !string.IsNullOrEmpty(localVersions.GameVersion))
                {
                    foreach (var fileInfo in filesToDownload)
                    {
                        try
                        {
                            if (File.Exists(fileInfo.path))
                            {
                                File.Delete(fileInfo.path);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show($"Не удалось удалить старый файл {fileInfo.path}: {ex.Message}");
                        }
                    }
                }

                long totalBytes = 0;
                var startTime = DateTime.Now;
                var lastUpdate = startTime;
                long lastBytes = 0;

                foreach (var fileInfo in filesToDownload)
                {
                    try
                    {
                        string directory = Path.GetDirectoryName(fileInfo.path);
                        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        // ResponseHeadersRead returns as soon as the headers arrive, so the body
                        // is read in 8 KB chunks rather than buffered whole.
                        using (var response = await client.GetAsync(fileInfo.url, HttpCompletionOption.ResponseHeadersRead))
                        {
                            // A non-success status throws here, before any file is created, and
                            // goes to the per-file catch.
                            response.EnsureSuccessStatusCode();
                            long totalBytesForFile = response.Content.Headers.ContentLength ?? 0;
                            totalBytes += totalBytesForFile;

                            int retryCount = 0;
                            const int maxRetries = 3;

                            // Up to three attempts, one second apart; the third IOException
                            // propagates. Each attempt reopens the target with FileMode.Create,
                            // which truncates any partial data from the attempt before.
                            while (retryCount < maxRetries)
                            {
                                try
                                {
                                    using (var stream = await response.Content.ReadAsStreamAsync())
                                    {
                                        using (var fileStream = new FileStream(fileInfo.path, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                                        {
                                            byte[] buffer = new byte[8192];
                                            int bytesRead;
                                            long totalBytesRead = 0;
                                            // lastBytes is reset for each file and attempt,
                                            // because totalBytesRead restarts at zero; lastUpdate
                                            // carries over across files.
                                            lastBytes = 0;

                                            while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                            {
                                                await fileStream.WriteAsync(buffer, 0, bytesRead);
                                                totalBytesRead += bytesRead;

                                                var currentTime = DateTime.Now;
                                                // Progress is reported at most every 100 ms. Speed
                                                // is bytes since the last report divided by seconds
                                                // since then: 524288 bytes in 0.25 s gives 2097152
                                                // B/s, above 1 MiB, shown as "2.00 MB/s"; 51200
                                                // bytes in 0.1 s gives 512000 B/s, shown as "500.00
                                                // KB/s".
                                                if ((currentTime - lastUpdate).TotalMilliseconds >= 100)
                                                {
                                                    double speed = (totalBytesRead - lastBytes) / (currentTime - lastUpdate).TotalSeconds;
                                                    string speedText = speed > 1024 * 1024 ?
                                                        $"{speed / (1024 * 1024):F2} MB/s" :
                                                        $"{speed / 1024:F2} KB/s";

                                                    // The size label counts only the current file and
                                                    // starts again from zero with each file.
                                                    double totalMB = totalBytesRead / (1024.0 * 1024.0);

                                                    // Invoke runs the delegate on the UI thread,
                                                    // directly when already on it and by marshalling
                                                    // when not, and waits for it to finish.
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        DownloadSpeed.Text = speedText;
                                                        DownloadSize.Text = $"{totalMB:F2} MB";
                                                    });

                                                    lastUpdate = currentTime;
                                                    lastBytes = totalBytesRead;
                                                }
                                            }
                                        }
                                    }
                                    // Leaves the retry loop only after the whole stream has been
                                    // copied without an IOException.
                                    break;
                                }
                                catch (IOException)
                                {
                                    retryCount++;
                                    if (retryCount == maxRetries)
                                        throw;
                                    await Task.Delay(1000);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // After showing this message the exception is rethrown, so the outer catch
                        // shows a second message and resets the button.
                        MessageBox.Show($"Ошибка при обновлении файла {fileInfo.path}: {ex.Message}\nПопробуйте закрыть игру и все связанные процессы.");
                        throw;
                    }
                }

                // Versions are written only when at least one file was fetched, so an empty list
                // leaves the local record as it was.
                if (filesToDownload.Count > 0)
                {
                    UpdateLocalVersions(versionInfo.version, versionInfo.launcher?.version ?? VERSION);
                }

                // On success the label reads "ГОТОВО!" (done) for one second, then the button
                // comes back in the play state.
                TextBlock_Update.Text = "ГОТОВО!";
                await Task.Delay(1000);
                UpdateInfo.Visibility = Visibility.Hidden;
                Button_StartGame.Visibility = Visibility.Visible;
                Button_StartGame.IsEnabled = true;
                TextBlock_StartGame.Text = "ИГРАТЬ";
            }
            catch (Exception ex)
            {
                UpdateInfo.Visibility = Visibility.Hidden;
                Button_StartGame.Visibility = Visibility.Visible;
                Button_StartGame.IsEnabled = true;
                TextBlock_StartGame.Text = "ПРОВЕРИТЬ";
                MessageBox.Show($"Ошибка при установке обновления: {ex.Message}\nПопробуйте закрыть игру и все связанные процессы.");
            }
        }

        /// <summary>
        /// The launcher comes first. If the manifest's launcher version differs from the local one,
        /// the new exe is downloaded to the temp folder and the new version is recorded.
        /// Updater.exe is then started with the quoted temp path and current exe path, and the
        /// process exits. Otherwise, a game version mismatch lists every manifest file, and a
        /// matching version lists only files missing on disk. For example, local "1.0.0" against
        /// manifest "1.0.1" with three files returns all three; equal versions with one file
        /// missing return that file and false.
        /// </summary>
        private async Task<(bool needsUpdate, List<UpdateFileInfo> filesToDownload)> CheckForUpdates()
        {
            try
            {
                TextBlock_StartGame.Text = "ПРОВЕРКА...";
                var localVersions = ReadLocalVersions();

                string response = await client.GetStringAsync(UPDATE_URL);
                VersionInfo versionInfo = JsonConvert.DeserializeObject<VersionInfo>(response);

                var filesToDownload = new List<UpdateFileInfo>();

                if (versionInfo.launcher != null && versionInfo.launcher.version != localVersions.LauncherVersion)
                {
                    string tempPath = Path.Combine(Path.GetTempPath(), "ObneDorNew.exe");
                    await DownloadFileAsync(versionInfo.launcher.url, tempPath);
                    // The launcher version is recorded before the handoff, so the next check
                    // compares the manifest against the new value even if the updater never runs.
                    UpdateLocalVersions(launcherVersion: versionInfo.launcher.version);

                    string currentExePath = Process.GetCurrentProcess().MainModule.FileName;
                    string updaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");

                    if (!File.Exists(updaterPath))
                    {
                        throw new FileNotFoundException("Не найден файл Updater.exe. Пожалуйста, убедитесь что он находится в той же папке, что и лаунчер.");
                    }

                    var startInfo = new ProcessStartInfo
                    {
                        FileName = updaterPath,
                        Arguments = $"\"{tempPath}\" \"{currentExePath}\"",
                        UseShellExecute = false
                    };
                    Process.Start(startInfo);
                    // Exit ends the process here; the return after it is never reached.
                    Environment.Exit(0);
                    return (false, filesToDownload);
                }

                bool needUpdate = localVersions.GameVersion != versionInfo.version;
                foreach (var fileInfo in versionInfo.files)
                {
                    // File.Exists resolves relative manifest paths against the working directory,
                    // the same base the download later writes to.
                    if (needUpdate || !File.Exists(fileInfo.path))
                    {
                        filesToDownload.Add(fileInfo);
                    }
                }

                TextBlock_StartGame.Text = "ИГРАТЬ";
                return (needUpdate, filesToDownload);
            }
            catch (Exception ex)
            {
                // On failure an empty list and false come back and the label returns to check, so
                // the click handler skips the download.
                MessageBox.Show($"Ошибка при проверке обновлений: {ex.Message}");
                TextBlock_StartGame.Text = "ПРОВЕРИТЬ";
                return (false, new List<UpdateFileInfo>());
            }
        }

        /// <summary>
        /// Hover on the start button turns its text light gray; MouseLeave sets it back to white.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender == Button_StartGame)
                TextBlock_StartGame.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender == Button_StartGame)
                TextBlock_StartGame.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
        }

        /// <summary>
        /// Dragging this rectangle moves the window. DragMove needs the left button held down,
        /// hence the button test.
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Ellipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ends the process at once; no window closing events run.
            Environment.Exit(0);
        }

        private void Line_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Branches on the label: "ЗАКРЫТЬ" kills game processes, "ПРОВЕРИТЬ" checks and downloads,
        /// and any other text, in practice "ИГРАТЬ", launches ObneDor.exe from the working
        /// directory if it exists. The button is disabled at entry so a second click can't start
        /// the same work again.
        /// </summary>
        private async void Button_StartGame_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button_StartGame.IsEnabled = false;
                if (TextBlock_StartGame.Text == "ЗАКРЫТЬ")
                {
                    try
                    {
                        // Matches by process name, so every running ObneDor process is killed,
                        // including ones the launcher did not start.
                        var processes = Process.GetProcessesByName("ObneDor");
                        foreach (var process in processes)
                        {
                            process.Kill();
                        }
                        TextBlock_StartGame.Text = "ИГРАТЬ";
                        Button_StartGame.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Не удалось закрыть игру: {ex.Message}");
                        Button_StartGame.IsEnabled = true;
                    }
                }
                else if (TextBlock_StartGame.Text == "ПРОВЕРИТЬ")
                {
                    TextBlock_StartGame.Text = "ПРОВЕРКА...";

                    var (needsUpdate, filesToDownload) = await CheckForUpdates();
                    // Downloading starts when the version changed or any file is missing; the
                    // button is hidden while the progress panel shows.
                    if (needsUpdate || filesToDownload.Count > 0)
                    {
                        Button_StartGame.Visibility = Visibility.Hidden;
                        UpdateInfo.Visibility = Visibility.Visible;
                        await DownloadAndInstallUpdate(filesToDownload);
                    }

                    Button_StartGame.IsEnabled = true;
                    // A failed check or download leaves the check label in place so the user can
                    // retry; otherwise it becomes play.
                    if (TextBlock_StartGame.Text != "ПРОВЕРИТЬ")
                        TextBlock_StartGame.Text = "ИГРАТЬ";
                }
                else if (File.Exists(Path.Combine(Environment.CurrentDirectory, "ObneDor.exe")))
                {
                    // The game is started with the screen selector argument.
                    string arguments = "-show-screen-selector";

                    gameProcess = new Process
                    {
                        StartInfo =
                        {
                            Arguments = arguments,
                            FileName = Path.Combine(Environment.CurrentDirectory, "ObneDor.exe")
                        }
                    };
                    gameProcess.Start();
                    Button_StartGame.IsEnabled = true;
                    // The label stays on close until clicked, even if the game exits by itself.
                    TextBlock_StartGame.Text = "ЗАКРЫТЬ";
                }
                else
                {
                    MessageBox.Show("Файл запуска игры отсутствует");
                    Button_StartGame.IsEnabled = true;
                    TextBlock_StartGame.Text = "ПРОВЕРИТЬ";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Произошла ошибка: " + ex.Message);
                Button_StartGame.IsEnabled = true;
                TextBlock_StartGame.Text = "ПРОВЕРИТЬ";
            }
        }
        /// <summary>
        /// The link handlers each pass a fixed URL to Process.Start; this handler and the Telegram
        /// one use the same URL.
        /// </summary>
        private void Discord_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://chat.example/invite/community");
        }

        private void VK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://social.example/community");
        }

        private void Shop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://shop.example/");
        }

        private void Telegram_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://chat.example/invite/community");
        }
        /// <summary>
        /// Each enter gives the border a new brush and animates it over 200 ms to gray with alpha
        /// 68. The animation has no From value, so it starts from the brush's current color.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            var border = sender as System.Windows.Controls.Border;
            if (border != null)
            {
                var colorAnimation = new ColorAnimation(
                    System.Windows.Media.Color.FromArgb(68, 102, 102, 102),
                    TimeSpan.FromMilliseconds(200)
                );
                var solidColorBrush = new System.Windows.Media.SolidColorBrush();
                border.Background = solidColorBrush;
                solidColorBrush.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, colorAnimation);
            }
        }

        /// <summary>
        /// Leave reuses the brush set on enter and fades it to transparent. The cast expects that
        /// brush, which Border_MouseEnter always installs first.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            var border = sender as System.Windows.Controls.Border;
            if (border != null)
            {
                var colorAnimation = new ColorAnimation(
                    System.Windows.Media.Colors.Transparent,
                    TimeSpan.FromMilliseconds(200)
                );
                var solidColorBrush = (System.Windows.Media.SolidColorBrush)border.Background;
                solidColorBrush.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, colorAnimation);
            }
        }

        /// <summary>
        /// Slides the notice from a top margin of -40 to 10 over 0.3 s, holds it for 2 s, slides it
        /// back, and hides it after the 300 ms exit animation.
        /// </summary>
        private async Task ShowCopyNotification()
        {
            CopyNotification.Visibility = Visibility.Visible;
            var animation = new ThicknessAnimation
            {
                From = new Thickness(0, -40, 0, 0),
                To = new Thickness(0, 10, 0, 0),
                Duration = TimeSpan.FromSeconds(0.3),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            CopyNotification.BeginAnimation(FrameworkElement.MarginProperty, animation);

            await Task.Delay(2000);

            animation = new ThicknessAnimation
            {
                From = new Thickness(0, 10, 0, 0),
                To = new Thickness(0, -40, 0, 0),
                Duration = TimeSpan.FromSeconds(0.3),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            CopyNotification.BeginAnimation(FrameworkElement.MarginProperty, animation);

            await Task.Delay(300);

            CopyNotification.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Copies "connect " followed by the main server's address from the last poll; before the
        /// first successful poll, or after a failed one, it shows an unavailable message instead.
        /// </summary>
        private async void CopyMainIP_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(mainServerConnect))
                {
                    Clipboard.SetText($"connect {mainServerConnect}");
                    await ShowCopyNotification();
                }
                else
                {
                    MessageBox.Show("IP сервера недоступен");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка при копировании: {ex.Message}");
            }
        }

        /// <summary>
        /// Same as the main copy handler, but reads combatServerConnect.
        /// </summary>
        private async void CopyCombatIP_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(combatServerConnect))
                {
                    Clipboard.SetText($"connect {combatServerConnect}");
                    await ShowCopyNotification();
                }
                else
                {
                    MessageBox.Show("IP сервера недоступен");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка при копировании: {ex.Message}");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Caches the manifest, then for the "main" and "combat" keys of its servers map requests
        /// the URL and reads the response field of the JSON. Status true shows "numplayers из
        /// maxplayers" (из meaning "of"); false shows "Выключен" (off). Any exception marks both
        /// servers off and clears both addresses, even if the main server succeeded.
        /// </summary>
        private async Task FetchServerData()
        {
            try
            {
                // If this download fails, the cache stays null and the next tick tries again.
                if (currentVersionInfo == null)
                {
                    var initialResponse = await client.GetStringAsync(UPDATE_URL);
                    currentVersionInfo = JsonConvert.DeserializeObject<VersionInfo>(initialResponse);
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ServerNameLabel.Text = "MAIN";
                    CombatServerNameLabel.Text = "COMBAT";
                });

                // A missing servers map or key skips that server, and its label keeps its previous
                // text.
                if (currentVersionInfo.servers?.ContainsKey("main") ?? false)
                {
                    var mainResponse = await client.GetAsync(currentVersionInfo.servers["main"]);
                    mainResponse.EnsureSuccessStatusCode();
                    string mainJsonResponse = await mainResponse.Content.ReadAsStringAsync();
                    var mainServerInfo = JsonConvert.DeserializeObject<ApiResponse>(mainJsonResponse).response;
                    
                    mainServerConnect = mainServerInfo.connect;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnlineLabel.Text = mainServerInfo.status ? 
                            $"{mainServerInfo.numplayers} из {mainServerInfo.maxplayers}" : 
                            "Выключен";
                    });
                }

                if (currentVersionInfo.servers?.ContainsKey("combat") ?? false)
                {
                    var combatResponse = await client.GetAsync(currentVersionInfo.servers["combat"]);
                    combatResponse.EnsureSuccessStatusCode();
                    string combatJsonResponse = await combatResponse.Content.ReadAsStringAsync();
                    var combatServerInfo = JsonConvert.DeserializeObject<ApiResponse>(combatJsonResponse).response;
                    
                    combatServerConnect = combatServerInfo.connect;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CombatOnlineLabel.Text = combatServerInfo.status ? 
                            $"{combatServerInfo.numplayers} из {combatServerInfo.maxplayers}" : 
                            "Выключен";
                    });
                }
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnlineLabel.Text = "Выключен";
                    CombatOnlineLabel.Text = "Выключен";
                });
                mainServerConnect = null;
                combatServerConnect = null;
            }
        }
    }
}
