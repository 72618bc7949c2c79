/*
 * Checks feed loading, base-address fallback, image name rules and the settings file against a
 * local HTTP server. StandIn is shared by the whole test class as an xUnit class fixture. It
 * starts python3's http.server on a free loopback port, waits until the port accepts connections,
 * and kills the process on dispose. The settings test works in a fresh temporary folder instead of
 * the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace IxleMex {
    /// <summary>
    /// Serves stubs/www on a free loopback port.
    /// </summary>
    public sealed class StandIn : IDisposable {
        public readonly string Base;
        private readonly Process server;

        public StandIn() {
            // Port 0 lets the system pick a free port. The listener is stopped right away so the
            // Python server can bind that same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The path is resolved against the test output folder, four levels up, so it depends
            // on that build layout.
            string www = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/www"));
            this.server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 -d \"" + www + "\"") { UseShellExecute = false });
            this.Base = "http://127.0.0.1:" + port + "/";
            // Polls up to 100 times at 100 ms, about 10 seconds. If the port never opens, the
            // constructor still returns and the fetching tests fail instead.
            for (int i = 0; i < 100; i++) {
                try {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch { Thread.Sleep(100); }
            }
        }

        public void Dispose() {
            this.server.Kill();
        }
    }

    public sealed class LauncherTests : IClassFixture<StandIn> {
        /// <summary>
        /// Port 1 on loopback is expected to refuse connections, which makes it a base address that
        /// never answers.
        /// </summary>
        private const string Dead = "http://127.0.0.1:1/";
        private readonly StandIn standIn;

        public LauncherTests(StandIn standIn) {
            this.standIn = standIn;
        }

        [Fact]
        public async Task FeedsDeserializeFromTheStandIn() {
            Updater u = new Updater(this.standIn.Base);
            Assert.Equal("kapak.png", (await Feeds.Get<LauncherFeed>(u, "launcher")).haberler[0].resim);
            Assert.False((await Feeds.Get<Durum>(u, "durum")).kanallar[1].acik);
            Assert.True((await Feeds.Get<EtkinlikFeed>(u, "etkinlik")).etkinlikler[0].simdi);
            Assert.Equal(99, (await Feeds.Get<SiralamaFeed>(u, "siralama")).oyuncular[0].seviye);
        }

        [Fact]
        public async Task GetSkipsABaseThatDoesNotAnswerAndGivesNullWhenNoneDoes() {
            // The unreachable base is listed first, so success here means Get moved on to the
            // second address.
            Assert.NotNull(await Feeds.Get<Durum>(new Updater(Dead, this.standIn.Base), "durum"));
            Assert.Null(await Feeds.Get<LauncherFeed>(new Updater(Dead), "launcher"));
        }

        [Fact]
        public async Task ImageFetchesOnlyBareNamesThatExist() {
            Updater u = new Updater(this.standIn.Base);
            Assert.Equal(48, (await Feeds.Image(u, "kapak.png")).Width);
            // A name containing a path is rejected even though the file exists one folder over.
            Assert.Null(await Feeds.Image(u, "../img/kapak.png"));
            Assert.Null(await Feeds.Image(u, "yok.png"));
        }

        [Fact]
        public void SettingsReadTheLastKapatLineAndKeepWhatIsSaved() {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            Assert.True(LauncherSettings.Load(dir).CloseOnStart);
            // Two conflicting lines, and the later "kapat=0" wins, so CloseOnStart reads false.
            File.WriteAllText(Path.Combine(dir, "z2launcher.cfg"), "kapat=1\nkapat=0\n");
            LauncherSettings s = LauncherSettings.Load(dir);
            Assert.False(s.CloseOnStart);
            s.CloseOnStart = true;
            s.Save();
            Assert.True(LauncherSettings.Load(dir).CloseOnStart);
        }
    }
}
