/*
 * Starts the launcher window and fills it with news, server status, events and rankings fetched
 * from the configured servers. Main splits the "sunucular" setting on spaces into base addresses
 * for an Updater, loads the launcher settings from the program folder, and hands both to MainForm.
 * MainForm stacks everything in one scrolling column. When the form loads, it awaits each feed in
 * turn and appends labels, images and links in arrival order. Each section heading is written even
 * when its feed comes back null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace IxleMex {
    internal static class Program {
        /// <summary>
        /// Runs the main window on the servers in the "sunucular" setting and the settings in the launcher's folder.
        /// </summary>
        [STAThread]
        private static void Main() {
            // The order of addresses in the setting is the order the Updater tries them, and the
            // first one is the fallback when none answers.
            Updater u = new Updater(ConfigurationManager.AppSettings["sunucular"].Split(' '));
            Application.Run(new MainForm(u, LauncherSettings.Load(Application.StartupPath)));
        }
    }

    internal sealed class MainForm : Form {
        private readonly Updater updater;
        /// <summary>
        /// Top-down flow with wrapping off keeps a single column, and AutoScroll adds a scroll bar
        /// once the content is taller than the window.
        /// </summary>
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };

        public MainForm(Updater u, LauncherSettings s) {
            this.updater = u;
            this.Text = "IxleMex";
            this.Size = new Size(640, 720);
            this.Controls.Add(this.panel);
            CheckBox kapat = new CheckBox { Text = "Oyun başlayınca kapat", AutoSize = true, Checked = s.CloseOnStart };
            // The setting is written to disk on every toggle, so there is no separate save step on
            // exit.
            kapat.CheckedChanged += (o, e) => { s.CloseOnStart = kapat.Checked; s.Save(); };
            this.panel.Controls.Add(kapat);
            // Fetching starts on Load rather than in the constructor, so the form exists before
            // the awaits resume on the UI thread and add controls to it.
            this.Load += this.Yukle;
        }

        /// <summary>
        /// Shows the feeds one after another; the built-in news stand in for a missing "launcher" feed.
        /// </summary>
        private async void Yukle(object sender, EventArgs e) {
            LauncherFeed f = await Feeds.Get<LauncherFeed>(this.updater, "launcher") ?? Feeds.Default();
            this.Yaz("Sürüm " + f.surum, true);
            foreach (Haber h in f.haberler) {
                this.Yaz(h.tarih + "  [" + h.etiket + "]  " + h.baslik, true);
                this.Yaz(h.metin, false);
                // A null image is skipped, so a missing or rejected picture leaves only the news
                // text.
                Image resim = await Feeds.Image(this.updater, h.resim);
                if (resim != null) {
                    this.panel.Controls.Add(new PictureBox { Image = resim, SizeMode = PictureBoxSizeMode.AutoSize });
                }
            }
            this.Yaz("Değişiklikler", true);
            foreach (Degisiklik d in f.degisiklikler) {
                this.Yaz(d.baslik + ": " + d.aciklama, false);
            }
            foreach (KeyValuePair<string, string> b in f.baglantilar) {
                LinkLabel l = new LinkLabel { Text = b.Key, AutoSize = true };
                // Each iteration's b is a fresh variable, so every link opens its own URL rather
                // than the last one.
                l.LinkClicked += (o, a) => Process.Start(b.Value);
                this.panel.Controls.Add(l);
            }
            // The feeds are fetched strictly one after another, so a slow server delays every
            // later section.
            Durum durum = await Feeds.Get<Durum>(this.updater, "durum");
            this.Yaz("Sunucu durumu", true);
            if (durum != null) {
                if (durum.bakim) {
                    this.Yaz("Sunucu bakımda.", true);
                }
                // The total is only shown when the feed supplies it; a missing value writes no
                // line at all.
                if (durum.cevrimici.HasValue) {
                    this.Yaz("Toplam çevrimiçi: " + durum.cevrimici, false);
                }
                foreach (Kanal k in durum.kanallar) {
                    this.Yaz(k.ad + ": " + (k.acik ? "açık" : "kapalı") + ", " + k.cevrimici + " çevrimiçi", false);
                }
            }
            EtkinlikFeed etkinlik = await Feeds.Get<EtkinlikFeed>(this.updater, "etkinlik");
            this.Yaz("Etkinlikler", true);
            if (etkinlik != null) {
                foreach (Etkinlik k in etkinlik.etkinlikler) {
                    // An event that is happening now gets a prefix and bold text, so it stands out
                    // from the rest of the list.
                    this.Yaz((k.simdi ? "ŞİMDİ ▶ " : "") + k.tarih + " " + k.bas + "-" + k.bit + "  " + k.baslik + ": " + k.aciklama, k.simdi);
                }
            }
            SiralamaFeed siralama = await Feeds.Get<SiralamaFeed>(this.updater, "siralama");
            this.Yaz("Sıralama", true);
            if (siralama != null) {
                int sira = 0;
                foreach (Oyuncu o in siralama.oyuncular) {
                    // The pre-increment numbers the first player 1, then 2, 3 and so on.
                    this.Yaz(++sira + ". " + o.ad + "  Sv. " + o.seviye + "  " + o.sinif, false);
                }
            }
        }

        /// <summary>
        /// Adds a wrapping line of text to the window, bold when asked.
        /// </summary>
        private void Yaz(string metin, bool kalin) {
            // A height of 0 leaves the height unlimited, so long text wraps at 580 pixels inside
            // the 640-pixel window.
            Label l = new Label { Text = metin, AutoSize = true, MaximumSize = new Size(580, 0) };
            if (kalin) {
                l.Font = new Font(l.Font, FontStyle.Bold);
            }
            this.panel.Controls.Add(l);
        }
    }
}
