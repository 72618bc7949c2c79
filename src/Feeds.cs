/*
 * Keeps one launcher option in a small key=value file under a given root, defines the shapes that
 * JSON feeds are deserialized into, and fetches those feeds and images through an Updater.
 * Feeds.Get and Feeds.Image each await ChooseBaseAsync before building a URL with Url and sending
 * the request on the shared Updater.Http client, and both turn any failure into null. Default
 * builds a LauncherFeed in code without any request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace IxleMex {
    internal sealed class LauncherSettings {
        private readonly string path;
        /// <summary>
        /// Stays true when the file is absent or unreadable, or has no kapat line.
        /// </summary>
        public bool CloseOnStart = true;

        private LauncherSettings(string p) {
            this.path = p;
        }

        public static LauncherSettings Load(string root) {
            LauncherSettings s = new LauncherSettings(Path.Combine(root, "z2launcher.cfg"));
            try {
                if (File.Exists(s.path)) {
                    foreach (string line in File.ReadAllLines(s.path)) {
                        // Splitting into at most two parts keeps any further '=' inside the value,
                        // and lines without '=' give one part and are skipped.
                        string[] p = line.Split(new char[] { '=' }, 2);
                        if (p.Length == 2 && p[0].Trim() == "kapat") {
                            // Only the value 0 turns the option off, so "kapat = 0" gives false
                            // while "1", "yes" or an empty value give true. If the key appears
                            // more than once, the last line wins.
                            s.CloseOnStart = p[1].Trim() != "0";
                        }
                    }
                }
            }
            catch { }
            return s;
        }

        public void Save() {
            try {
                // Rewrites the whole file with the single kapat line, so any other lines in it are
                // lost. Write errors are swallowed and the setting is then not persisted.
                File.WriteAllText(this.path, "kapat=" + (this.CloseOnStart ? "1" : "0") + "\r\n");
            }
            catch { }
        }
    }

    /// <summary>
    /// JavaScriptSerializer binds JSON keys to these property names, and keys missing from the JSON
    /// leave the defaults (null, 0, false).
    /// </summary>
    public sealed class Durum { public long zaman { get; set; } public Kanal[] kanallar { get; set; } public int? cevrimici { get; set; } public bool bakim { get; set; } }
    public sealed class Kanal { public string ad { get; set; } public bool acik { get; set; } public int cevrimici { get; set; } }
    public sealed class LauncherFeed { public string surum { get; set; } public Haber[] haberler { get; set; } public Dictionary<string, string> baglantilar { get; set; } public Degisiklik[] degisiklikler { get; set; } }
    public sealed class Haber { public string tarih { get; set; } public string etiket { get; set; } public string baslik { get; set; } public string metin { get; set; } public string resim { get; set; } }
    public sealed class Degisiklik { public string baslik { get; set; } public string aciklama { get; set; } }
    public sealed class EtkinlikFeed { public Etkinlik[] etkinlikler { get; set; } }
    public sealed class Etkinlik { public string tarih { get; set; } public string bas { get; set; } public string bit { get; set; } public string baslik { get; set; } public string aciklama { get; set; } public bool simdi { get; set; } }
    public sealed class SiralamaFeed { public Oyuncu[] oyuncular { get; set; } }
    public sealed class Oyuncu { public string ad { get; set; } public int seviye { get; set; } public string sinif { get; set; } }

    internal static class Feeds {
        public static async Task<T> Get<T>(Updater u, string name) where T : class {
            try {
                await u.ChooseBaseAsync();
                // The tick count makes each URL different, so an HTTP cache between here and the
                // server can't hand back an earlier copy of the feed.
                string json = await Updater.Http.GetStringAsync(u.Url("feed/" + name + "?t=" + DateTime.UtcNow.Ticks));
                // Network, HTTP and parse errors all yield null, so callers must handle a missing
                // feed.
                return new JavaScriptSerializer().Deserialize<T>(json);
            } catch { return null; }
        }

        public static async Task<Image> Image(Updater u, string name) {
            try {
                // Names with path separators or ".." are refused so the request stays under img/.
                // The remaining name is still escaped, so a space is sent as %20.
                if (string.IsNullOrEmpty(name) || name.Contains("/") || name.Contains("\\") || name.Contains("..")) {
                    return null;
                }
                await u.ChooseBaseAsync();
                byte[] bytes = await Updater.Http.GetByteArrayAsync(u.Url("img/" + Uri.EscapeDataString(name)));
                using (MemoryStream ms = new MemoryStream(bytes)) {
                    using (Image i = global::System.Drawing.Image.FromStream(ms)) {
                        // GDI+ needs the source stream open for as long as an Image from
                        // FromStream lives, so the pixels are copied into a new Bitmap that stays
                        // usable after the stream is disposed.
                        return new Bitmap(i);
                    }
                }
            } catch { return null; }
        }

        /// <summary>
        /// The returned feed has an empty version, no links, four built-in news items and an empty
        /// change list, and building it sends no request.
        /// </summary>
        public static LauncherFeed Default() {
            LauncherFeed f = new LauncherFeed();
            f.surum = "";
            f.baglantilar = new Dictionary<string, string>();
            f.haberler = new Haber[] {
                new Haber { tarih = "11 Kasım", etiket = "YENİ GÜNCELLEME", baslik = "Ejderin İni Açıldı", metin = "Meley, Hidra ve Jotun zindanları oyunda. Işınlanma Sihirbazı artık TAB tuşunda, Cesaret Pelerini O tuşunda.", resim = "zindan.jpg" },
                new Haber { tarih = "11 Kasım", etiket = "GÜNCELLEME", baslik = "Işınlanma Sihirbazı artık TAB tuşunda", metin = "Zindan ve farm haritalarına tek tuşla ışınlan.", resim = "guncelleme.jpg" },
                new Haber { tarih = "11 Kasım", etiket = "ZİNDAN", baslik = "Meley, Hidra ve Jotun zindanları açıldı", metin = "Üç yeni zindana Işınlanma Sihirbazı'ndan doğrudan gidebilirsin.", resim = "zindan.jpg" },
                new Haber { tarih = "11 Kasım", etiket = "SİSTEM", baslik = "Otomatik av: süre sistemi ve metin paylaşımı", metin = "Otomatik av artık süreyle çalışıyor.", resim = "etkinlik.jpg" },
            };
            f.degisiklikler = new Degisiklik[0];
            return f;
        }
    }
}
