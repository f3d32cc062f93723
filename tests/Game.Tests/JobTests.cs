/*
 * Drives each job of the game end to end through the GameTest harness. A test loads a scene, feeds
 * typed commands and steps or runs the frame loop until some shown text, scene or flag changes,
 * then checks the outcome against the stub server through Api. All tests share one server, one
 * PlayerPrefs file and the users from ServerFixture, so the update test puts back the ETag it
 * changed and EnterGame first claims leftover winnings. Round tests wait for an open round with
 * enough time left, then compare what was drawn with the finished session the server reports. The
 * helpers at the end look up a round's result and compare rotations modulo 360.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// One test for each job the game does, each asserting the result the job exists for.
public class JobTests : GameTest
{
    // 1. Splash: decorative images stop taking raycasts, the image blinks, the login page opens after 5 s.
    [Fact]
    public void Start_BlinksThenOpensLoginAfterFiveSeconds()
    {
        // The clock starts before Load, so the measured time includes building the scene and its
        // first frame.
        var clock = Stopwatch.StartNew();
        Load("StartPage");
        // Checked right after the first frame, when Start has already run.
        Assert.False(Go("Background").GetComponent<Image>().raycastTarget);
        Image blink = Go("BlinkingImage").GetComponent<Image>();
        // The blink must go off within half a second and come back within 1.5 s, so an image left
        // steadily on or off fails.
        Until(() => !blink.enabled, 0.5f, "the image to blink off");
        Until(() => blink.enabled, 1.5f, "the image to blink on");
        Until(() => Scene == "LoginPage", 6, "the login page");
        // The switch must come between 4.9 and 6 s, so a page that opens early fails as well as
        // one that opens late.
        Assert.InRange(clock.Elapsed.TotalSeconds, 4.9, 6);
        // Finding UsernameInput shows the login page's objects were built, not only that the scene
        // name changed.
        Assert.NotNull(EngineHost.Find("UsernameInput"));
    }

    // 2. Update check: the first run keeps the served ETag; a changed one downloads the file, and
    // when the installer can't be started the login opens and the update is offered again.
    [Fact]
    public void UpdateCheck_KeepsETagThenDownloadsChangedFile()
    {
        // A HEAD request reads the served ETag without the body; ToString keeps the quotes, and
        // the comparison below expects the game to store it in the same form.
        string etag = Api.Http.Send(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Head,
            ServerFixture.BaseUrl + "/main/game.exe")).Headers.ETag.ToString();
        // With no stored ETag there is nothing to compare against, and the game is expected to
        // store the served value and go straight to the prompt.
        PlayerPrefs.DeleteKey("EXE_ETAG");
        Load("LoginPage");
        Until(() => Text("MessageText") == "Please Now Login", 10, "the login prompt");
        Assert.Equal(etag, PlayerPrefs.GetString("EXE_ETAG", ""));

        // A different stored value makes the check treat the served file as changed.
        PlayerPrefs.SetString("EXE_ETAG", "\"an older build\"");
        PlayerPrefs.Save();
        // Reset rebuilds the world so the login page runs its update check again with the changed
        // preference.
        EngineHost.Reset();
        Load("LoginPage");
        // Starting the Windows installer that follows fails here.
        Until(() => Text("MessageText") == "Download complete! Installing...", 10, "the download");
        // The download must land in temporaryCachePath under this name and match the stub's file
        // byte for byte.
        string file = Path.Combine(Application.temporaryCachePath, "FunMindSP_Setup.exe");
        Assert.Equal(File.ReadAllBytes(Path.Combine(ServerFixture.Root, "stubs", "server", "updates", "game.exe")), File.ReadAllBytes(file));
        // When starting the installer fails, the page has to fall back to the prompt with a usable
        // Enter button.
        Until(() => Text("MessageText") == "Please Now Login", 5, "the login after the failed start");
        Assert.True(Go("EnterButton").GetComponent<Button>().interactable);
        // The old ETag is kept after the failed install, so the next start finds the file changed
        // and downloads again.
        Assert.Equal("\"an older build\"", PlayerPrefs.GetString("EXE_ETAG", ""));
        // Restores the served ETag so later tests that open the login page do not download.
        PlayerPrefs.SetString("EXE_ETAG", etag);
        PlayerPrefs.Save();
    }

    // 3. Login: Tab moves to the password, Enter logs in, the token is saved, the inactivity
    // count reset, the socket connected and the dashboard opened.
    [Fact]
    public void Login_SavesTokenConnectsAndOpensDashboard()
    {
        // Logging in through the API before the page opens means its socket logout cannot touch
        // the UI session started later.
        decimal balance = Api.Balance(Api.Login("player2"));
        // A nonzero count, with -1 as the read default, shows that the login resets the key to 0
        // rather than leaving it missing or unchanged.
        PlayerPrefs.SetInt("InactivityCount", 2);
        PlayerPrefs.Save();
        LoginPage();
        Do("type UsernameInput player2", "key Tab");
        // One frame lets the Tab key move the selection before it is checked.
        EngineHost.Step();
        Assert.Same(Go("PasswordInput"), EventSystem.current.currentSelectedGameObject);
        Do("type PasswordInput " + Api.Password("player2"), "key Enter");
        Until(() => Scene == "Dashboard", 10, "the dashboard");
        // Reading the balance with the token the game saved proves that token is accepted for the
        // same account.
        Assert.Equal(balance, Api.Balance(Token));
        Assert.Equal(0, PlayerPrefs.GetInt("InactivityCount", -1));
        Until(() => SocketService.Instance.IsConnected, 5, "the socket");
    }

    // 4. A login elsewhere while on the login page logs this one out with the reason shown; the
    // login page stays.
    [Fact]
    public void ForcedLogout_ClearsTokenAndShowsReason()
    {
        LoginPage();
        Do("type UsernameInput player3", "type PasswordInput " + Api.Password("player3"), "click EnterButton");
        Until(() => SocketService.Instance.IsConnected, 5, "the socket");
        // The server logs out the open sockets of a user who logs in again, so this API login
        // forces the logout the test waits for.
        Api.Login("player3");
        // Waiting until the message differs from the success text skips the moment before the
        // logout arrives.
        Until(() => Token == "" && Text("MessageText") != "Login successful!", 3, "the logout");
        Assert.Equal("You have been logged out. Reason: concurrent_login", Text("MessageText"));
        Assert.False(SocketService.Instance.IsConnected);
        // A destroyed Unity object compares as false, so holding this instance across RunFor
        // reveals whether the page was rebuilt.
        var page = UnityEngine.Object.FindObjectOfType<LoginPageScript>();
        EngineHost.RunFor(3f);
        Assert.Equal("LoginPage", Scene);
        Assert.False(page); // the login page was reloaded by ReturnToLogin
        // No BalanceText anywhere shows the dashboard was never opened.
        Assert.Null(EngineHost.FindAny("BalanceText"));
    }

    // 5. The dashboard shows the balance and the refresh button fetches it again.
    [Fact]
    public void Dashboard_ShowsAndRefreshesBalance()
    {
        LogIn("shop1");
        decimal balance = Api.Balance(Token);
        // The dashboard formats the balance with two decimals, so the API value is compared in F2
        // form.
        Until(() => Text("BalanceText") == balance.ToString("F2"), 5, "the balance");
        // player1 sends 7 points to shop1 behind the game's back, using shop1's account id and
        // PIN.
        Api.Send("POST", "/api/transfer-requests", Api.Login("player1"),
            new { to_user_id = Api.Id("shop1"), amount = 7, pin = Api.Pin("shop1"), description = "test" });
        EngineHost.RunFor(0.3f);
        // After 0.3 s the shown balance is still the old one, so the dashboard does not refresh on
        // its own.
        Assert.Equal(balance.ToString("F2"), Text("BalanceText"));
        Do("click RefreshButton");
        Until(() => Text("BalanceText") == (balance + 7).ToString("F2"), 5, "the refreshed balance");
    }

    // 6. Transfer panel: open, Tab, transfer, balance and history refreshed, close.
    [Fact]
    public void TransferPanel_MovesPointsAndRefreshesDashboard()
    {
        // The receiver's balance is read first, before player1's UI login.
        decimal to = Api.Balance(Api.Login("player2"));
        LogIn("player1");
        decimal from = Api.Balance(Token);
        Do("click TransferOpenButton");
        EngineHost.Step();
        Assert.True(Go("TransferPanel").activeSelf);
        Do("type TransferAccountInput " + Api.Id("player2"), "key Tab");
        EngineHost.Step();
        // Focus is checked only after two frames.
        EngineHost.Step();
        Assert.Same(Go("TransferPinInput"), EventSystem.current.currentSelectedGameObject);
        Do("type TransferPinInput " + Api.Pin("player2"), "type TransferAmountInput 15", "click TransferButton");
        Until(() => Text("TransferResponseText") == "Transfer successful!", 5, "the transfer");
        // Both sides move by exactly 15: the sender down and the receiver up.
        Assert.Equal(from - 15, Api.Balance(Token));
        Assert.Equal(to + 15, Api.Balance(Api.Login("player2")));
        Until(() => Text("BalanceText") == (from - 15).ToString("F2"), 5, "the new balance");
        // History lines read "from -> to  amount  status" with two spaces between fields, and the
        // newest transfer comes first.
        Until(() => Text("HistoryText").StartsWith($"{Api.Id("player1")} -> {Api.Id("player2")}  15.00  completed"), 5, "the history");
        Do("click TransferCloseButton");
        EngineHost.Step();
        // Find returns only active objects, so null means the panel was hidden.
        Assert.Null(EngineHost.Find("TransferPanel"));
    }

    // 7. Transfer section: a transfer shows the server's message; close hides the panel.
    [Fact]
    public void TransferSection_MovesPointsAndShowsServerMessage()
    {
        LogIn("player2");
        decimal from = Api.Balance(Token);
        Do("type SectionAccountInput " + Api.Id("player3"), "type SectionPinInput " + Api.Pin("player3"),
            "type SectionAmountInput 4", "click SectionTransferButton");
        // The expected text names the receiving user and the amount, so it comes from the server
        // and not from a fixed client message.
        Until(() => Text("SectionResponseText") == "Transferred 4 points to player3", 5, "the server's message");
        Assert.Equal(from - 4, Api.Balance(Token));
        // The amount field is emptied after a successful transfer.
        Assert.Equal("", Go("SectionAmountInput").GetComponent<TMPro.TMP_InputField>().text);
        Do("click SectionCloseButton");
        EngineHost.Step();
        Assert.Null(EngineHost.Find("SectionPanel"));
    }

    // 8. The history lists the user's transfers, newest first, as the server has them.
    [Fact]
    public void History_ListsTransfersNewestFirst()
    {
        string shop = Api.Login("shop1");
        // Two transfers, 2 and then 3 points, make the 3-point one the newest.
        foreach (int amount in new[] { 2, 3 })
            Api.Send("POST", "/api/transfer-requests", shop, new { to_user_id = Api.Id("player3"), amount, pin = Api.Pin("player3"), description = "test" });
        LogIn("player3");
        int count = Api.Get("/api/transfer-requests", Token).GetArrayLength();
        // The history is complete once its line count matches the number of transfers the API
        // returns for player3.
        Until(() => Text("HistoryText") is string h && h != "" && h.Split('\n').Length == count, 5, "the history");
        string[] lines = Text("HistoryText").Split('\n');
        // The newest line carries today's date in yyyy-MM-dd form after the status.
        Assert.StartsWith($"{Api.Id("shop1")} -> {Api.Id("player3")}  3.00  completed  {DateTime.Now:yyyy-MM-dd}", lines[0]);
        Assert.StartsWith($"{Api.Id("shop1")} -> {Api.Id("player3")}  2.00  completed", lines[1]);
    }

    // 9. The diamond's shines light in turn; the close button (glowing) and Escape quit.
    [Fact]
    public void Dashboard_ShinesAndQuitsOnCloseOrEscape()
    {
        Load("Dashboard");
        var lit = new List<string>();
        EngineHost.RunUntil(() =>
        {
            // Sampled every frame: at most one shine may be lit at any moment.
            string[] on = new[] { "Shine1", "Shine2", "Shine3" }.Where(s => Go(s).GetComponent<Image>().enabled).ToArray();
            Assert.True(on.Length <= 1);
            // A shine is recorded only when it differs from the last one recorded, so a shine that
            // stays lit across several frames counts once.
            if (on.Length == 1 && (lit.Count == 0 || lit[^1] != on[0])) lit.Add(on[0]);
            return lit.Count >= 4;
        }, 2);
        // The order must wrap from Shine3 back to Shine1 within 2 s.
        Assert.Equal(new[] { "Shine1", "Shine2", "Shine3", "Shine1" }, lit);

        Do("click CloseButton");
        EngineHost.Step();
        // One frame after the click the close button shows its glow sprite, before the quit.
        Assert.Equal("CloseButtonGlow", Sprite("CloseButton"));
        Assert.True(Quits(1.5f), "quit after the close button");

        // The quit ended the frame loop, so the world is rebuilt for the Escape case.
        EngineHost.Reset();
        Load("Dashboard");
        Do("key Escape");
        Assert.True(Quits(1.5f), "quit after Escape");
    }

    // 10. Fun Target: bets on every number by click, digit key and hold, Bet OK, the reel stops on
    // the result, Take (Space) claims the win, left past the next round's end.
    [Fact]
    public void FunTarget_RoundWinsAndTakes()
    {
        OpenGame("player1", "FunTarget");
        decimal before = Api.Balance(Token);
        Assert.Equal(before, Number("ScoreText"));
        // Click steps a frame after each command, placing one default-chip bet on each of Number0
        // to Number7.
        Click(Enumerable.Range(0, 8).Select(i => "Number" + i).ToArray());
        // Digit key 8 places a single bet; the hold on Number9 lasts 1 s and bets repeatedly.
        Do("key 8", "hold Number9 1");
        EngineHost.Step();
        float release = Time.time + 1;
        string held;
        // Records Number9's count each frame until the hold ends, leaving the last value seen
        // while it was held.
        do { held = Text("Number9Count"); EngineHost.Step(); } while (Time.time < release);
        Assert.Equal(held, Text("Number9Count")); // the release after a hold adds no bet
        decimal[] stakes = Enumerable.Range(0, 10).Select(i => Number($"Number{i}Count")).ToArray();
        Assert.Equal(1, stakes[8]);
        // A 1 s hold is expected to give between 3 and 8 bets.
        Assert.InRange(stakes[9], 3, 8);
        // The shown score drops by the total stake locally, before Bet OK sends anything.
        Assert.Equal(before - stakes.Sum(), Number("ScoreText"));
        Click("BetOkButton");
        Until(() => Text("InstructionText") == "Your Bet Has Been Accepted.", 5, "the bet");
        // The server balance matches only after the bet is accepted.
        Assert.Equal(before - stakes.Sum(), Api.Balance(Token));
        // The round id is taken now, while the bet's session is still the active one.
        string round = Api.Session("fun_target", Token).GetProperty("session").GetProperty("id").GetString();

        Until(() => Text("InstructionText") == "Congratulations!!! You Win.", 45, "the spin");
        EngineHost.RunFor(0.2f);
        int number = int.Parse(Result("fun_target", round).GetProperty("number").GetString());
        // Expected reel rotation for each number, indexed by the drawn number.
        float[] angles = { 355, 30, 65, 100, 135, 175, 210, 245, 280, 320 };
        AssertAngle(angles[number], "ReelRotation");
        // Every number has a stake, so each round wins; the payout is nine times the stake on the
        // drawn number, e.g. 1 on Number8 shows 9.00.
        decimal win = 9 * stakes[number];
        Assert.Equal(win.ToString("F2"), Text("WinnerText"));
        Assert.True(Flashes("TakeButton", "TakeButtonGlow"));
        // Take is left alone until the next round's end text appears, so the winnings must still
        // be claimable a round later.
        Until(() => Text("InstructionText") == "FOR AMUSEMENT ONLY NO CASH VALUE", 60, "the next round's end");

        Do("key Space");
        Until(() => Number("ScoreText") == before - stakes.Sum() + win, 5, "the claimed win");
        Assert.Equal(before - stakes.Sum() + win, Api.Balance(Token));
        // Claiming clears the board's counts.
        Assert.Equal("", Text("Number9Count"));
        // The timer shows the server's round of ROUND_SECONDS = 25.
        Until(() => TimerSeconds() is >= 0 and <= 25, 3, "the timer of the server's round");
    }

    // 11. Roulette: bet on the three dozens, 0 and 00, Enter, the wheel stops on the pocket, Take
    // after the next round's end; five result slots show the newest five results.
    [Fact]
    public void Roulette_RoundWinsAndTakes()
    {
        OpenGame("player2", "RouletteeGame");
        decimal before = Api.Balance(Token);
        Click("Dozen1", "Dozen2", "Dozen3", "Number0", "Number00");
        // Five clicks of the default chip cost 5 points.
        Assert.Equal(before - 5, Number("ScoreText"));
        Do("key Enter");
        Until(() => Text("InstructionText") == "Your Bet Has Been Accepted.", 5, "the bet");
        Assert.Equal(before - 5, Api.Balance(Token));
        string round = Api.Session("roulette", Token).GetProperty("session").GetProperty("id").GetString();

        Until(() => Text("InstructionText") == "Congratulations!!! You Win.", 50, "the spin");
        string number = Result("roulette", round).GetProperty("number").GetString();
        // A pocket's expected wheel angle is its index in Wheel times 360/38.
        AssertAngle(Array.IndexOf(Wheel, number) * 360f / 38, "Wheel");
        // A 0 or 00 result hits that single number, which pays 36; any other result hits exactly
        // one dozen, which pays 3.
        decimal win = number is "0" or "00" ? 36 : 3;
        Assert.Equal(win.ToString("F2"), Text("WinnerText"));
        Assert.True(Flashes("TakeButton", "TakeButtonGlow"));
        Until(() => Text("InstructionText") == "FOR AMUSEMENT ONLY NO CASH VALUE", 60, "the next round's end");

        Click("TakeButton");
        Until(() => Number("ScoreText") == before - 5 + win, 5, "the claimed win");
        Assert.Equal(before - 5 + win, Api.Balance(Token));
        Until(() => TimerSeconds() is >= 0 and <= 25, 3, "the timer of the server's round");

        var ui = UnityEngine.Object.FindObjectOfType<RouletteUIManager>();
        // Trims the result slots to five, then feeds six sessions numbered 0 to 5.
        ui.lastWinningNumbersText = ui.lastWinningNumbersText.Take(5).ToArray();
        ui.UpdateRecentSessions(Enumerable.Range(0, 6).Select(i => new RecentSessionData { result = new ResultData { number = i.ToString() } }).ToArray());
        // Slot 4 shows "4", so the slots take the sessions in the order given and the sixth is
        // dropped.
        Assert.Equal("4", Text("LastResult4"));
    }

    // 12. Three roulette rounds without a bet log the player out.
    [Fact]
    public void Inactivity_ThreeRoundsWithoutBetLogOut()
    {
        LogIn("player3");
        string token = Token;
        Load("RouletteeGame");
        // The first roulette round the page sees, to count ended rounds from.
        string first = Api.Session("roulette", token).GetProperty("session").GetProperty("id").GetString();
        // 90 s covers three 25 s rounds plus the wait for the first.
        Until(() => Scene == "LoginPage", 90, "the inactivity logout");
        var ended = Api.Session("roulette", token).GetProperty("recent_sessions").EnumerateArray()
            .Select(s => s.GetProperty("id").GetString()).ToList();
        Assert.Equal(2, ended.IndexOf(first)); // its first round and the two after it have ended
        // The logout clears the saved token and closes the socket.
        Assert.Equal("", Token);
        Assert.False(SocketService.Instance.IsConnected);
    }

    // 13. SocketService: connect with the token, join, events, place-bet, errors, leave.
    [Fact]
    public void Socket_JoinsGetsEventsPlacesBetsAndLeaves()
    {
        // One frame runs before the service is used.
        EngineHost.Step();
        string error = null;
        SocketService.Instance.Connect(null, e => error = e);
        // With no saved token the error callback fires at once, before any connection attempt.
        Assert.Equal("No authentication token found", error);

        string token = Api.Login("shop1");
        TokenManager.SaveToken(token);
        SocketService socket = SocketService.Instance;
        SessionStateData state = null;
        BetPlacedData placed = null;
        int countdowns = 0;
        socket.OnSessionState += d => state = d;
        socket.OnCountdown += d => countdowns++;
        socket.OnBetPlaced += d => placed = d;
        socket.OnError += d => error = d.message;
        bool connected = false;
        socket.Connect();
        socket.Connect(() => connected = true); // replaces the first socket, still connecting
        Until(() => connected && socket.IsConnected, 5, "the connection");

        socket.JoinGame("fun_target");
        Until(() => state != null, 5, "the session state");
        // The session state is the server's active fun_target round.
        Assert.Equal(Api.Session("fun_target", token).GetProperty("session").GetProperty("id").GetString(), state.session_id);
        decimal before = Api.Balance(token);
        // A 5-point bet on number 4 in the current round.
        socket.EmitPlaceBet(state.session_id, "number", "4", 5);
        Until(() => placed != null, 5, "bet-placed");
        // The event's balance is a float, so the expected value is cast to match.
        Assert.Equal((float)(before - 5), placed.balance);
        Assert.Equal(before - 5, Api.Balance(token));
        socket.EmitPlaceBet(state.session_id, "number", "12", 5);
        // Number 12 is refused with bet-error "Invalid bet".
        Until(() => error == "Invalid bet", 5, "bet-error");
        socket.JoinGame("no_such_game");
        Until(() => error == "Game not found", 5, "error");
        Until(() => countdowns > 0, 2, "a countdown");

        socket.LeaveGame("fun_target");
        // The half second lets countdowns already sent arrive before counting restarts.
        EngineHost.RunFor(0.5f);
        countdowns = 0;
        EngineHost.RunFor(1.5f);
        // No countdown for 1.5 s shows the leave took effect.
        Assert.Equal(0, countdowns);
        int logouts = 0;
        socket.OnUserLogout += d => logouts++;
        Api.Login("shop1");
        Until(() => logouts > 0, 5, "user-logout");
        // Waiting another 0.5 s makes sure one API login gives exactly one user-logout event.
        EngineHost.RunFor(0.5f);
        Assert.Equal(1, logouts);
        socket.Disconnect();
        // Disconnect takes effect at once; no frame is run before the check.
        Assert.False(socket.IsConnected);
    }

    // 14. A one-shot sound takes a pooled source and gives it back when the clip ends.
    [Fact]
    public void AudioPool_LendsASourceForOneShot()
    {
        var played = new List<string>();
        Action<AudioClip> onSound = c => played.Add(c.name);
        // Records played clips; removed in finally so later tests do not collect sounds.
        EngineHost.SoundPlayed += onSound;
        try
        {
            AudioSourcePool pool = AudioSourcePool.Instance;
            // No pooled source is active before the first play.
            Assert.Null(EngineHost.Find("PooledAudioSource"));
            pool.PlayOneShot(new AudioClip("ding", 0.2f));
            // The lent source is active right after PlayOneShot, before any frame runs.
            AudioSource lent = Go("PooledAudioSource").GetComponent<AudioSource>();
            EngineHost.Step();
            Assert.Contains("ding", played);
            var clock = Stopwatch.StartNew();
            Until(() => EngineHost.Find("PooledAudioSource") == null, 1, "the source's return");
            // The source comes back only after the 0.2 s clip, and within a second.
            Assert.InRange(clock.Elapsed.TotalSeconds, 0.2, 1);
            pool.PlayOneShot(new AudioClip("dong", 0.2f));
            // After the second play the pool is expected to hold five child sources.
            Assert.Equal(5, pool.transform.Cast<Transform>().Count());
        }
        finally { EngineHost.SoundPlayed -= onSound; }
    }

    /// <summary>
    /// Pocket labels in order around the roulette wheel.
    /// </summary>
    static readonly string[] Wheel =
    {
        "0", "28", "9", "26", "30", "11", "7", "20", "32", "17", "5", "22", "34", "15", "3", "24", "36", "13", "1",
        "00", "27", "10", "25", "29", "12", "8", "19", "31", "18", "6", "21", "33", "16", "4", "23", "35", "14", "2"
    };

    /// <summary>
    /// Finds the finished round by id among recent_sessions and returns its result; First throws if
    /// the round is not listed.
    /// </summary>
    static JsonElement Result(string game, string round) =>
        Api.Session(game, Token).GetProperty("recent_sessions").EnumerateArray()
            .First(s => s.GetProperty("id").GetString() == round).GetProperty("result");

    static void AssertAngle(float expected, string name)
    {
        float z = Go(name).transform.localRotation.eulerAngles.z;
        // Maps the difference into [-180, 180): z 354.8 against 355 gives -0.2 and passes, z 359.8
        // against 0 gives -0.2, while z 0.2 against 355 gives 5.2 and fails.
        float diff = ((z - expected) % 360 + 540) % 360 - 180;
        Assert.True(Math.Abs(diff) < 0.5f, $"{name} at {z}, expected {expected}");
    }
}
