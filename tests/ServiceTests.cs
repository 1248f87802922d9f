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

        // Conectado is checked here too: each service built starts a background pass, and this
        // test is the only one that builds one in this process.
        [Fact]
        public void ConstructionDownloadsMissingAndEmptyPhotosOnlyAndConectado()
        {
            InFreshFolder(dir =>
            {
                string fotos = Path.Combine(dir, "c:/Distripedidos/Fotos");
                File.WriteAllBytes(Path.Combine(fotos, "AZUL.PNG"), new byte[0]);
                File.WriteAllText(Path.Combine(fotos, "ROJO.PNG"), "otra");

                launcherDS service = new launcherDS();

                // The first pass runs in the background, so building the service does not wait
                // for it; VERDE.PNG comes last in the sorted listing of its second folder, so once
                // it is in place the pass is over.
                string verde = Path.Combine(fotos, "VERDE.PNG");
                Assert.False(File.Exists(verde));
                Assert.True(service.Conectado());
                for (int i = 0; i < 100 && !(File.Exists(verde) && new FileInfo(verde).Length > 0); i++)
                {
                    Thread.Sleep(200);
                }
                Assert.Equal(File.ReadAllBytes(Path.Combine(Served, "VERDE.PNG")), File.ReadAllBytes(Path.Combine(fotos, "VERDE.PNG")));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Served, "FotosMarcas/AZUL.PNG")), File.ReadAllBytes(Path.Combine(fotos, "AZUL.PNG")));
                Assert.Equal("otra", File.ReadAllText(Path.Combine(fotos, "ROJO.PNG")));
            });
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
