using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Server भरोसे का है या नहीं — यहीं तय होता है कि पासवर्ड इधर जाए या नहीं।
    ///
    /// हमारा अपना check, कुल मिलाकर चार बातें:
    ///   1. Root हमारी अपनी list (W7Roots और ExtraRoots) में हो।
    ///   2. सचमुच की digital signature verify हो।
    ///   3. कंप्यूटर की घड़ी सही हो, और certificate की मियाद न बीती हो।
    ///   4. नाम - सर्टिफ़िकेट पर हमारे server का ही नाम हो।
    ///
    /// आख़िर में Windows की अपनी chain जाँच को tie-breaker माना जाता है।
    /// </summary>
    internal static class W7Trust
    {
        /// <summary>
        /// Lk guards the one-time build of _anchors, so parallel callers never parse the roots
        /// twice or see a half-filled list.
        /// </summary>
        private static readonly object Lk = new object();
        private static List<X509Certificate> _anchors;

        /// <summary>भरोसे के Root — पहली बार parse होकर यहीं रखे जाते हैं।</summary>
        private static List<X509Certificate> Anchors
        {
            get
            {
                lock (Lk)
                {
                    // The list is built once and cached, so roots added to ExtraRoots after this
                    // point are never seen.
                    if (_anchors != null) return _anchors;

                    var parser = new X509CertificateParser();
                    var list = new List<X509Certificate>();
                    foreach (string pem in W7Roots.Pem)                       // base64 के टुकड़े
                    {
                        // A root that fails to decode is skipped, so one bad entry does not drop
                        // the rest of the list.
                        try { list.Add(parser.ReadCertificate(Convert.FromBase64String(pem))); }
                        catch { }
                    }
                    // बाहर से जोड़े गए Root
                    foreach (byte[] der in ExtraRoots)
                    {
                        try { list.Add(parser.ReadCertificate(der)); }
                        catch { }
                    }
                    _anchors = list;
                    return list;
                }
            }
        }

        /// <summary>server की certificate chain जाँचो; भरोसा न बने तो W7NetError।</summary>
        public static void Check(string host, List<byte[]> der)
        {
            if (der == null || der.Count == 0)
                throw new W7NetError(W7NetError.Kind.Cert, "server ne certificate nahi diya", null);

            var parser = new X509CertificateParser();
            var chain = new List<X509Certificate>();
            foreach (byte[] b in der) chain.Add(parser.ReadCertificate(b));

            // The first certificate is taken as the server's own. The rest may come in any order
            // because ChainOk searches all of them.
            X509Certificate leaf = chain[0];
            // The comparison is done in UTC, while the message shows local time because that is
            // what the user's clock displays.
            DateTime now = DateTime.UtcNow;

            // मियाद और घड़ी
            if (now < leaf.NotBefore.ToUniversalTime() ||
                now > leaf.NotAfter.ToUniversalTime())
                throw new W7NetError(W7NetError.Kind.Date,
                    "कंप्यूटर की तारीख / समय गलत लग रहा है (अभी " +
                    DateTime.Now.ToString("dd-MM-yyyy HH:mm") +
                    ")। Date & Time सही करके दोबारा कोशिश करें", null);

            // domain का नाम
            if (!NameMatches(leaf, host))
                throw new W7NetError(W7NetError.Kind.Cert,
                    "certificate " + host + " ka nahi hai", null);
            // signature verify।
            string why;
            // Date and name are already settled here, so the Windows fallback, which is never
            // given the host, only decides who issued the chain.
            if (ChainOk(chain, now, out why)) return;

            // आख़िर में Windows की अपनी जाँच
            if (WindowsTrusts(der)) return;

            // why carries ChainOk's reason, "no trusted root" or "chain too long".
            throw new W7NetError(W7NetError.Kind.Cert, why, null);
        }

        /// <summary>
        /// leaf से ऊपर की ओर: certificate खुद हमारी list का Root हो, या उस पर हमारे किसी Root की मुहर हो।
        /// </summary>
        private static bool ChainOk(List<X509Certificate> chain, DateTime now, out string why)
        {
            why = "bharose wala Root nahi mila";
            X509Certificate current = chain[0];
            var used = new HashSet<int>();

            // Depth 0 tests the leaf itself, and each round climbs one issuer, at most ten times.
            for (int depth = 0; depth < 10; depth++)
            {
                X509Certificate issuer = null;

                foreach (X509Certificate anchor in Anchors)
                    if (SameCert(anchor, current)) return true;

                // An issuer found in our list ends the walk without looking at the rest of the
                // server's chain.
                foreach (X509Certificate anchor in Anchors)
                    if (anchor.SubjectDN.Equivalent(current.IssuerDN) && SignedBy(current, anchor))
                        return true;

                // वरना server के भेजे बीच वाले certificates में से issuer ढूँढो
                for (int i = 1; i < chain.Count; i++)
                {
                    // Each server certificate is used only once, so a chain that points back at
                    // itself cannot loop.
                    if (used.Contains(i)) continue;
                    X509Certificate c = chain[i];
                    if (!c.SubjectDN.Equivalent(current.IssuerDN)) continue;
                    if (now < c.NotBefore.ToUniversalTime() || now > c.NotAfter.ToUniversalTime()) continue;
                    if (c.GetBasicConstraints() < 0) continue;           // CA नहीं है तो issuer नहीं बन सकता
                    if (SignedBy(current, c)) { issuer = c; used.Add(i); break; }
                }
                if (issuer == null) return false;
                current = issuer;
            }
            why = "chain bahut lambi";
            return false;
        }

        private static bool SignedBy(X509Certificate c, X509Certificate issuer)
        {
            try { c.Verify(issuer.GetPublicKey()); return true; }
            catch { return false; }
        }

        private static bool SameCert(X509Certificate a, X509Certificate b)
        {
            try
            {
                if (!a.SubjectDN.Equivalent(b.SubjectDN)) return false;
                // The same subject and the same key count as the same root even when the bytes
                // differ, for example a re-issued copy.
                return a.GetPublicKey().Equals(b.GetPublicKey());
            }
            catch { return false; }
        }

        // ------------------------------------------------------------------
        // नाम - SAN सबसे पहले, नहीं तो CN
        // ------------------------------------------------------------------
        private static bool NameMatches(X509Certificate leaf, string host)
        {
            host = host.TrimEnd('.').ToLowerInvariant();

            bool hadSan = false;
            try
            {
                var sans = leaf.GetSubjectAlternativeNames();
                if (sans != null)
                {
                    foreach (object o in sans)
                    {
                        var pair = o as System.Collections.IList;
                        if (pair == null || pair.Count < 2) continue;
                        // Only dNSName entries are compared, and other SAN kinds such as IP
                        // addresses are ignored.
                        if (Convert.ToInt32(pair[0]) != 2) continue; // 2 = DNS
                        hadSan = true;
                        if (Match(Convert.ToString(pair[1]), host)) return true;
                    }
                }
            }
            catch { }

            // Once any DNS SAN exists, the CN is not consulted even if it would match.
            if (hadSan) return false;

            try
            {
                var cns = leaf.SubjectDN.GetValueList(X509Name.CN);
                foreach (object o in cns)
                    if (Match(Convert.ToString(o), host)) return true;
            }
            catch { }

            return false;
        }

        // वाइल्डकार्ड सिर्फ़ पहले हिस्से के लिए - "*.a.b" वाला domain और "a.b" पर लागू नहीं होता।
        private static bool Match(string pattern, string host)
        {
            if (string.IsNullOrEmpty(pattern)) return false;
            pattern = pattern.TrimEnd('.').ToLowerInvariant();
            if (pattern == host) return true;
            if (pattern.StartsWith("*.", StringComparison.Ordinal))
            {
                int dot = host.IndexOf('.');
                // The wildcard replaces exactly one non-empty label, so "*.a.b" matches "x.a.b"
                // but not "a.b" or "y.x.a.b".
                return dot > 0 && host.Substring(dot + 1) == pattern.Substring(2);
            }
            return false;
        }

        /// <summary>
        /// अपनी list के अलावा जोड़े गए Root (DER)। Anchors पहली बार बनने से पहले ही जोड़ें।
        /// </summary>
        internal static readonly List<byte[]> ExtraRoots = new List<byte[]>();

        private static bool WindowsTrusts(List<byte[]> der)
        {
            try
            {
                var leaf = new System.Security.Cryptography.X509Certificates.X509Certificate2(der[0]);
                var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
                chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
                // The server's intermediates go into ExtraStore so Windows can build the path even
                // when they are not installed locally.
                for (int i = 1; i < der.Count; i++)
                    chain.ChainPolicy.ExtraStore.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(der[i]));
                return chain.Build(leaf);
            }
            catch { return false; }
        }
    }
}
