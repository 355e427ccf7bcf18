using System;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// HTTPS की अपनी जाँच (W7Trust) की गलती: Reason बताता है कि certificate पर भरोसा नहीं बना (Cert)
    /// या कंप्यूटर की तारीख / समय गलत है (Date)। W7Request इसे LastErrorHint में बदलता है।
    /// </summary>
    internal sealed class W7NetError : Exception
    {
        public enum Kind { Cert, Date }

        // Property "Kind" नाम नहीं ले सकती — enum का नाम वही है।
        public Kind Reason { get; private set; }

        public W7NetError(Kind kind, string message, Exception inner) : base(message, inner)
        {
            Reason = kind;
        }
    }
}
