/*
 * Runs the updater end to end in a fresh temporary folder, using a shell script as the new
 * launcher so that its start can be seen through the marker file it writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Updater.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void ReplacesLauncherWithDownloadedOneAndStartsIt()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string marker = Path.Combine(folder, "started");
            string newLauncherPath = Path.Combine(folder, "ObneDorNew.exe");
            string launcherPath = Path.Combine(folder, "ValleBex.exe");
            File.WriteAllText(newLauncherPath, $"#!/bin/sh\necho started > '{marker}'\n");
            // The script is run directly rather than through the shell, so it needs execute
            // permission to be started.
            File.SetUnixFileMode(newLauncherPath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            File.WriteAllText(launcherPath, "old launcher");

            Program.Main(new[] { newLauncherPath, launcherPath });

            Assert.Equal(File.ReadAllBytes(newLauncherPath), File.ReadAllBytes(launcherPath));
            // Main does not wait for the started process, so the test polls for the marker for up
            // to ten seconds.
            var waited = Stopwatch.StartNew();
            while (!File.Exists(marker) && waited.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(50);
            }
            Assert.True(File.Exists(marker), "обновленный лаунчер не был запущен");
        }
    }
}
