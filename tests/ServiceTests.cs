using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using launcherservice;
using Xunit;

namespace Tests
{
    // Needs the photo-host stand-in serving tests/photos (bash stubs/start). The tests of this
    // class run one at a time, so each may make its own fresh folder current.
    public class ServiceTests
    {
        static readonly string Served = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "photos");

        static string FreshFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "launcherDS-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "c:/Distripedidos/Fotos"));
            return dir;
        }

        static void InFreshFolder(Action<string> test)
        {
            string old = Environment.CurrentDirectory;
            string dir = FreshFolder();
            Environment.CurrentDirectory = dir;
            try
            {
                test(dir);
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }

        [Fact]
        public void ConstructionDownloadsMissingAndEmptyPhotosOnly()
        {
            InFreshFolder(dir =>
            {
                string fotos = Path.Combine(dir, "c:/Distripedidos/Fotos");
                File.WriteAllBytes(Path.Combine(fotos, "AZUL.PNG"), new byte[0]);
                File.WriteAllText(Path.Combine(fotos, "ROJO.PNG"), "otra");

                new launcherDS();

                Assert.Equal(File.ReadAllBytes(Path.Combine(Served, "VERDE.PNG")), File.ReadAllBytes(Path.Combine(fotos, "VERDE.PNG")));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Served, "FotosMarcas/AZUL.PNG")), File.ReadAllBytes(Path.Combine(fotos, "AZUL.PNG")));
                Assert.Equal("otra", File.ReadAllText(Path.Combine(fotos, "ROJO.PNG")));
            });
        }

        [Fact]
        public void ConectadoWhenGoogleResolves()
        {
            InFreshFolder(dir => Assert.True(new launcherDS().Conectado()));
        }

        [Fact]
        public void ServiceHostRunsTicksAndStopsOnSigterm()
        {
            string dir = FreshFolder();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcherservice.exe");
            Process host = Process.Start(new ProcessStartInfo("mono-service",
                "--no-daemon -d:\"" + dir + "\" -l:\"" + Path.Combine(dir, "lock") + "\" \"" + exe + "\"") { UseShellExecute = false });
            string log = Path.Combine(dir, @"c:\log1.txt");
            try
            {
                for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllLines(log).Length >= 2); i++)
                {
                    Thread.Sleep(200);
                }
            }
            finally
            {
                Process.Start("kill", host.Id.ToString()).WaitForExit();
            }
            Assert.True(host.WaitForExit(10000));
            Assert.Equal(0, host.ExitCode);
            string[] lines = File.ReadAllLines(log);
            Assert.True(lines.Length >= 2);
            Assert.All(lines, line => Assert.EndsWith("Tarea Ejecutada", line));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Served, "ROJO.PNG")), File.ReadAllBytes(Path.Combine(dir, "c:/Distripedidos/Fotos/ROJO.PNG")));
        }
    }
}
