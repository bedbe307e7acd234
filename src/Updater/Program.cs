/*
 * Copies the downloaded launcher over the installed one, retrying while the installed file is
 * still locked, then starts the replaced launcher.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Updater
{
    public static class Program
    {
        private const int MAX_RETRIES = 10;

        // Вызывается лаунчером: Updater.exe "<скачанный лаунчер>" "<путь к лаунчеру>"
        public static void Main(string[] args)
        {
            // Both arguments are required; fewer than two throws IndexOutOfRangeException.
            string newLauncherPath = args[0];
            string launcherPath = args[1];

            // Лаунчер завершается сразу после запуска Updater, ждем пока его файл освободится
            int retryCount = 0;
            while (true)
            {
                try
                {
                    File.Copy(newLauncherPath, launcherPath, true);
                    break;
                }
                catch (IOException)
                {
                    retryCount++;
                    // On the tenth consecutive IOException the exception is rethrown, so the loop
                    // waits about nine seconds in total before failing.
                    if (retryCount == MAX_RETRIES)
                        throw;
                    Thread.Sleep(1000);
                }
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = launcherPath,
                UseShellExecute = false
            });
        }
    }
}
