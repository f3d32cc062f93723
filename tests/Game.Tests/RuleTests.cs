/*
 * Checks the rules the jobs rest on: the messages shown for failed logins and refused transfers,
 * bets refused past the balance or after betting closes, undo, cancel, re-apply and the auto-bet
 * at close, held digit keys, the Bet OK flash threshold and the inactivity counter. Each test
 * drives scenes with the GameTest helpers. Attempt and Transfer fill in a whole form, submit it
 * and wait for the expected message, so one line covers each case.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, related cases grouped.
public class RuleTests : GameTest
{
    [Fact]
    public void Login_ShowsWhyALoginFails()
    {
        LoginPage();
        // The empty-form message is checked right after one frame, with no wait.
        Click("EnterButton");
        Assert.Equal("Enter username & password", Text("MessageText"));
        Attempt("player1", "wrong", "Login failed. Check credentials.");
        Attempt("admin", Api.Password("admin"), "Access denied. Only players and shop owners can login to the game.");
        Attempt("locked1", Api.Password("locked1"), "Account locked. Too many failed attempts.");
        Assert.Equal("LoginPage", Scene);
        // No failed attempt leaves a token behind.
        Assert.Equal("", Token);
    }

    /// <summary>
    /// Waits up to 5 s because these messages arrive after a server round trip.
    /// </summary>
    static void Attempt(string user, string password, string message)
    {
        Do("type UsernameInput " + user, "type PasswordInput " + password, "click EnterButton");
        Until(() => Text("MessageText") == message, 5, message);
    }

    [Fact]
    public void Transfer_BothPanelsCheckInputAndShowErrors()
    {
        LogIn("player3");
        decimal balance = Api.Balance(Token);
        string to = Api.Id("player2"), pin = Api.Pin("player2");
        Click("TransferOpenButton");
        // The first four cases of each panel check input before any request is sent; the later
        // ones show the server's reply.
        Transfer("Transfer", "", "", "", "Enter Account Number");
        Transfer("Transfer", to, "", "", "Enter PIN");
        Transfer("Transfer", to, pin, "abc", "Invalid amount");
        Transfer("Transfer", to, pin, "0", "Invalid amount");
        Transfer("Transfer", "8888", pin, "5", "User not found");
        Transfer("Transfer", to, "0000", "5", "Invalid PIN or Account");
        // An amount far above player3's balance.
        Transfer("Transfer", to, pin, "99999999", "Insufficient balance");

        // The section panel uses its own wording for missing fields.
        Transfer("Section", "", "", "", "Please enter Account No");
        Transfer("Section", to, "", "", "Please enter PIN");
        Transfer("Section", to, pin, "", "Please enter Amount");
        Transfer("Section", to, pin, "-5", "Invalid amount");
        Transfer("Section", "8888", pin, "5", "User not found");
        Transfer("Section", to, "0000", "5", "Invalid PIN");
        Transfer("Section", to, pin, "99999999", "Insufficient balance");

        // Where the comma is the decimal mark, a dot is refused, not read as a group separator.
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE the comma is the decimal mark, so "12.5" must be refused rather than read as
        // 125.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Transfer("Transfer", to, pin, "12.5", "Invalid amount");
            Transfer("Section", to, pin, "12.5", "Invalid amount");
        }
        finally { CultureInfo.CurrentCulture = culture; }
        // The unchanged balance shows that no attempt moved points.
        Assert.Equal(balance, Api.Balance(Token));
    }

    /// <summary>
    /// The submit button is TransferButton for the panel and SectionTransferButton for the section,
    /// e.g. "Section" gives "click SectionTransferButton".
    /// </summary>
    static void Transfer(string panel, string account, string pin, string amount, string message)
    {
        Do($"type {panel}AccountInput {account}", $"type {panel}PinInput {pin}", $"type {panel}AmountInput {amount}",
            $"click {panel}{(panel == "Section" ? "Transfer" : "")}Button");
        Until(() => Text(panel + "ResponseText") == message, 5, panel + ": " + message);
    }

    [Fact]
    public void BetManagers_RefuseBetsPastTheBalanceOrAfterClosing()
    {
        OpenGame("player3", "FunTarget");
        string score = Text("ScoreText");
        // A 5000 chip exceeds the balance, so the bet is refused, with no count shown and the
        // score unchanged.
        Click("Chip5000", "Number4");
        Assert.Equal("", Text("Number4Count"));
        Assert.Equal(score, Text("ScoreText"));
        // The 1 chip is accepted, so the earlier refusal was about the stake.
        Click("Chip1", "Number4");
        Assert.Equal("1", Text("Number4Count"));
        // Betting is taken as closed once fewer than 10 s remain.
        Until(() => TimerSeconds() is >= 0 and < 10, 20, "betting to close");
        Click("Number5", "BetOkButton");
        Do("key 6");
        EngineHost.Step();
        Assert.Equal("", Text("Number5Count"));
        Assert.Equal("", Text("Number6Count"));
        // Neither the click, Bet OK nor the digit key reached the server after close.
        Assert.False(Api.Session("fun_target", Token).GetProperty("has_placed_bet").GetBoolean());

        EnterGame("RouletteeGame");
        score = Text("ScoreText");
        Click("Chip5000", "Red");
        Assert.Equal("", Text("RedCount"));
        Assert.Equal(score, Text("ScoreText"));
        Until(() => TimerSeconds() is >= 0 and < 10, 20, "betting to close");
        // Once betting is closed, even an affordable chip is refused.
        Click("Chip1", "Red");
        Assert.Equal("", Text("RedCount"));
    }

    [Fact]
    public void Undo_Reapply_AndAutoBet()
    {
        // 16 s in hand leave room for the undo and cancel steps within one round.
        OpenGame("player1", "FunTarget", 16);
        Click("Number3", "Number5", "Number3");
        Assert.Equal("2", Text("Number3Count"));
        Click("UndoButton");
        // One Undo empties Number3 although it took two clicks, while Number5 keeps its bet.
        Assert.Equal("", Text("Number3Count"));
        Assert.Equal("1", Text("Number5Count"));
        Click("CancelButton");
        Assert.Equal("", Text("Number5Count"));
        Assert.Equal("0.00", Text("TotalBetsText"));

        // Chip 5 on Number2 and Number8, 10 points in all.
        Click("Chip5", "Number2", "Number8", "BetOkButton");
        Until(() => Text("InstructionText") == "Your Bet Has Been Accepted.", 5, "the bet");
        // Re-apply may appear at the next round, or only after a pending win is taken.
        Until(() => EngineHost.Find("ReapplyButton") != null || Text("InstructionText").StartsWith("Congratulations"), 45, "the next round");
        if (EngineHost.Find("ReapplyButton") == null)
        {
            Do("key Space");
            Until(() => EngineHost.Find("ReapplyButton") != null, 5, "Re-apply after taking the win");
        }
        decimal balance = Api.Balance(Token);
        Click("ReapplyButton");
        // Re-apply restores the previous board locally without sending it.
        Assert.Equal("5", Text("Number2Count"));
        Assert.Equal("5", Text("Number8Count"));
        Assert.Equal("Previous bets applied.", Text("InstructionText"));
        // Left on the board, they are placed when betting closes.
        Until(() => Text("InstructionText") == "Your Bet Has Been Accepted.", 25, "the auto-bet");
        // The auto-bet at close charges the 10 points re-applied.
        Assert.Equal(balance - 10, Api.Balance(Token));

        EnterGame("RouletteeGame");
        Click("Dozen1", "Dozen1", "Red", "UndoButton");
        Assert.Equal("", Text("RedCount"));
        // In roulette Undo removes one click at a time: the Red bet first, then one Dozen1 bet.
        Assert.Equal("2", Text("Dozen1Count"));
        Click("UndoButton");
        Assert.Equal("1", Text("Dozen1Count"));
        Click("CancelButton");
        Assert.Equal("", Text("Dozen1Count"));
    }

    [Fact]
    public void BetOk_FlashesOnlyForTheMinimumBetWhileOpen()
    {
        OpenGame("player2", "FunTarget", 16);
        // A held digit key bets at once, then again every longPressInterval until its release.
        Do("key 6 1");
        EngineHost.Step();
        Assert.Equal("1", Text("Number6Count"));
        EngineHost.RunFor(1.2f);
        decimal held = Number("Number6Count");
        // More than two bets during the hold shows the repeat after the first bet.
        Assert.True(held > 2, "bets while the key is held: " + held);
        EngineHost.RunFor(0.3f);
        // No bets after the release.
        Assert.Equal(held, Number("Number6Count"));
        // Holding 6 into its continuous betting, then 7: 6's release ends 6's bets.
        Do("key 6 1");
        EngineHost.RunFor(0.7f);
        // 7 is pressed while 6 is still held.
        Do("key 7 0.2");
        EngineHost.RunFor(0.8f);
        held = Number("Number6Count");
        EngineHost.RunFor(0.3f);
        // 6's count stops once its own hold ends, even though 7 was pressed during it.
        Assert.Equal(held, Number("Number6Count"));
        Click("CancelButton");
        // A bet on the flashing winning number shows its chip.
        UnityEngine.Object.FindObjectOfType<FunTargetBetManager>().FlashWinningNumberButton("1");
        Click("Number1");
        // Betting on the flashing winning number shows the Chip sprite.
        Assert.Equal("Chip", Sprite("Number1"));
        Click("Number1", "Number1", "Number1");
        // Four bets are below the minimum, so Bet OK does not flash.
        Assert.False(Flashes("BetOkButton", "BetOkButtonGlow"));
        Click("Number1");
        // The fifth bet reaches the minimum, and Bet OK flashes.
        Assert.True(Flashes("BetOkButton", "BetOkButtonGlow"));
        Click("CancelButton");
        Assert.Equal("BetOkButton", Sprite("BetOkButton"));
        // After Cancel the button shows its own sprite and stops flashing.
        Assert.False(Flashes("BetOkButton", "BetOkButtonGlow"));
    }

    [Fact]
    public void InactivityCount_CountsNewRouletteRoundsUntilABet()
    {
        PlayerPrefs.SetInt("InactivityCount", 1);
        Load("RouletteeGame");
        SessionInactivityTracker tracker = SessionInactivityTracker.Instance;
        // The tracker starts from the count stored in PlayerPrefs.
        Assert.Equal(1, tracker.GetInactivityCount());
        tracker.OnNewSessionStarted("round1");
        tracker.OnNewSessionStarted("round1");
        // The same session id twice counts only once.
        Assert.Equal(1, tracker.GetInactivityCount());
        tracker.OnNewSessionStarted("round2");
        Assert.Equal(2, tracker.GetInactivityCount());
        tracker.OnBetPlaced();
        // A bet resets the count to 0.
        Assert.Equal(0, tracker.GetInactivityCount());
        tracker.OnNewSessionStarted("round3");
        Assert.Equal(1, tracker.GetInactivityCount());
        Load("Dashboard");
        tracker.OnNewSessionStarted("round4");
        // Outside the roulette scene, new sessions are not counted.
        Assert.Equal(1, tracker.GetInactivityCount());
        // The count is saved to PlayerPrefs as it changes.
        Assert.Equal(1, PlayerPrefs.GetInt("InactivityCount", -1));
    }
}
