/*
 * Builds a per-machine product ID from hardware serials and the machine name, and uses it as key
 * material for a signed license cache and an AES-encrypted exercise cache in the roaming
 * application-data folder. SaveLocal and LoadLocal wrap the license JSON in an envelope with an
 * HMAC, and LoadLocal returns null for a bad signature or any read error. LocalValid combines the
 * cached state with Guard's clock stamps and expired-key marks and allows 7 days since the last
 * online check. Because both keys depend on ProductId, a different serial or machine name makes
 * existing cache files fail to verify or decrypt.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    public static class Licensing
    {
        // 14-char product id (CPU serial + baseboard serial + machine name hashed)
        static string _productId;
        public static string ProductId
        {
            get
            {
                // Computed once per process; later reads return the cached string without querying
                // WMI again.
                if (_productId != null) return _productId;
                string cpu = WmiValue("Win32_Processor", "ProcessorId");
                string board = WmiValue("Win32_BaseBoard", "SerialNumber");
                // If a WMI query fails, that part becomes "NA", so a product ID is still produced.
                string raw = cpu + "|" + board + "|" + Environment.MachineName;
                using (var sha = System.Security.Cryptography.SHA256.Create())
                {
                    byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                    // The first 6 hash bytes give 12 uppercase hex digits, for example
                    // "A1B2C3D4E5F6", which becomes "A1B2-C3D4-E5F6".
                    string hex = BitConverter.ToString(h, 0, 6).Replace("-", ""); // 12 chars
                    _productId = hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4);
                }
                return _productId;
            }
        }

        static string WmiValue(string cls, string prop)
        {
            try
            {
                // Only the first object returned is used; no rows gives "NA" and a null property
                // gives an empty string.
                using (var s = new ManagementObjectSearcher("SELECT " + prop + " FROM " + cls))
                    foreach (ManagementObject mo in s.Get())
                        return (mo[prop] ?? "").ToString().Trim();
            }
            catch { }
            return "NA";
        }

        static string Dir { get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        static string File_ { get { return System.IO.Path.Combine(Dir, "license.json"); } }

        // local cache checks
        static string Sign(string data)
        {
            // The HMAC key includes ProductId, so a license file signed on one machine fails
            // verification on another.
            byte[] secret = Encoding.UTF8.GetBytes("LICENSE-HMAC-SECRET-PLACEHOLDER|" + ProductId);
            using (var h = new System.Security.Cryptography.HMACSHA256(secret))
                return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }

        public static void SaveLocal(LicenseState s)
        {
            try
            {
                System.IO.Directory.CreateDirectory(Dir);
                string payload = JsonConvert.SerializeObject(s);
                // The payload is serialized once and the same string is both signed and stored, so
                // verification later runs over identical text.
                string env = JsonConvert.SerializeObject(new Envelope { data = payload, sig = Sign(payload) });
                System.IO.File.WriteAllText(File_, env);
                // Rewriting the high-water stamp to now lets a license saved after a clock
                // correction pass Guard's rollback check.
                Guard.ResyncClock();
                if (s != null && s.active) Guard.ClearExpired(s.key);  // नई activation → stuck "expired" flag हटाओ (fresh install recovery भी यहीं)
            }
            catch { }
        }

        public static LicenseState LoadLocal()
        {
            try
            {
                if (!System.IO.File.Exists(File_)) return null;
                var env = JsonConvert.DeserializeObject<Envelope>(System.IO.File.ReadAllText(File_));
                if (env == null || env.data == null || env.sig == null) return null;
                // A mismatch, including one caused by a changed product ID, returns null as if no
                // license were cached.
                if (!string.Equals(env.sig, Sign(env.data), StringComparison.Ordinal)) return null; // छेड़छाड़!
                return JsonConvert.DeserializeObject<LicenseState>(env.data);
            }
            catch { }
            return null;
        }

        // ---------------- offline exercise cache (never expires) ----------------
        static string ExFile  { get { return System.IO.Path.Combine(Dir, "exercises.dat"); } }  // encrypted
        static string OldExFile { get { return System.IO.Path.Combine(Dir, "exercises.json"); } } // पुराना plaintext — पढ़ के encrypted में migrate + delete

        static byte[] CacheKey()
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes("CACHE-KEY-SECRET-PLACEHOLDER|" + ProductId));
        }

        /// <summary>
        /// Each call generates a fresh random IV and prepends it to the ciphertext, so the output
        /// is base64 of IV followed by ciphertext. The key is the 32-byte SHA-256 from CacheKey,
        /// and the CBC and PKCS7 defaults of Aes.Create apply.
        /// </summary>
        static string Protect(string plain)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = CacheKey();
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plain);
                using (var enc = aes.CreateEncryptor())
                {
                    byte[] ct = enc.TransformFinalBlock(data, 0, data.Length);
                    byte[] packed = new byte[aes.IV.Length + ct.Length];
                    Buffer.BlockCopy(aes.IV, 0, packed, 0, aes.IV.Length);
                    Buffer.BlockCopy(ct, 0, packed, aes.IV.Length, ct.Length);
                    return Convert.ToBase64String(packed);
                }
            }
        }

        static string Unprotect(string packed)
        {
            byte[] all = Convert.FromBase64String(packed);
            // The first 16 bytes are the IV, so input of 16 bytes or fewer has no ciphertext to
            // decrypt.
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

        public static void SaveExercises(List<ExerciseInfo> list)
        {
            try
            {
                System.IO.Directory.CreateDirectory(Dir);
                System.IO.File.WriteAllText(ExFile, Protect(JsonConvert.SerializeObject(list)));
                // The old plaintext file is removed only after the encrypted write succeeds.
                try { if (System.IO.File.Exists(OldExFile)) System.IO.File.Delete(OldExFile); } catch { }
            }
            catch { }
        }

        public static List<ExerciseInfo> LoadExercises()
        {
            // पुराना plaintext cache मिले तो एक बार पढ़ो, encrypted में move करो, plaintext delete
            try
            {
                // Migration runs only when no encrypted file exists, so the encrypted cache is
                // preferred over the old plaintext one.
                if (!System.IO.File.Exists(ExFile) && System.IO.File.Exists(OldExFile))
                {
                    var old = JsonConvert.DeserializeObject<List<ExerciseInfo>>(System.IO.File.ReadAllText(OldExFile));
                    if (old != null && old.Count > 0) { SaveExercises(old); return old; }
                    // An empty or null old list is deleted and the code falls through to the empty
                    // result below.
                    try { System.IO.File.Delete(OldExFile); } catch { }
                }
            }
            catch { }
            try
            {
                // Callers always get a list, never null, whether the file is missing, empty or
                // unreadable.
                if (!System.IO.File.Exists(ExFile)) return new List<ExerciseInfo>();
                string plain = Unprotect(System.IO.File.ReadAllText(ExFile));
                if (string.IsNullOrEmpty(plain)) return new List<ExerciseInfo>();
                return JsonConvert.DeserializeObject<List<ExerciseInfo>>(plain) ?? new List<ExerciseInfo>();
            }
            catch { try { System.IO.File.Delete(ExFile); } catch { } }  // corrupt → drop
            return new List<ExerciseInfo>();
        }

        /// <summary>
        /// Set as a side effect of LocalValid, and only when the state is active and its expiry
        /// date parses.
        /// </summary>
        public static bool ClockTampered { get; private set; }

        /// <summary>
        /// The order of steps matters. An unparseable expiry is rejected before any stamp is
        /// touched, and the rollback check reads the old high-water mark before Stamp advances it.
        /// </summary>
        public static bool LocalValid(LicenseState s)
        {
            if (s == null || !s.active) return false;
            DateTime exp;
            if (!DateTime.TryParse(s.expires, out exp)) return false;
            ClockTampered = Guard.ClockRolledBack();
            // Stamp only moves the mark forward, so a clock set back cannot lower it.
            Guard.Stamp();
            if (ClockTampered) return false;
            if (Guard.IsExpired(s.key)) return false;        // एक बार expired का पक्का पता लगा → फिर नहीं खुलेगा
            // Expiry is compared by date, so a license expiring today works all day. After that
            // the key is marked, and setting the clock back later still fails through IsExpired.
            if (exp.Date < DateTime.Now.Date) { Guard.MarkExpired(s.key); return false; }
            // आखिरी online check से 7 दिन तक offline valid
            return (DateTime.Now - s.checkedAt).TotalDays <= 7;
        }

        /// <summary>
        /// The field names data and sig are the JSON keys stored in license.json.
        /// </summary>
        sealed class Envelope { public string data; public string sig; }
    }
}
