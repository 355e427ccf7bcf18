using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Software का अपना update: server (update.php) से नया version पूछो, installer download करो
    /// (progress + cancel), size और SHA-256 मिलाओ, फिर installer चलाओ।
    /// आख़िरी check का समय और "बाद में" किया version %APPDATA%\ObdeLor\update.json में।
    /// </summary>
    internal static class AppUpdater
    {
        public sealed class Info
        {
            public bool Available;
            public string Version;
            public bool Mandatory;
            public string Notes;
            public long Size;        // bytes
            public string Url;
            public string Sha256;    // hex
        }

        sealed class State
        {
            public string @checked;  // "yyyy-MM-dd HH:mm:ss"
            public string skipped;
        }

        // About box वाला version
        public static string CurrentVersion { get { return "2.10"; } }

        static string Dir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        static string File_ { get { return Path.Combine(Dir, "update.json"); } }

        /// <summary>null = server तक नहीं पहुँचे; कभी throw नहीं।</summary>
        public static Info Check()
        {
            try
            {
                var j = Api.Post("update.php", new Dictionary<string, string>
                {
                    ["product_id"] = Licensing.ProductId,
                    ["version"] = CurrentVersion
                });
                if (j["ok"] == null || !(bool)j["ok"]) return new Info { Available = false, Version = CurrentVersion };
                var d = j["data"];
                var info = new Info
                {
                    Version = (string)d["version"],
                    Mandatory = (bool?)d["mandatory"] ?? false,
                    Notes = (string)d["notes"],
                    Size = (long?)d["size"] ?? 0,
                    Url = (string)d["url"],
                    Sha256 = (string)d["sha256"]
                };
                info.Available = Newer(info.Version, CurrentVersion);
                return info;
            }
            catch (Exception e) { DialogRescue.Log("update: check FAIL " + Api.Why(e)); return null; }
        }

        // "2.10" > "2.9": हर हिस्सा संख्या की तरह
        static bool Newer(string a, string b)
        {
            string[] x = (a ?? "").Split('.'), y = (b ?? "").Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int p, q;
                int.TryParse(i < x.Length ? x[i] : "0", out p);
                int.TryParse(i < y.Length ? y[i] : "0", out q);
                if (p != q) return p > q;
            }
            return false;
        }

        /// <summary>पिछले 24 घंटे में check हो चुका।</summary>
        public static bool CheckedRecently()
        {
            DateTime t;
            string s = Load().@checked;
            return s != null && DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t)
                && DateTime.Now - t < TimeSpan.FromHours(24) && t <= DateTime.Now;
        }

        public static void MarkChecked()
        {
            State st = Load();
            st.@checked = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Save(st);
        }

        public static void Skip(string version)
        {
            State st = Load();
            st.skipped = version;
            Save(st);
        }

        public static bool Skipped(string version)
        {
            return !string.IsNullOrEmpty(version) && Load().skipped == version;
        }

        /// <summary>Installer %TEMP% में; progress 0..100; cancel, गलत size/hash या network गलती पर null।</summary>
        public static string Download(Info info, Action<int> percent, Func<bool> cancelled)
        {
            string path = null;
            try
            {
                if (info == null || string.IsNullOrEmpty(info.Url)) return null;
                string url = info.Url.Contains("://") ? info.Url : Api.BaseUrl + "/" + info.Url.TrimStart('/');
                path = Path.Combine(Path.GetTempPath(), "ObdeLor-Setup-" + info.Version + ".exe");
                var req = W7Request.Create(url);
                req.Timeout = 12000;
                req.ReadWriteTimeout = 30000;
                req.UserAgent = "ObdeLor";
                req.Headers.Add("X-App-Token", Api.AppToken);
                long done = 0;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var rs = resp.GetResponseStream())
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (var sha = SHA256.Create())
                {
                    long total = resp.ContentLength > 0 ? resp.ContentLength : info.Size;
                    byte[] buf = new byte[65536];
                    int n, last = -1;
                    while ((n = rs.Read(buf, 0, buf.Length)) > 0)
                    {
                        if (cancelled != null && cancelled()) throw new OperationCanceledException();
                        fs.Write(buf, 0, n);
                        sha.TransformBlock(buf, 0, n, null, 0);
                        done += n;
                        int pct = total > 0 ? (int)Math.Min(100, done * 100 / total) : 0;
                        if (pct != last && percent != null) { last = pct; percent(pct); }
                    }
                    sha.TransformFinalBlock(buf, 0, 0);
                    // अधूरी या बदली हुई file नहीं चलानी
                    if (info.Size > 0 && done != info.Size) throw new InvalidDataException("size " + done + " != " + info.Size);
                    string hex = BitConverter.ToString(sha.Hash).Replace("-", "");
                    if (!string.IsNullOrEmpty(info.Sha256) && !string.Equals(hex, info.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("sha256 match नहीं हुआ");
                }
                if (percent != null) percent(100);
                return path;
            }
            catch (Exception e)
            {
                DialogRescue.Log("update: download FAIL " + (e is OperationCanceledException ? "cancelled" : Api.Why(e)));
                try { if (path != null && File.Exists(path)) File.Delete(path); } catch { }
                return null;
            }
        }

        /// <summary>Installer चलाओ (silent); चल पड़ा तो true।</summary>
        public static bool RunInstaller(string path, string version)
        {
            try
            {
                Process p = Process.Start(new ProcessStartInfo(path, "/SILENT") { UseShellExecute = true });
                DialogRescue.Log("update: installer " + version + " started");
                return p != null;
            }
            catch (Exception e) { DialogRescue.Log("update: installer " + version + " FAIL " + e.Message); return false; }
        }

        static State Load()
        {
            State s = null;
            try { if (File.Exists(File_)) s = JsonConvert.DeserializeObject<State>(File.ReadAllText(File_)); }
            catch { }
            return s ?? new State();
        }

        static void Save(State s)
        {
            try { Directory.CreateDirectory(Dir); File.WriteAllText(File_, JsonConvert.SerializeObject(s)); } catch { }
        }
    }
}
