/*
 * Checks that Devanagari text converted by KrutiUnicode.FromUnicode is no longer detected as
 * Unicode Hindi and converts back unchanged, and that a string mixing a Unicode word with a
 * converted one is detected as mixed and normalized to all Unicode.
 */
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class KrutiUnicodeTests
    {
        [Theory]
        [InlineData("भारत")]
        [InlineData("हिंदी टाइपिंग परीक्षा")]
        [InlineData("कम्प्यूटर")]
        [InlineData("प्रिंटर और स्क्रीन")]
        public void Unicode_round_trips_through_kruti(string uni)
        {
            string kruti = KrutiUnicode.FromUnicode(uni);
            Assert.False(KrutiUnicode.IsUnicodeHindi(kruti));
            Assert.Equal(uni, KrutiUnicode.ToUnicode(kruti));
        }

        [Fact]
        public void Mixed_text_keeps_its_devanagari_words()
        {
            string kruti = KrutiUnicode.FromUnicode("भारत");
            Assert.True(KrutiUnicode.IsMixed("भारत " + kruti));
            Assert.Equal("भारत भारत", KrutiUnicode.NormalizeToUnicode("भारत " + kruti));
            Assert.True(KrutiUnicode.IsUnicodeHindi("भारत"));
        }
    }
}
