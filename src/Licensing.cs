/*
 * Derives a per-PC product ID from hardware values, keeps the licence in a signed local file,
 * caches exercise lists in an encrypted file, and decides whether a stored licence may be used
 * offline. ProductId is computed once and kept. Both the licence signature key and the cache key
 * mix it in, so files written under one ID fail to verify or decrypt under another. Saving or
 * loading an active licence calls ConfirmProductId, which has PidStore remember the ID against
 * hashed hardware values. LocalValid combines the stored expiry, Guard's clock-rollback checks and
 * a seven-day window since the last server confirmation.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    public static class Licensing
    {
        static string _productId;
        public static string ProductId
        {
            get
            {
                // Kept after the first call, which runs the WMI queries, so every later call
                // returns the same value for the life of the process.
                if (_productId != null) return _productId;
                string cpu   = WmiValue("Win32_Processor", "ProcessorId");
                string board = WmiValue("Win32_BaseBoard", "SerialNumber");
                string name  = Environment.MachineName;
                // The inputs are kept for ConfirmProductId, which must store the same values the
                // ID was checked against; they are set only on this first computation.
                _hwCpu = cpu; _hwBoard = board; _hwName = name;
                // Pehle yaad wali ID — agar isi PC ki ho to wahi chalegi.
                string pid = PidStore.Load(cpu, board, name);
                // A remembered ID takes priority over a freshly computed one, so a renamed PC or a
                // replaced part keeps its old ID.
                if (pid != null) { _productId = pid; return _productId; }
                // The first 6 bytes of the SHA-256 of 'cpu|board|name' give 12 hex digits, grouped
                // 4-4-4 with dashes into a 14-character ID, the length PidStore.Parse checks.
                string fp = cpu + "|" + board + "|" + name;
                using (var sha = SHA256.Create())
                {
                    byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(fp));
                    string hex = BitConverter.ToString(h, 0, 6).Replace("-", ""); // 12 hex char
                    _productId = hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4);
                }
                return _productId;
            }
        }

        static string _hwCpu = "";
        static string _hwBoard = "";
        static string _hwName = "";

        // Active license mila → current Product ID is PC ke hardware ke saath yaad rakho.
        static void ConfirmProductId()
        {
            // Nothing is saved until ProductId has been read; PidStore.Save itself skips writing
            // an identical record.
            try { if (_productId != null) PidStore.Save(_productId, _hwCpu, _hwBoard, _hwName); }
            catch { }
        }

        /// <summary>
        /// Returns the first instance's property, trimmed, with a null property turned into an
        /// empty string. No instances or any WMI error gives 'NA', which PidStore.Real rejects as a
        /// junk value.
        /// </summary>
        static string WmiValue(string cls, string prop)
        {
            try
            {
                using (var s = new ManagementObjectSearcher("SELECT " + prop + " FROM " + cls))
                    foreach (ManagementObject mo in s.Get())
                        return (mo[prop] ?? "").ToString().Trim();
            }
            catch { }
            return "NA";
        }

        static string Dir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        static string File_ { get { return Path.Combine(Dir, "license.json"); } }

        /// <summary>
        /// The HMAC key includes ProductId, so a licence file copied from another PC fails the
        /// check in LoadLocal.
        /// </summary>
        static string Sign(string data)
        {
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes("<LICENSE-HMAC-KEY>|" + ProductId)))
                return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }

        /// <summary>
        /// Holds the licence JSON as a string beside its signature, so the check runs over exactly
        /// the text that was signed rather than a re-serialisation.
        /// </summary>
        sealed class Envelope
        {
            public string data;
            public string sig;
        }

        public static void SaveLocal(LicenseState s)
        {
            try
            {
                Directory.CreateDirectory(Dir);
                string d1 = JsonConvert.SerializeObject(s);
                string env = JsonConvert.SerializeObject(new Envelope { data = d1, sig = Sign(d1) });
                File.WriteAllText(File_, env);
                // Every save, even of an inactive state, moves the rollback stamp to the current
                // time.
                Guard.ResyncClock();   // license confirmed → abhi ka time trust karo
                // An active licence clears any expired mark for its key, so a renewed key is
                // usable again.
                if (s != null && s.active) Guard.ClearExpired(s.key);
                if (s != null && s.active) {
                    ConfirmProductId(); // PC key — fresh format/drive-swap pe bhi mismatch nahi
                }
            }
            catch { }
        }

        public static LicenseState LoadLocal()
        {
            try
            {
                if (!File.Exists(File_)) return null;
                var env = JsonConvert.DeserializeObject<Envelope>(File.ReadAllText(File_));
                if (env == null || env.data == null || env.sig == null) return null;
                // Ordinal comparison. A mismatch, a missing field or any parse error returns null,
                // the same as having no file.
                if (!string.Equals(env.sig, Sign(env.data), StringComparison.Ordinal)) return null;
                var s = JsonConvert.DeserializeObject<LicenseState>(env.data);
                if (s != null && s.active) ConfirmProductId();
                return s;
            }
            catch { }
            return null;
        }

        // Cached exercises — encrypted file; purani plain JSON file migrate hoti hai.
        static string ExFile { get { return Path.Combine(Dir, "exercises.dat"); } }
        static string OldExFile { get { return Path.Combine(Dir, "exercises.json"); } }

        /// <summary>
        /// SHA-256 gives 32 bytes, an AES-256 key tied to this PC's product ID.
        /// </summary>
        static byte[] CacheKey()
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes("<CACHE-KEY>|" + ProductId));
        }

        /// <summary>
        /// Output is base64 of a fresh random IV followed by the ciphertext, so saving the same
        /// list twice gives different text.
        /// </summary>
        static string Protect(string plain)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = CacheKey(); aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plain);
                using (var enc = aes.CreateEncryptor())
                {
                    byte[] ct = enc.TransformFinalBlock(data, 0, data.Length);
                    byte[] outp = new byte[aes.IV.Length + ct.Length];
                    Buffer.BlockCopy(aes.IV, 0, outp, 0, aes.IV.Length);
                    Buffer.BlockCopy(ct, 0, outp, aes.IV.Length, ct.Length);
                    return Convert.ToBase64String(outp);
                }
            }
        }

        static string Unprotect(string packed)
        {
            byte[] all = Convert.FromBase64String(packed);
            // Data no longer than the 16-byte IV has no ciphertext and gives null. A wrong key or
            // corrupt data throws, and LoadExercises treats that as a damaged cache.
            if (all.Length <= 16) return null;
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = CacheKey();
                byte[] iv = new byte[16];
                Buffer.BlockCopy(all, 0, iv, 0, 16);
                aes.IV = iv;
                using (var dec = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(all, 16, all.Length - 16));
            }
        }

        public static void SaveExercises(System.Collections.Generic.List<ExerciseInfo> list)
        {
            // Best effort: file na bane to bhi exception na aaye.
            try {
                Directory.CreateDirectory(Dir);
                File.WriteAllText(ExFile, Protect(JsonConvert.SerializeObject(list)));
                // Purani plain cache hata do.
                try { if (File.Exists(OldExFile)) File.Delete(OldExFile); }
                catch { }
            } catch { }
        }

        public static System.Collections.Generic.List<ExerciseInfo> LoadExercises()
        {
            // Purani plain JSON cache ho aur nayi na ho → migrate.
            try {
                // Migration runs only when the encrypted file is absent. A non-empty old list is
                // re-saved encrypted, which also deletes the old file, while an empty or
                // unreadable one is simply deleted.
                if (!File.Exists(ExFile) && File.Exists(OldExFile)) {
                    var old = JsonConvert.DeserializeObject<System.Collections.Generic.List<ExerciseInfo>>(File.ReadAllText(OldExFile));
                    if (old != null && old.Count > 0) {
                        SaveExercises(old);
                        return old;
                    }
                    try { File.Delete(OldExFile); } catch { }
                }
            }
            catch { }
            try {
                // Every path out of this method returns a list, never null.
                if (!File.Exists(ExFile)) return new System.Collections.Generic.List<ExerciseInfo>();
                string j = Unprotect(File.ReadAllText(ExFile));
                if (string.IsNullOrEmpty(j)) return new System.Collections.Generic.List<ExerciseInfo>();
                return JsonConvert.DeserializeObject<System.Collections.Generic.List<ExerciseInfo>>(j)
                    ?? new System.Collections.Generic.List<ExerciseInfo>();
            }
            catch {
                // Kharaab cache → hata do.
                try { File.Delete(ExFile); } catch { }
            }
            // Reached after a decrypt or parse failure, once the damaged file has been deleted.
            return new System.Collections.Generic.List<ExerciseInfo>();
        }

        /// <summary>
        /// Set only by LocalValid, and only after a licence passes the null, active and
        /// expiry-format checks.
        /// </summary>
        public static bool ClockTampered { get; private set; }

        public static bool LocalValid(LicenseState s)
        {
            if (s == null || !s.active) return false;
            DateTime exp;
            // An unparseable expiry rejects the licence before any clock check or stamp happens.
            if (!DateTime.TryParse(s.expires, out exp)) return false;
            // Rollback is checked before Stamp so the comparison uses the previous high-water
            // mark; Stamp only ever writes a later time, so it cannot lower that mark.
            ClockTampered = Guard.ClockRolledBack();
            Guard.Stamp();
            if (ClockTampered) return false;
            // Once marked expired, a key stays rejected even if the clock is set back, until an
            // active save clears the mark.
            if (Guard.IsExpired(s.key)) return false;
            // Compares dates only, so the licence still passes on its expiry day; with expiry on
            // day 10 it passes on day 10 and is marked expired from day 11.
            if (exp.Date < DateTime.Now.Date) { Guard.MarkExpired(s.key); return false; }
            // E.g. a licence last confirmed 7.5 days ago gives TotalDays 7.5 and fails, so a fresh
            // online check is needed.
            return (DateTime.Now - s.checkedAt).TotalDays <= 7;   // offline grace — 7 din
        }
    }

    /// <summary>Product ID ko is PC ke hardware ke saath yaad rakhta hai — registry + AppData file,
    /// signed. Agli baar wahi PC ho to wahi ID milti hai (PC rename / hardware ka ek hissa badalne pe bhi).</summary>
    static class PidStore
    {
        /// <summary>
        /// Same registry key as Guard, under a separate 'pid' value.
        /// </summary>
        const string RegPath = @"Software\ObdeLor";     // HKCU
        static string Dir { get { return Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        static string FilePath { get { return Path.Combine(Dir, "pid.dat"); } }

        /// <summary>Asli hardware value hai ya junk/placeholder.</summary>
        static bool Real(string v)
        {
            // Rejects values under 4 characters after trimming, any JUNK entry, and strings of one
            // repeated character; e.g. '111111' and 'ffff' fail while 'AB12CD' passes.
            string t = (v ?? "").Trim().ToLowerInvariant();
            if (t.Length < 4) return false;
            foreach (string junk in JUNK) if (t == junk) return false;
            bool same = true; foreach (char c in t) if (c != t[0]) { same = false; break; }
            return !same;                                    // "111111" jaisi value junk
        }

        /// <summary>
        /// Salted SHA-256 of the trimmed, upper-cased value, cut to 8 bytes or 16 hex digits, so
        /// stored records do not hold raw serials.
        /// </summary>
        static string H(string v)                            // short hash
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes("<HW-SALT>|"
                    + (v ?? "").Trim().ToUpperInvariant())), 0, 8).Replace("-", "");
        }

        static string Sig(string body)
        {
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes("<PID-HMAC-KEY>")))
                return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(body)));
        }

        static string Body(string id, string cpu, string board, string name)
        {
            // Unreadable CPU or board values are stored as '-', but the name is always hashed,
            // even when it is empty.
            return id + "|" + (Real(cpu) ? H(cpu) : "-") + "|" + (Real(board) ? H(board) : "-")
                 + "|" + H(name);
        }

        public static void Save(string id, string cpu, string board, string name)
        {
            string body = Body(id, cpu, board, name);
            string raw = body + "|" + Sig(body);
            string prev = ReadRaw();
            // An identical record means nothing has changed, so both stores are left alone.
            if (prev == raw) return;                         // pehle se same — kuchh nahi likhna
            string[] cur = Parse(prev);
            // If the stored ID already matches and neither CPU nor board can be read now, the
            // older record, which may hold real hardware hashes, is kept rather than replaced with
            // one holding only the name.
            if (cur != null && cur[0] == id && !Real(cpu) && !Real(board))
                return;                                      // same ID, hardware padha nahi — purana record rehne do
            try {
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegPath))
                    if (k != null) k.SetValue("pid", raw);
            } catch { }
            try {
                Directory.CreateDirectory(Dir);
                File.WriteAllText(FilePath, Convert.ToBase64String(Encoding.UTF8.GetBytes(raw)));
            } catch { }
            try { DialogRescue.Log("pid: Product ID PC me yaad ki (" + id + ")"); } catch { }
        }

        /// <summary>Yaad wali ID agar isi PC ki ho to wahi; warna null.</summary>
        public static string Load(string cpu, string board, string name)
        {
            // The registry copy is tried before the file; the first record that verifies and
            // matches this PC is returned.
            foreach (string raw in new[]{RegRaw(), FileRaw()}) {
                string[] p = Parse(raw);
                if (p == null) continue;
                string pCpu = p[1], pBoard = p[2], pName = p[3];
                // When the record has a board hash and the board can be read now, the board alone
                // decides. Otherwise a matching name hash is enough, or a matching CPU hash when
                // both sides have one. A renamed PC with the same board keeps its ID, while a
                // record from a different board is rejected even if the name matches.
                bool boardKnown = pBoard != "-" && Real(board);
                bool ok = boardKnown ? (pBoard == H(board))
                                     : (pName == H(name)
                                        || (pCpu   != "-" && Real(cpu) && pCpu == H(cpu)));
                try { DialogRescue.Log("pid: yaad wali ID " + p[0]
                    + (ok ? " chalegi" : " is PC ki nahi")
                    + " (board " + (boardKnown ? "jaancha" : "nahi padha") + ")"); } catch { }
                if (ok) return p[0];
            }
            return null;
        }

        static string ReadRaw()
        {
            string r = RegRaw();
            // Save compares against the registry copy when it is present, otherwise against the
            // file copy.
            return r != "" ? r : FileRaw();
        }

        static string RegRaw()
        {
            try {
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegPath)) {
                    return k == null ? "" : Convert.ToString(k.GetValue("pid") ?? "");
                }
            } catch { return ""; }
        }
        static string FileRaw()
        {
            try {
                return File.Exists(FilePath)
                    ? Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(FilePath).Trim()))
                    : "";
            } catch { return ""; }
        }

        /// <summary>"id|cpu|board|name|sig" — signature galat ya format galat ho to null.</summary>
        static string[] Parse(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return null;
            // The signature follows the last '|'; base64 never contains '|', so the split is
            // unambiguous even though the body holds several.
            int cut = raw.LastIndexOf('|');
            if (cut <= 0) return null;
            string body = raw.Substring(0, cut);
            if (!string.Equals(raw.Substring(cut + 1), Sig(body), StringComparison.Ordinal))
                return null;
            string[] p = body.Split('|');
            // Exactly four fields and a 14-character ID are required, matching the XXXX-XXXX-XXXX
            // form built by Licensing.ProductId.
            if (p.Length != 4 || p[0].Length != 14) return null; // ID: XXXX-XXXX-XXXX
            return p;
        }
        /// <summary>
        /// Entries are compared with the trimmed, lower-cased value, so each must be written in
        /// lower case.
        /// </summary>
        static readonly string[] JUNK = {
            "","na","n/a","none","null","0","00000000","0000000000000000",
            "default string","to be filled by o.e.m.","to be filled by oem",
            "system serial number","base board serial number","not applicable",
            "not specified","123456789","1234567890","oem","o.e.m.","serial",
            "unknown","invalid"
        };
    }
}
