/*
 * Opens the store, tries a coin pack with and without a paid receipt, watches a rewarded ad, drops
 * and regains focus, and runs the version check. Every test starts from a profile with lr_1_1
 * saved as "3". The local server is created before the session, so it is disposed after it,
 * because using blocks unwind in reverse order. Results are read from dialogs, user values, HUD
 * labels, log lines and the event lists kept by the ad, analytics, notification and purchase
 * classes.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Assets.SimpleAndroidNotifications;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>The store, ads and the outside services, each job through the game's own code. Every session points
/// the game's URLs at a file server on this machine, so no test reaches the internet.</summary>
public class StoreTests
{
    /// <summary>
    /// Only a request for exactly this path, on a server given a version, gets a 200.
    /// </summary>
    const string AppVersionFile = "/solitaire_2018/app_version_android.txt";

    /// <summary>The game's server on 127.0.0.1 (a free port): the version file, or nothing (404) when it is null.
    /// SOLITAIRE_URL_BASE points at it until disposed.</summary>
    sealed class LocalServer : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();
        /// <summary>
        /// A field initializer runs before the constructor body sets the variable, so Dispose can
        /// restore the earlier value, even when there was none.
        /// </summary>
        readonly string m_previousBase = Environment.GetEnvironmentVariable("SOLITAIRE_URL_BASE");

        public LocalServer(string appVersion = null)
        {
            // Binding port 0 lets the system choose a free port, and the probe stops at once so
            // the HTTP listener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string baseUrl = "http://127.0.0.1:" + port;
            m_listener.Prefixes.Add(baseUrl + "/");
            m_listener.Start();
            // A pool thread answers requests, so the constructor returns while serving goes on.
            Task.Run(() => Serve(appVersion));
            // The variable is set only after the listener has started, so a reader of the URL
            // finds a live server.
            Environment.SetEnvironmentVariable("SOLITAIRE_URL_BASE", baseUrl);
        }

        void Serve(string appVersion)
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and returning then ends the
                // loop.
                try { context = m_listener.GetContext(); } catch (Exception) { return; }
                // The body is the version text, or empty when there is none, and it is written
                // even with a 404.
                byte[] body = Encoding.UTF8.GetBytes(appVersion ?? "");
                context.Response.StatusCode = appVersion != null && context.Request.Url.AbsolutePath == AppVersionFile ? 200 : 404;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SOLITAIRE_URL_BASE", m_previousBase);
            m_listener.Close();
        }
    }

    /// <summary>
    /// Checks both the user's coin count and the HUD label, so a grant that reaches only one of
    /// them fails.
    /// </summary>
    static void AssertCoins(GameSession game, int coins)
    {
        Assert.Equal(coins, game.User.m_coins);
        Assert.Equal(coins.ToString(), game.Find("hud_top_coins(Clone)").transform.Find("text_label").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void MapCoinsButtonOpensTheStore()
    {
        using (new LocalServer())
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 6", "press buy_coins_button", "wait 2");
            Assert.NotNull(Globals.gGameApp.GetDialog(DialogTypes.STORE_DIALOG));
            string screen = game.Show();
            // The screen text holds an object's name followed by its quoted label.
            Assert.Contains("count_text \"200\"", screen);
            Assert.Contains("header_text_label \"" + Globals.gGameApp.GetGameText(TranslateConstants.STORE_HEADER_TEXT) + "\"", screen);
            game.Do("press button_buy#4", "wait 2"); // More: the two big coin packs
            // Reads the price under button_buy on the coin tiles 1 to 5, in tile order.
            string[] prices = Enumerable.Range(1, 5).Select(k => game.Find("store_dialog_tile_coins_" + k).transform.Find("button_buy/text_label").GetComponent<UnityEngine.UI.Text>().text).ToArray();
            Assert.Equal(new[] { "1.99", "3.99", "6.99", "19.99", "39.99" }, prices);
            game.Do("press button_close", "wait 2");
            Assert.Null(Globals.gGameApp.GetDialog(DialogTypes.STORE_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void CoinPackIsNotPaidAndGrantsNothing()
    {
        using (new LocalServer())
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            // The 0.2 s wait ends while the purchase is still pending, so the wait dialog can be
            // seen before it closes.
            game.Do("wait 6", "press buy_coins_button", "wait 2", "press button_buy", "wait 0.2");
            Assert.NotNull(Globals.gGameApp.GetDialog(DialogTypes.WAIT_DIALOG));
            game.Do("wait 3");
            Assert.Null(Globals.gGameApp.GetDialog(DialogTypes.WAIT_DIALOG));
            Assert.Contains(DevToDev.Analytics.Events, e => e.StartsWith("start_real_purchase") && e.Contains(MyConstants.COINS200_SKU));
            Assert.Equal(0, game.User.GetRealPurchasesCount());
            // 50 is the profile's starting coin count, unchanged because nothing was paid.
            AssertCoins(game, 50);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void PaidPurchaseIsRefusedByTheReceiptCheck()
    {
        using (new LocalServer())
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 6", "press buy_coins_button", "wait 2");
            // The receipt has three layers: the order JSON is serialized as a string into the
            // payload next to a signature, and the payload is serialized as a string into the
            // receipt.
            string json = "{\"orderId\":\"GPA.3300-0000-0000-00001\",\"packageName\":\"com.ixlera.solitaire2018\",\"productId\":\"com.ixlera.solitaire2018coins200\",\"purchaseTime\":1530000000000,\"purchaseState\":0,\"purchaseToken\":\"token\"}";
            string payload = "{\"json\":" + System.Text.Json.JsonSerializer.Serialize(json) + ",\"signature\":\"" + Convert.ToBase64String(new byte[256]) + "\"}";
            string receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.3300-0000-0000-00001\",\"Payload\":" + System.Text.Json.JsonSerializer.Serialize(payload) + "}";
            // The paid answer is queued before the buy button is pressed, so the next purchase
            // receives this receipt.
            StandInStore.AnswerNextPurchasePaid(receipt);
            game.Do("press button_buy", "wait 3");
            Assert.Null(Globals.gGameApp.GetDialog(DialogTypes.WAIT_DIALOG));
            Assert.Contains(game.Log, l => l.Contains("Invalid receipt, not unlocking content"));
            Assert.Contains("invalid_receipt", DevToDev.Analytics.Events);
            Assert.DoesNotContain(DevToDev.Analytics.Events, e => e.StartsWith("real_payment"));
            Assert.Empty(Facebook.Unity.FB.LoggedPurchases);
            Assert.Equal(0, game.User.GetRealPurchasesCount());
            AssertCoins(game, 50);
            // After the refusal the store dialog stays open.
            Assert.NotNull(Globals.gGameApp.GetDialog(DialogTypes.STORE_DIALOG));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void WatchedAdGivesTheRewardDialogsCoins()
    {
        using (new LocalServer())
        using (GameSession game = new GameSession(("lr_1_1", "3"), ("lr_2_7", "3")))
        {
            game.Do("wait 6", "press level_icon_button(Clone)", "wait 2", "press button_ad", "wait 3");
            Assert.Equal(new[] { "rewardedVideo" }, Advertisement.Shown);
            Assert.NotNull(game.Find("ad_reward_dialog(Clone)"));
            Assert.Equal("3", game.Find("coin_count_text").GetComponent<UnityEngine.UI.Text>().text);
            game.Do("press button_ok", "wait 3");
            Assert.Null(Globals.gGameApp.GetDialog(DialogTypes.AD_REWARD_DIALOG));
            // 50 saved coins plus the 3 shown in the reward dialog gives 53.
            AssertCoins(game, 53);
            Assert.Equal(1, game.User.GetIntFlag("ads_shown_count", 0));
            Assert.Contains("ad_was_shown", DevToDev.Analytics.Events);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void LosingFocusSchedulesNotificationsAndGainingItCancelsThem()
    {
        using (new LocalServer())
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 6", "focus 0");
            // Texts 560 through 565, six in all; only notifications with one of these messages are
            // timed here.
            string[] comeBackTexts = Enumerable.Range(560, 6).Select(Globals.gGameApp.GetGameText).ToArray();
            // In order the delays are 44, 66, 88 and 110 hours, each 22 hours after the one
            // before.
            Assert.Equal(new[] { 44.0, 66.0, 88.0, 110.0 }, NotificationManager.Scheduled.Where(n => comeBackTexts.Contains(n.message)).Select(n => n.delay.TotalHours));
            Assert.Single(NotificationManager.Scheduled, n => n.message == Globals.gGameApp.GetGameText(600) || n.message == Globals.gGameApp.GetGameText(601));
            // Every scheduled notification, the reminders and the one with text 600 or 601,
            // carries text 0 as its title.
            Assert.All(NotificationManager.Scheduled, n => Assert.Equal(Globals.gGameApp.GetGameText(0), n.title));
            // Regaining focus empties the whole scheduled list.
            game.Do("wait 1", "focus 1", "wait 1");
            Assert.Empty(NotificationManager.Scheduled);
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void NewerVersionOnTheServerShowsTheUpdateDialog()
    {
        using (new LocalServer("5.02"))
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 6");
            Assert.NotNull(Globals.gGameApp.GetDialog(DialogTypes.UPDATE_AVAILABLE_DIALOG));
            Assert.Contains(Globals.gGameApp.GetGameText(785), game.Show());
            game.Do("press button_download", "wait 2");
            Assert.Null(Globals.gGameApp.GetDialog(DialogTypes.UPDATE_AVAILABLE_DIALOG));
            // The download button is checked only through the logged OpenURL line.
            Assert.Contains(game.Log, l => l.Contains("OpenURL: http://play.google.com/store/apps/details?id=com.ixlera.solitaire2018"));
            Assert.Empty(game.Exceptions);
        }
    }

    [Fact]
    public void OlderVersionWithALongerSecondPartShowsNoUpdateDialog()
    {
        using (new LocalServer("4.123"))
        using (GameSession game = new GameSession(("lr_1_1", "3")))
        {
            game.Do("wait 6");
            // This log line shows the file was fetched and read, so the missing dialog comes from
            // the version compare and not from a failed request.
            Assert.Contains(game.Log, l => l.Contains("versionFromFile - 4.123"));
            Assert.Null(Globals.gGameApp.GetDialog(DialogTypes.UPDATE_AVAILABLE_DIALOG));
        }
    }
}
