/*
 * Writes a cross-promotion.json and a local promo image into the data folder, boots the game and
 * follows the in-house promotion: the room picked from the advertising id, showing the other app
 * from its cached image, closing it with back, the hourly cap on showing it again, and the click
 * that opens the store and reports to a server. Boot waits for the log line of the id-based draw
 * before booting, and Until paces frames with short sleeps because file and network work runs in
 * real time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class CrossPromotionTests
{
    const string OtherLink = "market://details?id=com.other.puzzle";
    static readonly byte[] Image = { 0x89, (byte)'P', (byte)'N', (byte)'G', 7, 7 };

    /// <summary>
    /// Each item gets a 0 and a 100 roll-out variant sharing one image, app link and market link,
    /// and the first item is this app itself.
    /// </summary>
    static void Write(string data, string server = "http://127.0.0.1:9/", string appLink = OtherLink, string market = "", bool autoClose = false, int capsHours = 0)
    {
        File.WriteAllBytes(Path.Combine(data, "promo.png"), Image);
        object Variant(int rollOut, string link) => new { roll_out = rollOut, image_link = "file://" + Path.Combine(data, "promo.png"), video_link = "", app_link = link, market_link = market };
        object Item(string id, string link) => new { bundle_id = id, app_name = id, variants = new[] { Variant(0, link), Variant(100, link) } };
        File.WriteAllText(Path.Combine(data, "cross-promotion.json"), JsonConvert.SerializeObject(new
        {
            index_update = 3, roll_out = 50, type = "loop", caps_type = capsHours > 0 ? "hours" : "none", caps = capsHours, loading_type = 0, time_wait_ads = 30, time_wait_video = 5,
            screen_ratio = 0.75, video_screen_ratio = 1, loop_video = false, is_auto_close = autoClose, server_link = server,
            cross_items = new[] { Item(HostSettings.identifier, "market://details?id=" + HostSettings.identifier), Item("com.other.puzzle", appLink) }
        }));
    }

    static bool Shown(TestGame t) => t.scene.Screen().Contains("imageCross");

    // Files and the report server answer in real time, while frames run faster than that.
    static void Until(TestGame t, Func<bool> condition) => t.RunUntil(() => { Thread.Sleep(2); return condition(); }, 10);

    static TestGame Boot(Action<string> prepare, bool online = false, string advertisingId = "38a7c1f0-5b2e-4d19-9c6a-0f3e2b7d4a61")
    {
        var t = new TestGame(prepare, online);
        HostSettings.advertisingId = advertisingId;
        HostLog.lines.Clear();
        // The log is cleared first so this wait sees only this game's draw by advertising id.
        Until(t, () => HostLog.lines.Any(l => l.StartsWith("InHouse-CrossPromotion:GetRandByAdsId")));
        return t.Boot();
    }

    // The first two digits of the advertising id against roll_out 50: in-house room, the other room, none.
    [Theory]
    [InlineData("38a7c1f0-5b2e-4d19-9c6a-0f3e2b7d4a61", "CRInhouse_Active")]
    [InlineData("97b1c2f0-5b2e-4d19-9c6a-0f3e2b7d4a61", "CRInhouse_NotUse")]
    [InlineData("", "CRInhouse_None")]
    public void TheRoomFollowsTheAdvertisingId(string advertisingId, string atBoot)
    {
        var t = Boot(d => Write(d), false, advertisingId);
        Assert.Contains(Analytics.events, e => e.name == atBoot);
        // Only the active room waits for the promotion to appear; the other rooms must not show
        // it.
        if (atBoot == "CRInhouse_Active") Until(t, () => Shown(t));
        else Assert.False(Shown(t));
    }

    // With a cap of an hour, the promotion shown at boot is not shown again.
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void BootShowsTheOtherAppFromItsCachedImageAndBackClosesIt(int capsHours)
    {
        var t = Boot(d => Write(d, capsHours: capsHours));
        Until(t, () => Shown(t));
        Assert.True(GameUIManager.isShowingPromotionCross);
        // The impression names the other app's link, so this app's own item is not the one shown.
        Assert.Contains(Analytics.events, e => e.name == "CRInhouse_Impression" && (string)e.data["link"] == OtherLink && (string)e.data["index_update"] == "1");
        Assert.Equal(Image, File.ReadAllBytes(Path.Combine(t.data, "AmaCross", "promo.jpg")));

        t.scene.Command("back");
        t.Run(1);
        Assert.False(Shown(t) || GameUIManager.isShowingPromotionCross);
        Assert.Equal(1, PlayerPrefs.GetInt("Ama_CR_Index"));

        // ShowAds asks for the promotion again: with a one-hour cap it logs that it is within the
        // cap and shows nothing, otherwise it shows it again from the cached image.
        t.scene.root.GetComponentInChildren<CRTest>().ShowAds();
        if (capsHours > 0)
        {
            Until(t, () => HostLog.lines.Any(l => l.StartsWith("InHouse-CrossPromotion:In Time Caps:")));
            t.Run(1);
            Assert.False(Shown(t));
            return;
        }
        Until(t, () => Shown(t));
        Assert.Contains("[Warning] ShowAds->Call In house Ads automaticaly", HostLog.lines);
        Assert.Contains("InHouse-CrossPromotion:Use Cache Image CR", HostLog.lines);
    }

    [Fact]
    public void AClickOpensTheStoreAndTheImpressionAndClickReachTheReportServer()
    {
        // Binding port 0 lets the system pick a free port, which the HttpListener takes once the
        // probe stops.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        var server = new HttpListener();
        server.Prefixes.Add(root);
        server.Start();
        // Each request's path and body is queued from the listener loop on another thread, hence
        // the concurrent queue.
        var reports = new ConcurrentQueue<(string path, string body)>();
        Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var c = await server.GetContextAsync();
                reports.Enqueue((c.Request.Url.AbsolutePath, new StreamReader(c.Request.InputStream).ReadToEnd()));
                c.Response.Close();
            }
        });
        try
        {
            var t = Boot(d =>
            {
                // The report server is root, the app link points at its /track path, the market
                // link is the store link, and auto-close is on.
                Write(d, root, root + "track", OtherLink, true);
                // The install was reported before; else that report goes, before the config is read, to the address in the code.
                File.WriteAllText(Path.Combine(d, "PlayerPrefs.json"), "{\"Ama_CR_Initialed\":1}");
            }, true);
            Until(t, () => Shown(t));
            t.scene.Press("imageCross");
            // Three requests are expected: two /addInteraction reports and the app link's hit on
            // /track.
            Until(t, () => reports.Count == 3);
            // The URL opened is the market link, not the app link.
            Assert.Equal(OtherLink, Application.openedUrls.Last());
            Assert.False(Shown(t));
            // Sorting by type makes the check independent of arrival order; types 0 and 1 both
            // name the other app as the target.
            var actions = reports.Where(r => r.path == "/addInteraction").Select(r => JObject.Parse(r.body)).OrderBy(a => (int)a["interact"]["type"]).ToList();
            Assert.Equal(new[] { 0, 1 }, actions.Select(a => (int)a["interact"]["type"]));
            Assert.All(actions, a => Assert.Equal("com.other.puzzle", (string)a["to"]["bundleID"]));
            Assert.Equal(HostSettings.advertisingId, (string)actions[1]["adsID"]);
            Assert.Contains(reports, r => r.path == "/track");
        }
        finally
        {
            // Stopping the listener ends the accept loop, whose pending wait then fails inside the
            // background task.
            server.Stop();
        }
    }
}
