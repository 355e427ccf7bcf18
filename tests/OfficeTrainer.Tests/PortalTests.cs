using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class PortalTests
    {
        /// <summary>
        /// The program's own product id, as its real calls send it.
        /// </summary>
        static string Pid { get { return Licensing.ProductId; } }

        [Fact]
        public void Sync_and_exams_bring_the_portal_content()
        {
            StandIn.Up();
            var list = Api.Sync(Pid);
            // Single fails the test if either id is missing or repeated.
            ExerciseInfo word = list.Single(e => e.id == 101), paid = list.Single(e => e.id == 102);
            Assert.True(word.HasContent);
            Assert.Equal("bold_para", word.questions[0].check_type);
            Assert.False(paid.HasContent);                               // paid: a placeholder

            var exams = Api.Exams(Pid);
            Assert.Equal(new[] { "rssb_ldc", "hc_clerk" }, exams.Select(e => e.code));
            Assert.Equal(new[] { 201, 301, 501 }, exams[1].ids);
            Assert.Equal(2, exams[0].Count("word"));
            Assert.True(exams[1].PptOn);
        }

        [Fact]
        public void The_licence_never_asks_the_server_of_the_setting_and_the_plan_stays_free()
        {
            // With the portal stopped, its port is free for the listener below.
            StandIn.Down();
            // on the port that settings.txt names: a listener that would grant any key
            int asked = 0;
            var grant = new HttpListener();
            // The prefix is the server root on the port settings.txt names, so a request to any
            // path there would be answered.
            grant.Prefixes.Add(Api.BaseUrl.Replace("office/api", ""));
            grant.Start();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                byte[] yes = Encoding.UTF8.GetBytes(@"{""ok"":true,""msg"":"""",""data"":{""plan"":""FAKE"",""key"":""ABCD1234EFGH5678"",""expires"":""2099-12-31""}}");
                // Each request is counted and gets a grant; the loop ends when Close makes
                // GetContext throw.
                try { while (true) { HttpListenerContext c = grant.GetContext(); asked++; c.Response.OutputStream.Write(yes, 0, yes.Length); c.Response.Close(); } }
                catch { }
            });
            try
            {
                // Both licence calls fail with a network error, and the listener on the settings
                // port sees no request at all.
                Assert.Throws<WebException>(() => Api.Status(Pid));
                Assert.Throws<WebException>(() => { string msg; LicenseState lic; Api.Activate("ABCD1234EFGH5678", Pid, out msg, out lic); });
                Assert.Equal(0, asked);
                // Nothing is stored locally, so the local licence is not valid.
                Assert.False(Licensing.LocalValid(Licensing.LoadLocal()));
            }
            finally { grant.Close(); StandIn.Up(); }
        }

        [Fact]
        public void Register_allots_rolls_and_submit_ranks_the_results()
        {
            StandIn.Up();
            Assert.Contains(LiveApi.List(), t => t.Id == 7 && t.MinWord == 5);
            // Two registrations for published test 7 receive distinct rolls.
            LiveApi.StartInfo a = LiveApi.Register(7, "Asha"), b = LiveApi.Register(7, "Ravi");
            Assert.True(a.Ok && b.Ok && !a.Offline);
            Assert.NotEqual(a.Roll, b.Roll);
            Assert.True(a.Word.HasContent && a.Hi.paragraphs.Count == 1);

            string err;
            // Submit returns 1 when the portal accepts the marks.
            Assert.Equal(1, LiveApi.Submit(7, a.AttemptId, a.Roll, "Asha", new LiveApi.Marks { Hi = 20, Word = 20 }, out err));
            Assert.Equal(1, LiveApi.Submit(7, b.AttemptId, b.Roll, "Ravi", new LiveApi.Marks { En = 25, Excel = 25 }, out err));
            var now = LiveApi.Attempts(7);
            // Ranks are read again from the portal after both submits.
            Assert.Equal(2, now.Single(x => x.Id == a.AttemptId).Rank);      // Ravi is ahead now
            Assert.Equal(1, now.Single(x => x.Roll == b.Roll).Rank);

            Assert.False(LiveApi.Register(9, "Asha").Ok);                     // not published
            // A roll that does not match the attempt is rejected with -1 and an error text.
            Assert.Equal(-1, LiveApi.Submit(7, a.AttemptId, "WRONG", "Asha", new LiveApi.Marks(), out err));
            Assert.False(string.IsNullOrEmpty(err));
        }

        [Fact]
        public void The_update_is_seen_and_its_installer_fetched()
        {
            StandIn.Up();
            AppUpdater.Info info = AppUpdater.Check();
            Assert.True(info.Available && !info.Mandatory);
            Assert.Equal("9.9", info.Version);
            int last = -1;
            // The progress callback sees 100 at the end; this cancel check always answers false.
            string path = AppUpdater.Download(info, p => last = p, () => false);
            Assert.Equal(info.Size, new FileInfo(path).Length);
            Assert.Equal(100, last);
            // A cancel check that answers true makes Download return null.
            Assert.Null(AppUpdater.Download(info, p => { }, () => true));    // cancelled

            // CheckedRecently is false until MarkChecked is called.
            Assert.False(AppUpdater.CheckedRecently());
            AppUpdater.MarkChecked();
            Assert.True(AppUpdater.CheckedRecently());
            AppUpdater.Skip("9.9");
            // Skip matches the exact version string, so skipping 9.9 does not cover 9.10.
            Assert.True(AppUpdater.Skipped("9.9") && !AppUpdater.Skipped("9.10"));
        }

        [Fact]
        public void With_the_server_down_every_call_ends_as_its_callers_expect()
        {
            StandIn.Down();
            try
            {
                // Sync throws the connection failure, and Why turns it into the message shown to
                // the user.
                var ex = Assert.Throws<WebException>(() => Api.Sync(Pid));
                Assert.StartsWith("Server तक connection नहीं बना", Api.Why(ex));
                Assert.Equal("", W7Request.LastErrorHint);
                // The other clients return null or an empty list instead of throwing.
                Assert.Null(LiveApi.List());
                Assert.Empty(LiveApi.Attempts(7));
                Assert.Null(LiveApi.Register(4242, "Asha"));                  // no content kept for it
                Assert.Null(AppUpdater.Check());
                Assert.Null(AppUpdater.Download(new AppUpdater.Info { Url = "update_file.php", Version = "9.9" }, p => { }, () => false));
            }
            finally { StandIn.Up(); }
        }
    }
}
