using System;
using System.IO;
using System.Text;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    // Only the local refusals: every state below breaks exactly one of LocalValid's conditions.
    public class LicensingTests
    {
        static LicenseState State(string key, DateTime expires, DateTime checkedAt)
        {
            return new LicenseState { active = true, plan = "Pro", key = key, expires = expires.ToString("yyyy-MM-dd"), checkedAt = checkedAt };
        }

        [Fact]
        public void Expired_stale_or_inactive_states_are_refused_and_expiry_sticks()
        {
            DateTime now = DateTime.Now;
            Assert.False(Licensing.LocalValid(State("K-STALE", now.AddDays(30), now.AddDays(-8))));
            var inactive = State("K-OFF", now.AddDays(30), now); inactive.active = false;
            Assert.False(Licensing.LocalValid(inactive));

            Assert.False(Licensing.LocalValid(State("K-OLD", now.AddDays(-1), now)));
            Assert.True(Guard.IsExpired("K-OLD"));
            // the expired marker keeps the key refused even when the date is changed later
            Assert.False(Licensing.LocalValid(State("K-OLD", now.AddDays(30), now)));
            Assert.False(Licensing.ClockTampered);
        }

        [Fact]
        public void A_clock_set_back_is_refused()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor");
            Directory.CreateDirectory(dir);
            // the high-water mark says it was already a day later than now
            long ahead = DateTime.UtcNow.AddDays(1).Ticks;
            File.WriteAllText(Path.Combine(dir, "state.dat"), Convert.ToBase64String(Encoding.UTF8.GetBytes(ahead.ToString())));
            try
            {
                Assert.False(Licensing.LocalValid(State("K-CLOCK", DateTime.Now.AddDays(30), DateTime.Now)));
                Assert.True(Licensing.ClockTampered);
            }
            finally { Guard.ResyncClock(); }
            Assert.False(Guard.ClockRolledBack());
        }
    }
}
