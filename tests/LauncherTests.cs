/*
 * Runs the built launcher twice under mono, each run having to exit with code 0, then checks that
 * exactly one new Lupa process results and ends every one started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // Needs the Lupa stand-in installed at /Lupa/Lupa.exe (bash stubs/start).
    public class LauncherTests
    {
        [Fact]
        public void StartsLupaOnceWhenRunTwice()
        {
            // Ids already present are excluded later, so a Lupa running beforehand is neither
            // counted nor killed.
            var before = Process.GetProcessesByName("Lupa").Select(p => p.Id).ToList();
            string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "chequearyabrirlupa.exe");
            for (int i = 0; i < 2; i++)
            {
                Process run = Process.Start(new ProcessStartInfo("mono", "\"" + launcher + "\"") { UseShellExecute = false });
                run.WaitForExit();
                Assert.Equal(0, run.ExitCode);
            }
            var started = Process.GetProcessesByName("Lupa").Where(p => !before.Contains(p.Id)).ToList();
            foreach (Process p in started)
            {
                // Killing before the count assertion keeps extra Lupa processes from outliving a
                // failed test.
                p.Kill();
                p.WaitForExit();
            }
            Assert.Single(started);
        }
    }
}
