/*
 * Records scores in ScoreStore and checks that it keeps the last score, best score and attempt
 * count per exercise. It keeps nothing for int.MinValue, and it toggles favourites.
 */
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class ScoreStoreTests
    {
        [Fact]
        public void Last_and_best_scores_and_favourites_are_kept()
        {
            ScoreStore.Record(9101, 12, 25);
            ScoreStore.Record(9101, 8, 25);
            ScoreStore.Entry e = ScoreStore.Get(9101);
            // Last is the newer score, 8; best is the higher one, 12.
            Assert.Equal(8, e.last); Assert.Equal(12, e.best); Assert.Equal(2, e.attempts);
            Assert.True(ScoreStore.Attempted(9101));

            ScoreStore.Record(int.MinValue, 25, 25);      // smart practice sittings keep no score
            Assert.Null(ScoreStore.Get(int.MinValue));

            Assert.False(ScoreStore.IsFavourite(9101));
            // Each toggle flips the favourite flag.
            ScoreStore.ToggleFavourite(9101);
            Assert.True(ScoreStore.IsFavourite(9101));
            ScoreStore.ToggleFavourite(9101);
            Assert.False(ScoreStore.IsFavourite(9101));
        }
    }
}
