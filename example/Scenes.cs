/*
 * Builds each scene's objects in code and registers the builders by name with EngineHost, so the
 * player can load any of them by that name. Every builder first calls Begin, which makes a fresh
 * EventSystem and Canvas, then makes UI objects with Obj, Img, Btn, Txt and Field and hands them
 * to scripts through Script or Set. Set fills fields by reflection, so the field names here must
 * match the scripts' declared fields. The makers parent to the static canvas from the last Begin,
 * so they depend on Begin having run first in the same builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The scenes as the editor would hold them: each builder makes the objects its scripts look up or
// are given, sets the scripts' inspector fields, and uses blank placeholder sprites and sounds.
public static class Scenes
{
    // Objects whose Z angle `show` prints: the reel's and the wheel's rotating transforms.
    public static readonly HashSet<string> Rotating = new HashSet<string> { "ReelRotation", "Wheel", "Ball" };

    public static void Register()
    {
        // The registered names are what the `scene` command and Main's first argument take; Main
        // falls back to "StartPage".
        EngineHost.RegisterScene("StartPage", BuildStartPage);
        EngineHost.RegisterScene("LoginPage", BuildLoginPage);
        EngineHost.RegisterScene("Dashboard", BuildDashboard);
        EngineHost.RegisterScene("FunTarget", BuildFunTarget);
        EngineHost.RegisterScene("RouletteeGame", BuildRoulette);
    }

    static void BuildStartPage()
    {
        Begin();
        Img("Background");
        Script<GameInitializer>("GameInitializer");
        Script<StartPage>("StartPage");
        Script<check_autneticity>("CheckAuthenticity", ("blinkingImage", Img("BlinkingImage")));
    }

    static void BuildLoginPage()
    {
        Begin();
        Script<LoginPageScript>("LoginPage", ("usernameInputField", Field("UsernameInput")), ("passwordInputField", Field("PasswordInput")),
            ("enterButton", Btn("EnterButton")), ("responseMessageText", Txt("MessageText")));
        CloseButton();
    }

    static void BuildDashboard()
    {
        Begin();
        Script<RefreshScreen>("RefreshScreen", ("balanceText", Txt("BalanceText")), ("refreshButton", Btn("RefreshButton")));
        Script<PointTransferHistory>("PointTransferHistory", ("historyText", Txt("HistoryText")));
        Image diamond = Img("Diamond");
        // The shines are children of the diamond object, which also carries the RotateDimond
        // component they are handed to.
        diamond.gameObject.AddComponent<RotateDimond>().Set(("shine1", Img("Shine1", diamond)), ("shine2", Img("Shine2", diamond)), ("shine3", Img("Shine3", diamond)));
        GameObject panel = Obj("TransferPanel");
        // The two transfer scripts use similar field names but get differently named objects
        // (Transfer… vs Section…), so commands that address objects by name can reach each panel
        // separately.
        Script<PointTransferController>("PointTransfer", ("openTransferBtn", Btn("TransferOpenButton")), ("transferPanel", panel),
            ("accountInput", Field("TransferAccountInput", panel)), ("pinInput", Field("TransferPinInput", panel)), ("amountInput", Field("TransferAmountInput", panel)),
            ("transferBtn", Btn("TransferButton", panel)), ("closeBtn", Btn("TransferCloseButton", panel)), ("responseText", Txt("TransferResponseText", panel)));
        GameObject section = Obj("SectionPanel");
        Script<pointTrannsferSection>("PointTransferSection", ("transferPanel", section),
            ("accountNumberInput", Field("SectionAccountInput", section)), ("pinInput", Field("SectionPinInput", section)), ("amountInput", Field("SectionAmountInput", section)),
            ("transferButton", Btn("SectionTransferButton", section)), ("closeButton", Btn("SectionCloseButton", section)), ("responseText", Txt("SectionResponseText", section)));
        CloseButton();
    }

    static void BuildFunTarget()
    {
        Begin();
        GameObject controls = Obj("BettingControls");
        Button[] chips = Chips(controls);
        GameObject board = Obj("Board");
        // The count texts and glow sprites below are built from this same array, so entry i of
        // each belongs to button "Number" + i.
        Button[] numbers = Enumerable.Range(0, 10).Select(i => Btn("Number" + i, board)).ToArray();
        var ui = Script<FunTargetUIManager>("UIManager");
        GameUI(ui, controls, chips);
        var bets = Script<FunTargetBetManager>("BetManager", ("numberButtons", numbers), ("uiManager", ui),
            ("numberBetCountTexts", numbers.Select(b => (TMP_Text)Txt(b.name + "Count", b)).ToArray()),
            ("chipSprite", new Sprite("Chip")), ("chipSpriteA", new Sprite("WinChipA")), ("chipSpriteB", new Sprite("WinChipB")),
            ("numberButtonGlowSprites", numbers.Select(b => new Sprite(b.name + "Glow")).ToArray()));
        // Each chip image is a child of its chip button, so chipImages[i] matches chips[i] and the
        // denomination at index i.
        Script<FunTargetChipSelector>("ChipSelector", ("chipButtons", chips), ("betManager", bets),
            ("chipImages", chips.Select(c => Img(c.name + "Image", c)).ToArray()),
            ("selectedChipSprites", chips.Select(c => new Sprite(c.name + "Selected")).ToArray()));
        GameObject reel = Obj("Reel");
        // "ReelRotation" is in Rotating, so `show` prints its angle.
        var reelScript = reel.AddComponent<CenterSpriteReel>().Set(("centerImage", Img("ReelImage", reel)), ("rotationImage", Img("ReelRotation", reel)),
            ("sprites", Enumerable.Range(0, 10).Select(i => new Sprite("Reel" + i)).ToList()));
        Sounds(Script<FunTargetMainScript>("FunTargetMain", ("reelScript", reelScript), ("betManager", bets), ("uiManager", ui)));
    }

    static void BuildRoulette()
    {
        Begin();
        GameObject controls = Obj("BettingControls");
        Button[] chips = Chips(controls);
        GameObject table = Obj("Table");
        // The count text is a child of the cell button, which has no text of its own, so
        // RouletteUnifiedBetManager.AddCell finds it with GetComponentInChildren.
        Button Cell(string name) { Button b = Btn(name, table); Txt(name + "Count", b); return b; }
        // Numbered from 1, e.g. Cells("Dozen", 3) gives Dozen1, Dozen2 and Dozen3, matching the
        // "1"-"3" bet values AddCell gives the dozens and columns.
        Button[] Cells(string name, int count) => Enumerable.Range(1, count).Select(i => Cell(name + i)).ToArray();
        var ui = Script<RouletteUIManager>("UIManager", ("betsListParent", Obj("BetsList").transform));
        GameUI(ui, controls, chips);
        // Index 37 is named "Number00" and the others "Number0" to "Number36", so the array order
        // matches the manager's index-to-number mapping.
        var bets = Script<RouletteUnifiedBetManager>("BetManager", ("chipButtons", chips), ("winningNumberGlowSprite", new Sprite("NumberGlow")),
            ("numberButtons", Enumerable.Range(0, 38).Select(i => Cell("Number" + (i == 37 ? "00" : i.ToString()))).ToArray()),
            ("redButton", Cell("Red")), ("blackButton", Cell("Black")), ("evenButton", Cell("Even")), ("oddButton", Cell("Odd")),
            ("lowButton", Cell("Low")), ("highButton", Cell("High")), ("dozenButtons", Cells("Dozen", 3)), ("columnButtons", Cells("Column", 3)));
        Image wheel = Img("Wheel");
        // The ball is a separate canvas child, not a child of the wheel; both names are in
        // Rotating.
        var wheelScript = wheel.gameObject.AddComponent<RouletteeScript>().Set(("wheel", wheel.GetComponent<RectTransform>()), ("ball", Img("Ball").GetComponent<RectTransform>()));
        Sounds(Script<RouletteMainScript>("RouletteMain", ("rouletteScript", wheelScript), ("unifiedBetManager", bets), ("uiManager", ui)));
    }

    // --- the pieces shared by the scenes ---

    // The fields both games' UI managers have, by name; chips are the chip buttons under `controls`.
    static void GameUI(Component ui, GameObject controls, Button[] chips)
    {
        GameObject previous = Obj("PreviousBetsPanel");
        // ui is typed as Component, but Set looks fields up on the runtime type, so the concrete
        // manager's fields are found.
        ui.Set(("totalBetsText", Txt("TotalBetsText")), ("yourBetsText", Txt("YourBetsText")), ("scoreText", Txt("ScoreText")),
            ("timerText", Txt("TimerText")), ("winnerText", Txt("WinnerText")), ("instructionMessageText", Txt("InstructionText")),
            ("lastWinningNumbersText", Enumerable.Range(0, 10).Select(i => (TMP_Text)Txt("LastResult" + i)).ToArray()),
            ("previousBetsPanel", previous), ("previousBetsListParent", Obj("PreviousBetsList", previous).transform),
            ("chipButtons", chips), ("bettingControlsParent", controls), ("reapplyBetsButton", Btn("ReapplyButton")),
            ("betOkButton", Btn("BetOkButton")), ("cancelBetButton", Btn("CancelButton")), ("cancelSpecificBetButton", Btn("UndoButton")),
            ("takeButton", Btn("TakeButton")), ("goToDashboardButton", Btn("DashboardButton")),
            ("reapplyButtonGlowSprite", new Sprite("ReapplyButtonGlow")), ("takeButtonGlowSprite", new Sprite("TakeButtonGlow")),
            ("betOkButtonGlowSprite", new Sprite("BetOkButtonGlow")));
    }

    /// <summary>
    /// One button per denomination in the same order, e.g. "Chip1", "Chip5"; index i of the result
    /// stands for CHIP_DENOMINATIONS[i].
    /// </summary>
    static Button[] Chips(GameObject parent) => GameConstants.CHIP_DENOMINATIONS.Select(a => Btn("Chip" + a, parent)).ToArray();

    static void Sounds(Component main)
    {
        // Each clip is named by its field with "SoundClip" and then "Clip" removed:
        // "tickSoundClip" gives "tick" and "wheelStartClip" gives "wheelStart". These names appear
        // in the [sound] lines.
        foreach (string f in new[] { "tickSoundClip", "spinSoundClip", "wheelStartClip", "wheelEndClip", "winClip", "takeClip", "loseClip", "betClickClip", "chipClickClip" })
            main.Set((f, new AudioClip(f.Replace("SoundClip", "").Replace("Clip", ""), 1f)));
    }

    static void CloseButton()
    {
        Button b = Btn("CloseButton");
        // buttonImage is the Image that Btn put on the button itself, and the symbol image is its
        // child.
        b.gameObject.AddComponent<CloseBtn>().Set(("btn", b), ("buttonImage", b.GetComponent<Image>()), ("symbolImage", Img("CloseSymbol", b)),
            ("buttonGlowSprite", new Sprite("CloseButtonGlow")), ("symbolGlowSprite", new Sprite("CloseSymbolGlow")));
    }

    // --- small makers; objects go under the scene's canvas unless a parent is given ---

    static GameObject canvas;

    static void Begin()
    {
        // Objects from an earlier build are not touched here; only the canvas reference is
        // replaced.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
    }

    static GameObject Obj(string name, UnityEngine.Object parent = null)
    {
        var go = new GameObject(name);
        // A Component parent resolves to its GameObject, a GameObject to itself, and null or any
        // other Object to the canvas. For example, Img("Shine1", diamond) goes under
        // diamond.gameObject.
        go.transform.SetParent(((parent as Component)?.gameObject ?? parent as GameObject ?? canvas).transform);
        return go;
    }

    static Image Img(string name, UnityEngine.Object parent = null)
    {
        Image image = Obj(name, parent).AddComponent<Image>();
        // The placeholder sprite carries the object's name, so `show` prints e.g. "image
        // Background".
        image.sprite = new Sprite(name);
        return image;
    }

    /// <summary>
    /// Every button therefore has an Image with a named sprite, which ButtonSpriteFlasher swaps and
    /// restores.
    /// </summary>
    static Button Btn(string name, UnityEngine.Object parent = null) => Img(name, parent).gameObject.AddComponent<Button>();

    static TextMeshProUGUI Txt(string name, UnityEngine.Object parent = null) => Obj(name, parent).AddComponent<TextMeshProUGUI>();

    static TMP_InputField Field(string name, UnityEngine.Object parent = null) => Obj(name, parent).AddComponent<TMP_InputField>();

    // A script on its own top-level object, with its inspector fields set.
    static T Script<T>(string name, params (string, object)[] fields) where T : Component =>
        new GameObject(name).AddComponent<T>().Set(fields);

    // Sets fields by name, public or private [SerializeField], as the inspector does.
    static T Set<T>(this T target, params (string field, object value)[] fields)
    {
        // GetField with these flags finds public fields and the type's own private fields, but not
        // private fields declared on a base class. An unknown name makes GetField return null, so
        // SetValue throws NullReferenceException, and a value of the wrong type makes SetValue
        // throw ArgumentException.
        foreach (var (field, value) in fields)
            target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        // Returning the target lets a call chain, as Script and the AddComponent(...).Set(...)
        // lines do.
        return target;
    }
}
