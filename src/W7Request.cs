using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Portal की हर request यहीं बनती है। https पर, जब Windows खुद server की chain नहीं मान पाता
    /// (पुराने Windows 7 की अधूरी Root list), तब W7Trust अपनी Root list से तय करता है।
    /// भरोसा न बने तो उसकी वजह LastErrorHint में रहती है, जिसे launcher "connect नहीं हो पाया" के बाद दिखाता है।
    /// </summary>
    internal static class W7Request
    {
        static volatile string _hint = "";

        /// <summary>"" या line break से शुरू होने वाला text (जैसे date-time सही करने की सलाह)।</summary>
        public static string LastErrorHint { get { return _hint ?? ""; } }

        public static HttpWebRequest Create(string url)
        {
            // नई request — पिछली वजह अब लागू नहीं
            _hint = "";
            var req = (HttpWebRequest)WebRequest.Create(url);
            if (req.RequestUri.Scheme == Uri.UriSchemeHttps)
            {
                string host = req.RequestUri.Host;
                req.ServerCertificateValidationCallback = (s, cert, chain, errors) => Trusted(host, cert, chain, errors);
            }
            return req;
        }

        static bool Trusted(string host, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            // System ने मान लिया तो बस
            if (errors == SslPolicyErrors.None) return true;
            try
            {
                // leaf पहले, फिर server / system की chain के बाकी certificates
                var der = new List<byte[]>();
                if (cert != null) der.Add(cert.GetRawCertData());
                if (chain != null)
                    foreach (X509ChainElement e in chain.ChainElements)
                    {
                        byte[] b = e.Certificate.RawData;
                        if (der.Count == 0 || !Same(der[0], b)) der.Add(b);
                    }
                W7Trust.Check(host, der);
                return true;
            }
            catch (W7NetError e)
            {
                _hint = e.Reason == W7NetError.Kind.Date
                    ? "\n" + e.Message + "।"
                    : "\nServer का certificate भरोसे लायक नहीं मिला (" + e.Message + ")।";
                DialogRescue.Log("https: " + host + " — " + e.Reason + ": " + e.Message);
            }
            catch (Exception e)
            {
                _hint = "\nServer का certificate पढ़ा नहीं जा सका (" + e.Message + ")।";
                DialogRescue.Log("https: " + host + " — " + e);
            }
            return false;
        }

        static bool Same(byte[] a, byte[] b)
        {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }
    }
}
