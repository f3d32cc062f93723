/*
 * Records bets on the numbers 0–9 and keeps each number's running total, its button sprite and its
 * count text in step. Pointer events on the buttons and digit or numpad keys in Update all end in
 * AddBetToNumber. That method checks the sum of all bets against playerBalance, adds the chip to
 * the number, appends a history entry, refreshes the visual and raises events. Holding a button or
 * key past longPressDuration starts a per-number coroutine that keeps adding the chip until
 * release, pointer exit, the betting lock or a balance shortfall. Start must build numberBets
 * first, because AddBetToNumber ignores numbers whose entry is still null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using TMPro;

/// <summary>
/// Manages the bet buttons for Fun Target game
/// Bet buttons: Numbers 0-9 (10 buttons), betting the selected chip value
/// Long press supported: continuous betting when holding a number button or key
/// </summary>
public class FunTargetBetManager : MonoBehaviour
{
    /// <summary>
    /// The array index is the bet number. With fewer than ten elements InitializeNumberBets returns
    /// early, leaves every bet slot null, and no bet can be placed.
    /// </summary>
    [Header("Number Bet Buttons")]
    [Tooltip("10 buttons for numbers 0-9 (assign in order)")]
    public Button[] numberButtons;

    /// <summary>
    /// Optional, unlike the buttons: missing or null entries only log a warning here and are
    /// skipped when the totals are drawn.
    /// </summary>
    [Header("Number Bet Count Text Areas")]
    [Tooltip("10 text areas for displaying bet counts for numbers 0-9 (assign in order)")]
    public TMP_Text[] numberBetCountTexts;

    /// <summary>
    /// Replaces a number button's image while that number's total is above zero; the sprite read at
    /// initialization comes back when the total drops to zero.
    /// </summary>
    [Header("Chip Visual")]
    [Tooltip("Sprite to display when a bet is placed")]
    public Sprite chipSprite;

    /// <summary>
    /// FlashWinningNumberButton alternates between this sprite and chipSpriteB.
    /// </summary>
    [Header("Chip Visual")]
    [Tooltip("Sprite to display when a bet is placed")]
    public Sprite chipSpriteA;

    [Header("Chip Visual")]
    [Tooltip("Sprite to display when a bet is placed")]
    public Sprite chipSpriteB;

    /// <summary>
    /// The only balance the bet checks use. Bets are not subtracted from it; the check compares the
    /// sum of all current bets plus the new chip against it.
    /// </summary>
    [Tooltip("Current player balance")]
    public float playerBalance = 0f;

    public bool currenSessionBetPlaced = false;

    [Tooltip("Glow sprites for number buttons (0-9, assign in order)")]
    public Sprite[] numberButtonGlowSprites;

    // Events
    public event Action<float> OnTotalBetAmountChanged;
    /// <summary>
    /// Raised only by CancelAllBets. CancelSpecificBet reports through OnTotalBetAmountChanged
    /// alone.
    /// </summary>
    public event Action OnBetsCleared;
    public event Action<float> OnBalanceUpdated;
    public event Action<string> OnBetError;
    /// <summary>
    /// Raised for every bet placed with isUserClick true, so each tick of continuous betting raises
    /// it as well as each single click.
    /// </summary>
    public event Action OnBetButtonClicked; // User clicked a number button
    public event Action OnChipSelected; // User selected a chip

    void Start()
    {
        // isInitialized is cleared again in OnDestroy, so this guard only stops a second run on a
        // live object.
        if (isInitialized)
        {
            Debug.LogWarning("FunTargetBetManager already initialized. Skipping.");
            return;
        }

        // Find UI Manager if not assigned
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<FunTargetUIManager>();
        }

        // Bet slots are built before the handlers that eventually call AddBetToNumber are wired
        // up.
        InitializeNumberBets();
        SetupButtonHandlers();
        isInitialized = true;
    }

    /// <summary>
    /// Stops the continuous-betting routines and clears the hold tracking so no routine keeps
    /// placing bets after the object is gone.
    /// </summary>
    void OnDestroy()
    {
        // Stop all coroutines
        foreach (var coroutine in continuousBettingCoroutines.Values)
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
        }
        continuousBettingCoroutines.Clear();
        buttonPressStartTime.Clear();
        isLongPressing.Clear();
        keyboardHeldNumber = -1;

        isInitialized = false;
    }

    /// <summary>
    /// Keyboard counterpart of the pointer handlers. Each frame it handles releases first, then the
    /// held key, then new presses. Example with longPressDuration 0.5: pressing 3 at t=0 bets once
    /// at once, and at the first frame with t≥0.5 the long press starts continuous betting on 3
    /// until the key is let go.
    /// </summary>
    void Update()
    {
        if (!isInitialized) return;

        // Keyboard.current is null when no keyboard device is present.
        if (Keyboard.current == null) return;

        // Ignore keypresses when typing in an input field (chat, etc.)
        if (UnityEngine.EventSystems.EventSystem.current != null
            && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
        {
            GameObject selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            // Returning here skips all key handling, so typing digits into chat places no bets.
            if (selected.GetComponent<UnityEngine.UI.InputField>() != null
                || selected.GetComponent<TMPro.TMP_InputField>() != null)
                return;
        }

        // Number buttons 0-9 only
        var numberKeys = new[]
        {
            Keyboard.current.digit0Key, Keyboard.current.digit1Key, Keyboard.current.digit2Key,
            Keyboard.current.digit3Key, Keyboard.current.digit4Key, Keyboard.current.digit5Key,
            Keyboard.current.digit6Key, Keyboard.current.digit7Key, Keyboard.current.digit8Key,
            Keyboard.current.digit9Key
        };

        // Numpad keys map to the same indexes as the top-row digits, so either key bets on the
        // same number.
        var numpadKeys = new[]
        {
            Keyboard.current.numpad0Key, Keyboard.current.numpad1Key, Keyboard.current.numpad2Key,
            Keyboard.current.numpad3Key, Keyboard.current.numpad4Key, Keyboard.current.numpad5Key,
            Keyboard.current.numpad6Key, Keyboard.current.numpad7Key, Keyboard.current.numpad8Key,
            Keyboard.current.numpad9Key
        };

        // Stop continuous betting on key release
        for (int i = 0; i < NUMBER_COUNT; i++)
        {
            // A release ends that digit's own continuous betting, also when a later digit has
            // taken over the tracking, so letting go of a second digit does not end the first's.
            if (numberKeys[i].wasReleasedThisFrame || numpadKeys[i].wasReleasedThisFrame)
            {
                // The dictionaries are filled lazily by the handlers, so a number that was never
                // pressed has no key yet.
                if (continuousBettingCoroutines.ContainsKey(i) && continuousBettingCoroutines[i] != null)
                {
                    StopCoroutine(continuousBettingCoroutines[i]);
                    continuousBettingCoroutines[i] = null;
                }
                // Clearing the flag matters because OnNumberButtonClicked ignores a number while
                // its flag is set.
                isLongPressing[i] = false;
                if (keyboardHeldNumber == i)
                {
                    keyboardHeldNumber = -1;
                }
            }
        }

        // Watchdog + long-press-during-hold detection
        if (keyboardHeldNumber >= 0)
        {
            int n = keyboardHeldNumber;
            // Watchdog for the tracked key: it also ends continuous betting when the release was
            // not seen by the loop above, for example on a frame when Update returned early for a
            // focused input field.
            bool stillHeld = numberKeys[n].isPressed || numpadKeys[n].isPressed;

            if (!stillHeld)
            {
                if (continuousBettingCoroutines.ContainsKey(n) && continuousBettingCoroutines[n] != null)
                {
                    StopCoroutine(continuousBettingCoroutines[n]);
                    continuousBettingCoroutines[n] = null;
                }
                isLongPressing[n] = false;
                keyboardHeldNumber = -1;
            }
            else if (Time.time - keyboardHeldStartTime >= longPressDuration && !keyboardLongPressTriggered)
            {
                // The press already placed one single bet, so a hold yields that bet plus the
                // continuous ones.
                OnNumberButtonLongPress(n);
                keyboardLongPressTriggered = true;
            }
        }

        // Detect new key presses (single click)
        for (int i = 0; i < NUMBER_COUNT; i++)
        {
            // The break handles only the lowest new digit per frame: pressing 2 and 5 on the same
            // frame bets only on 2. A new press moves tracking to that number, while an older held
            // number keeps betting until its own release.
            if (numberKeys[i].wasPressedThisFrame || numpadKeys[i].wasPressedThisFrame)
            {
                OnNumberButtonClicked(i);
                keyboardHeldNumber = i;
                keyboardHeldStartTime = Time.time;
                keyboardLongPressTriggered = false;
                break;
            }
        }
    }

    // Bet data for numbers 0-9
    private NumberBetInfo[] numberBets = new NumberBetInfo[NUMBER_COUNT];
    private const int NUMBER_COUNT = 10;

    // Click history - tracks order of bets across all numbers
    private List<BetHistoryEntry> clickHistory = new List<BetHistoryEntry>();

    // Auto-Confirm Settings
    [Header("Auto-Confirm Settings")]
    [Tooltip("Minimum bet amount for auto-confirm")]
    public float autoConfirmMinAmount = 5f;
    [Tooltip("Time threshold in seconds for auto-confirm")]
    public int autoConfirmTimeThreshold = 10;

    [Header("Betting Configuration")]
    [Tooltip("Currently selected chip amount")]
    public float selectedChipAmount = 1f;

    [Tooltip("Reference to the UI manager")]
    public FunTargetUIManager uiManager;

    // Initialization and interaction tracking
    private bool isInitialized = false;

    [Tooltip("Minimum bet amount")]
    public float minimumBet = 5f;

    /// <summary>
    /// Checked by the click, pointer-down, long-press and replay paths, and rechecked on each
    /// continuous tick, so clearing it stops a running hold within one interval. AddBetToNumber
    /// does not read it itself.
    /// </summary>
    [Tooltip("Whether betting is currently allowed")]
    public bool canPlaceBets = true;

    // Track if player has placed a bet this session (for Replay button)
    private bool hasPlayerInteractedThisSession = false;

    [Header("Previous Bets")]
    [Tooltip("Previous bets from last session")]
    public List<PreviousBetData> previousBets = new List<PreviousBetData>();

    [Header("Number Button Highlight")]
    [Tooltip("Duration in seconds for the flash highlight effect")]
    public float highlightFlashDuration = 0.5f;

    [Header("Long Press Settings")]
    [Tooltip("Duration in seconds before long press triggers")]
    public float longPressDuration = 0.5f;

    [Tooltip("Interval in seconds between rapid bets during long press")]
    public float longPressInterval = 0.1f;

    // Long press tracking
    private Dictionary<int, float> buttonPressStartTime = new Dictionary<int, float>();
    /// <summary>
    /// At most one continuous-betting routine per number; null means none is running.
    /// </summary>
    private Dictionary<int, Coroutine> continuousBettingCoroutines = new Dictionary<int, Coroutine>();
    /// <summary>
    /// True while a number is in continuous betting; single clicks on that number are ignored while
    /// it is set.
    /// </summary>
    private Dictionary<int, bool> isLongPressing = new Dictionary<int, bool>();

    // Keyboard hold tracking — runs in Update() because wasPressedThisFrame
    // is only true on the single frame the key is first pressed.
    private int keyboardHeldNumber = -1;
    private float keyboardHeldStartTime = 0f;
    private bool keyboardLongPressTriggered = false;

    [Serializable]
    public class BetHistoryEntry
    {
        public int number;
        public float amount;

        public BetHistoryEntry(int num, float amt)
        {
            number = num;
            amount = amt;
        }
    }

    /// <summary>
    /// Running bet state for one number; totalAmount is the sum of every chip placed on it this
    /// round.
    /// </summary>
    [Serializable]
    public class NumberBetInfo
    {
        public int number;      // 0-9
        public float totalAmount;
        public Button button;
        public GameObject buttonGameObject;
        public Sprite originalSprite; // Store the original sprite from the button

        public NumberBetInfo(int num, Button btn, GameObject btnObj)
        {
            number = num;
            button = btn;
            buttonGameObject = btnObj;
            totalAmount = 0;
            originalSprite = null; // Will be set when button is initialized
        }

        /// <summary>
        /// Clears only the amount; the caller must run UpdateNumberVisual to restore the sprite and
        /// text.
        /// </summary>
        public void Reset()
        {
            totalAmount = 0;
        }
    }

    /// <summary>
    /// Fills numberBets from numberButtons. Missing count texts only warn, but too few buttons
    /// return before any slot is created.
    /// </summary>
    void InitializeNumberBets()
    {
        if (numberButtons == null || numberButtons.Length < NUMBER_COUNT)
        {
            Debug.LogWarning($"Number buttons not fully assigned. Expected {NUMBER_COUNT}, got {numberButtons?.Length ?? 0}");
            return;
        }

        // Validate number bet count text areas
        if (numberBetCountTexts == null || numberBetCountTexts.Length < NUMBER_COUNT)
        {
            Debug.LogWarning($"Number bet count text areas not fully assigned. Expected {NUMBER_COUNT}, got {numberBetCountTexts?.Length ?? 0}");
        }

        // Initialize 10 number bets (0-9)
        for (int i = 0; i < NUMBER_COUNT; i++)
        {
            if (numberButtons[i] != null)
            {
                // A null button leaves its slot null, so that number rejects bets without
                // affecting the others.
                numberBets[i] = new NumberBetInfo(i, numberButtons[i], numberButtons[i].gameObject);

                // Store the original sprite from the button
                Image img = numberButtons[i].gameObject.GetComponent<Image>();
                if (img != null)
                {
                    // Captured once here, so this is the sprite restored when the number's total
                    // returns to zero.
                    numberBets[i].originalSprite = img.sprite;
                }
            }
        }
    }

    /// <summary>
    /// Gives each button four EventTrigger entries: down, up, exit and click. Clearing the triggers
    /// first means a repeated call does not add a second listener that would place double bets.
    /// </summary>
    void SetupButtonHandlers()
    {
        if (numberButtons == null) return;

        for (int i = 0; i < numberButtons.Length && i < NUMBER_COUNT; i++)
        {
            if (numberButtons[i] != null)
            {
                // Each lambda needs its own copy, because a for-loop variable is shared across
                // iterations and every closure would otherwise read its final value.
                int capturedNumber = i;

                // Remove existing triggers to avoid duplicates
                EventTrigger eventTrigger = numberButtons[i].gameObject.GetComponent<EventTrigger>();
                if (eventTrigger == null)
                    eventTrigger = numberButtons[i].gameObject.AddComponent<EventTrigger>();
                eventTrigger.triggers.Clear();

                // PointerDown - start long press detection
                EventTrigger.Entry pressEntry = new EventTrigger.Entry();
                pressEntry.eventID = EventTriggerType.PointerDown;
                pressEntry.callback.AddListener((data) => OnPointerDown(capturedNumber, (PointerEventData)data));
                eventTrigger.triggers.Add(pressEntry);

                // PointerUp - handle release
                EventTrigger.Entry upEntry = new EventTrigger.Entry();
                upEntry.eventID = EventTriggerType.PointerUp;
                upEntry.callback.AddListener((data) => OnPointerUp(capturedNumber, (PointerEventData)data));
                eventTrigger.triggers.Add(upEntry);

                // Pointer exit - stop continuous betting
                EventTrigger.Entry exitEntry = new EventTrigger.Entry();
                exitEntry.eventID = EventTriggerType.PointerExit;
                exitEntry.callback.AddListener((data) => OnPointerExit(capturedNumber, (PointerEventData)data));
                eventTrigger.triggers.Add(exitEntry);

                // Pointer click - single click bet
                EventTrigger.Entry clickEntry = new EventTrigger.Entry();
                clickEntry.eventID = EventTriggerType.PointerClick;
                clickEntry.callback.AddListener((data) => OnPointerClick(capturedNumber, (PointerEventData)data));
                eventTrigger.triggers.Add(clickEntry);
            }
        }
    }

    /// <summary>
    /// Shared single-bet path for pointer clicks and key presses.
    /// </summary>
    void OnNumberButtonClicked(int number)
    {
        // Ignore click if it was part of a long press
        if (isLongPressing.ContainsKey(number) && isLongPressing[number])
        {
            return;
        }

        // Check betting lock
        if (!canPlaceBets)
        {
            ProductionLogger.LogWarning("Betting is closed. canPlaceBets is false.");
            OnBetError?.Invoke("Betting is closed. No new bets allowed in the last 10 seconds.");
            return;
        }

        float chipAmount = selectedChipAmount;
        // A chip of zero or less falls back to 1, so a click always bets something.
        if (chipAmount <= 0)
        {
            Debug.LogWarning("No chip selected or chip amount is 0. Defaulting to 1.");
            chipAmount = 1f;
        }

        // Mark that player has interacted (for Replay button)
        MarkPlayerInteraction();

        // Sending isUserClick true raises OnBetButtonClicked after the bet is placed.
        AddBetToNumber(number, chipAmount, true);
    }

    /// <summary>
    /// Starts a frame-polling coroutine that turns the press into a long press once it lasts
    /// longPressDuration. That coroutine is not stored in the dictionary; it ends when the start
    /// time is removed.
    /// </summary>
    void OnPointerDown(int number, PointerEventData eventData)
    {
        // Check betting lock before starting long press detection
        if (!canPlaceBets)
        {
            Debug.LogWarning($"Betting is closed. Ignoring pointer down for number {number}.");
            return;
        }

        buttonPressStartTime[number] = Time.time;
        isLongPressing[number] = false;
        StartCoroutine(CheckLongPress(number));
    }

    /// <summary>
    /// The press start time is deliberately kept so the PointerClick that follows can tell a long
    /// press from a tap.
    /// </summary>
    void OnPointerUp(int number, PointerEventData eventData)
    {
        // Stop continuous betting when button is released
        if (continuousBettingCoroutines.ContainsKey(number) && continuousBettingCoroutines[number] != null)
        {
            StopCoroutine(continuousBettingCoroutines[number]);
            continuousBettingCoroutines[number] = null;
        }
        isLongPressing[number] = false;
    }

    /// <summary>
    /// Turns a short press into a single bet and suppresses the click that ends a long press.
    /// </summary>
    void OnPointerClick(int number, PointerEventData eventData)
    {
        // Check betting lock
        if (!canPlaceBets)
        {
            // Removing the start time also ends the CheckLongPress loop for this press.
            buttonPressStartTime.Remove(number);
            ProductionLogger.LogWarning($"Betting is closed. Ignoring click for number {number}.");
            return;
        }

        // Only trigger single click if not in long press mode
        if (isLongPressing.ContainsKey(number) && isLongPressing[number])
        {
            return;
        }

        // Check if this is a long press that just completed
        if (buttonPressStartTime.ContainsKey(number))
        {
            // PointerUp has already cleared isLongPressing before this runs, so duration is the
            // test that remains. Example: down at t=2.0 and click at t=2.7 gives 0.7 ≥ 0.5, so no
            // extra bet is placed; a click at t=2.2 gives 0.2 and bets once.
            float pressDuration = Time.time - buttonPressStartTime[number];
            buttonPressStartTime.Remove(number);
            if (pressDuration >= longPressDuration)
            {
                // This was a long press, don't trigger single click
                return;
            }
        }

        OnNumberButtonClicked(number);
    }

    /// <summary>
    /// Leaving the button ends the hold, so dragging off stops betting even while the pointer is
    /// still down.
    /// </summary>
    void OnPointerExit(int number, PointerEventData eventData)
    {
        // Stop continuous betting when pointer exits button
        if (continuousBettingCoroutines.ContainsKey(number) && continuousBettingCoroutines[number] != null)
        {
            StopCoroutine(continuousBettingCoroutines[number]);
            continuousBettingCoroutines[number] = null;
        }
        isLongPressing[number] = false;

        // Clear press start time
        if (buttonPressStartTime.ContainsKey(number))
        {
            buttonPressStartTime.Remove(number);
        }
    }

    /// <summary>
    /// Polls once per frame while the press is recorded. It ends without a long press if click or
    /// exit removes the start time, and otherwise starts continuous betting once and ends.
    /// </summary>
    IEnumerator CheckLongPress(int number)
    {
        while (buttonPressStartTime.ContainsKey(number))
        {
            float pressStartTime = buttonPressStartTime[number];
            if (Time.time - pressStartTime >= longPressDuration)
            {
                // Long press detected, trigger continuous betting
                if (!isLongPressing.ContainsKey(number) || !isLongPressing[number])
                {
                    OnNumberButtonLongPress(number);
                }
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Shared long-press entry for pointer and keyboard. It sets the flag before starting the
    /// routine, because the routine's loop runs only while the flag is true.
    /// </summary>
    void OnNumberButtonLongPress(int number)
    {
        // Check betting lock
        if (!canPlaceBets)
        {
            ProductionLogger.LogWarning("Betting is closed. canPlaceBets is false.");
            OnBetError?.Invoke("Betting is closed. No new bets allowed in the last 10 seconds.");
            return;
        }

        isLongPressing[number] = true;

        // Mark that player has interacted (for Replay button)
        MarkPlayerInteraction();

        // Start continuous betting
        if (continuousBettingCoroutines.ContainsKey(number) && continuousBettingCoroutines[number] != null)
        {
            // Stopping any routine already running keeps the rule of one routine per number.
            StopCoroutine(continuousBettingCoroutines[number]);
        }

        continuousBettingCoroutines[number] = StartCoroutine(ContinuousBettingRoutine(number));
    }

    /// <summary>
    /// Bets once immediately, then once every longPressInterval, while the hold flag and
    /// canPlaceBets stay true. The balance check is repeated here so the loop stops itself: with
    /// balance 10, bets of 8 and a chip of 5, 13 &gt; 10 raises one error and clears the hold.
    /// </summary>
    IEnumerator ContinuousBettingRoutine(int number)
    {
        while (isLongPressing.ContainsKey(number) && isLongPressing[number] && canPlaceBets)
        {
            float chipAmount = selectedChipAmount;
            if (chipAmount <= 0)
            {
                chipAmount = 1f;
            }

            // Check if we have enough balance
            float totalBet = GetTotalBetAmount();
            float availableBalance = GetAvailableBalance();
            if (totalBet + chipAmount > availableBalance)
            {
                OnBetError?.Invoke("Insufficient balance");
                isLongPressing[number] = false;
                break;
            }

            AddBetToNumber(number, chipAmount, true);

            // Wait for interval before next bet
            yield return new WaitForSeconds(longPressInterval);
        }

        // Clean up
        if (continuousBettingCoroutines.ContainsKey(number))
        {
            // Only reached when the loop ends by itself; StopCoroutine skips this, so the handlers
            // that stop the routine null the entry themselves.
            continuousBettingCoroutines[number] = null;
        }
    }

    /// <summary>
    /// Single path through which every bet is added, whether from the user, replayed bets or
    /// pending bets. Example: with balance 100, bets of 95 and a chip of 10, 105 &gt; 100 raises
    /// OnBetError and changes nothing.
    /// </summary>
    public void AddBetToNumber(int number, float chipAmount, bool isUserClick = false)
    {
        if (number < 0 || number >= NUMBER_COUNT)
        {
            Debug.LogWarning($"Invalid number: {number}. Must be 0-9.");
            return;
        }

        NumberBetInfo numberBet = numberBets[number];
        if (numberBet == null)
        {
            Debug.LogWarning($"Bet info for number {number} not initialized.");
            return;
        }

        float currentTotal = GetTotalBetAmount();
        float balance = GetAvailableBalance();
        if (currentTotal + chipAmount > balance)
        {
            Debug.LogWarning($"Insufficient balance: {currentTotal + chipAmount} > {balance}");
            OnBetError?.Invoke("Insufficient balance");
            return;
        }

        // Add bet to this number
        numberBet.totalAmount += chipAmount;

        // Add to click history
        BetHistoryEntry historyEntry = new BetHistoryEntry(number, chipAmount);
        // The history keeps every individual chip even though the per-number total already sums
        // them.
        clickHistory.Add(historyEntry);
        
        // Any new bet ends the winning-number flash from the last round, before the chip is shown.
        StopWinningNumberButtonFlash();
        UpdateNumberVisual(number);
        // The new total is computed after the add, so listeners receive the amount that includes
        // this chip.
        OnTotalBetAmountChanged?.Invoke(GetTotalBetAmount());

        // Trigger OnBetButtonClicked only for user clicks
        if (isUserClick)
        {
            OnBetButtonClicked?.Invoke();
        }
    }

    /// <summary>
    /// Shows the chip sprite and the rounded total while a number has a bet, and restores the
    /// original sprite and empty text at zero.
    /// </summary>
    void UpdateNumberVisual(int number)
    {
        if (number < 0 || number >= NUMBER_COUNT)
            return;

        NumberBetInfo numberBet = numberBets[number];
        if (numberBet == null || numberBet.buttonGameObject == null) return;

        Image img = numberBet.buttonGameObject.GetComponent<Image>();

        // Update button sprite for number bet
        if (numberBet.totalAmount > 0)
        {
            // Set to chip sprite if bet is placed
            if (img != null)
            {
                if (chipSprite != null)
                {
                    img.sprite = chipSprite;
                }
                // Resetting to white removes any tint on the image so the chip sprite shows in its
                // own colours.
                img.color = Color.white;
            }

            // Update total bet amount in dedicated number bet count text area
            if (numberBetCountTexts != null && number < numberBetCountTexts.Length && numberBetCountTexts[number] != null)
            {
                // F0 rounds to a whole number, so a total of 12.4 displays as 12.
                numberBetCountTexts[number].text = numberBet.totalAmount.ToString("F0");
            }
        }
        else
        {
            // Restore original sprite if no bet
            if (img != null && numberBet.originalSprite != null)
            {
                img.sprite = numberBet.originalSprite;
            }

            // Clear total bet amount from dedicated number bet count text area
            if (numberBetCountTexts != null && number < numberBetCountTexts.Length && numberBetCountTexts[number] != null)
            {
                numberBetCountTexts[number].text = "";
            }
        }
    }

    /// <summary>
    /// Undoes the whole number behind the most recent bet, not just the last chip. Example: history
    /// 3(1), 5(1), 3(5) zeroes number 3's total of 6 and removes both 3 entries, leaving 5(1).
    /// </summary>
    public void CancelSpecificBet()
    {
        if (clickHistory.Count == 0)
        {
            return;
        }

        // Remove the last bet (most recent click)
        BetHistoryEntry lastBet = clickHistory[clickHistory.Count - 1];
        int buttonNumber = lastBet.number;

        // Reset that number's bet entirely
        NumberBetInfo numberBet = numberBets[buttonNumber];
        if (numberBet != null)
        {
            numberBet.totalAmount = 0;
            // Remove all clicks for this number
            clickHistory.RemoveAll(entry => entry.number == buttonNumber);
            UpdateNumberVisual(buttonNumber);
            
        }

        // Raised even when the slot was null, with the unchanged total.
        OnTotalBetAmountChanged?.Invoke(GetTotalBetAmount());
    }

    /// <summary>
    /// Zeroes and redraws every number, empties the history, then reports a total of 0 and the
    /// clear.
    /// </summary>
    public void CancelAllBets()
    {
        for (int i = 0; i < NUMBER_COUNT; i++)
        {
            if (numberBets[i] != null)
            {
                numberBets[i].Reset();
                UpdateNumberVisual(i);
            }
        }
        clickHistory.Clear();

        OnTotalBetAmountChanged?.Invoke(0);
        OnBetsCleared?.Invoke();
    }

    /// <summary>
    /// Recomputed from the slots on each call rather than cached, so it always matches the
    /// per-number totals.
    /// </summary>
    public float GetTotalBetAmount()
    {
        float total = 0;
        for (int i = 0; i < NUMBER_COUNT; i++)
        {
            if (numberBets[i] != null)
            {
                total += numberBets[i].totalAmount;
            }
        }
        return total;
    }

    public int GetClickHistoryCount()
    {
        return clickHistory.Count;
    }

    /// <summary>
    /// One entry per number with a positive total, in ascending number order. Placement order and
    /// individual chips are not included.
    /// </summary>
    public List<BetData> GetAllBetsForAPI()
    {
        List<BetData> allBets = new List<BetData>();

        // Create a single bet for each number with non-zero amount
        for (int i = 0; i < NUMBER_COUNT; i++)
        {
            if (numberBets[i] != null && numberBets[i].totalAmount > 0)
            {
                allBets.Add(new BetData
                {
                    bet_type = "number",
                    bet_value = i.ToString(),
                    amount = numberBets[i].totalAmount
                });
            }
        }

        return allBets;
    }

    /// <summary>
    /// Only stores the amount; validation happens when a bet uses it.
    /// </summary>
    public void SelectChip(float amount, bool isUserClick = false)
    {
        selectedChipAmount = amount;

        // Trigger OnChipSelected only for user clicks
        if (isUserClick)
        {
            OnChipSelected?.Invoke();
        }
    }

    /// <summary>
    /// Asynchronous: playerBalance changes only in the success callback, and only when the response
    /// reports success and carries data. Parse exceptions are caught and logged, so a bad response
    /// leaves the balance unchanged.
    /// </summary>
    public void FetchPlayerBalance()
    {
        ApiService.Instance.Get(ApiConfig.Url("/api/player/balance"), (responseJson) =>
        {
            try
            {
                BalanceResponse response = JsonUtility.FromJson<BalanceResponse>(responseJson);
                if (response.success && response.data != null)
                {
                    playerBalance = response.data.balance;
                    OnBalanceUpdated?.Invoke(playerBalance);
                }
                else
                {
                    Debug.LogWarning("Failed to fetch balance: Invalid response");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing balance response: {e.Message}");
            }
        }, (error) =>
        {
            Debug.LogError($"Failed to fetch player balance: {error}");
        }, true);
    }

    /// <summary>
    /// Returns the stored balance as is, since placed bets are not deducted.
    /// </summary>
    public float GetAvailableBalance()
    {
        return playerBalance;
    }

    public void SetAllButtonsEnabled(bool enabled)
    {
        // Disabled - buttons always stay visible and enabled
    }

    /// <summary>
    /// Replaces the stored list; a null array simply leaves it empty.
    /// </summary>
    public void LoadPreviousBets(PreviousBetData[] bets)
    {
        previousBets.Clear();
        if (bets != null)
        {
            previousBets.AddRange(bets);
        }
    }

    public void TriggerBetError(string error)
    {
        OnBetError?.Invoke(error);
    }

    /// <summary>
    /// Sets the balance directly and notifies listeners; current bets are not checked against the
    /// new value.
    /// </summary>
    public void SetPlayerBalance(float balance)
    {
        playerBalance = balance;
        OnBalanceUpdated?.Invoke(playerBalance);
    }

    /// <summary>
    /// Checks the index and slot, then hands the first glow sprite to ButtonSpriteFlasher for that
    /// number's button.
    /// </summary>
    private void FlashNumberButton(int number)
    {
        if (number < 0 || number >= NUMBER_COUNT)
            return;

        if (numberBets[number] == null || numberBets[number].button == null)
            return;

        ButtonSpriteFlasher.StartFlash(numberBets[number].button, numberButtonGlowSprites[0], this, highlightFlashDuration, 4);
    }

    /// <summary>
    /// Stops any earlier winning flash before validating, so an empty or invalid value still clears
    /// the previous highlight. AddBetToNumber calls StopWinningNumberButtonFlash, so the next bet
    /// on any number ends this flash.
    /// </summary>
    public void FlashWinningNumberButton(string winningNumber)
    {
        StopWinningNumberButtonFlash();

        if (string.IsNullOrEmpty(winningNumber))
            return;

        if (!int.TryParse(winningNumber, out int number) || number < 0 || number >= NUMBER_COUNT)
            return;

        if (numberBets[number] == null || numberBets[number].button == null)
            return;

        ButtonSpriteFlasher.StartFlashBetween(
            numberButtons[number],
            chipSpriteA,
            chipSpriteB,
            this,
            highlightFlashDuration,
            -1
        );
    }

    /// <summary>
    /// Stops the flash on every initialized number, not only the winning one.
    /// </summary>
    public void StopWinningNumberButtonFlash()
    {
        for (int i = 0; i < NUMBER_COUNT; i++)
        {
            if (numberBets[i] != null && numberButtons[i] != null)
            {
                ButtonSpriteFlasher.StopFlash(numberButtons[i]);
            }
        }
    }

    public void MarkPlayerInteraction()
    {
        hasPlayerInteractedThisSession = true;
    }

    public void ResetPlayerInteractionState()
    {
        hasPlayerInteractedThisSession = false;
    }

    public bool HasPlayerInteractedThisSession()
    {
        return hasPlayerInteractedThisSession;
    }

    /// <summary>
    /// Each bet goes through AddBetToNumber and its balance check, so with balance 10 and bets of 8
    /// then 5 then 2, the 5 is rejected with an error while 8 and 2 are placed. It does not mark
    /// player interaction.
    /// </summary>
    public void ApplyPreviousBets(PreviousBetData[] previousBetsData)
    {
        if (previousBetsData == null || previousBetsData.Length == 0)
        {
            Debug.LogWarning("No previous bets to apply");
            return;
        }

        // Check betting lock
        if (!canPlaceBets)
        {
            Debug.LogWarning("Cannot apply previous bets: betting is closed");
            OnBetError?.Invoke("Cannot apply bets: betting is closed");
            return;
        }

        foreach (PreviousBetData bet in previousBetsData)
        {
            ApplySinglePreviousBet(bet);
        }
    }

    /// <summary>
    /// Only "number" bets with a value from 0 to 9 are applied; anything else is logged and
    /// skipped.
    /// </summary>
    private void ApplySinglePreviousBet(PreviousBetData bet)
    {
        if (bet.bet_type != "number")
        {
            Debug.LogWarning($"Unknown bet type for Fun Target: {bet.bet_type}");
            return;
        }

        if (int.TryParse(bet.bet_value, out int number) && number >= 0 && number < NUMBER_COUNT)
        {
            // isUserClick = false: don't trigger sound callback or guidance animation for past game bets
            AddBetToNumber(number, bet.amount, false);
        }
        else
        {
            Debug.LogWarning($"Invalid bet value for Fun Target: {bet.bet_value}");
        }
    }


    /// <summary>
    /// Restores bets on the same path as previous bets, skipping invalid entries one by one. It
    /// does not consult canPlaceBets or mark player interaction, and each bet still faces the
    /// balance check.
    /// </summary>
    public void ApplyPendingSessionBets(PendingWinningBet[] pendingBets)
    {
        if (pendingBets == null || pendingBets.Length == 0)
            return;

        foreach (PendingWinningBet bet in pendingBets)
        {
            if (bet.bet_type != "number")
            {
                Debug.LogWarning($"Unknown bet type for Fun Target: {bet.bet_type}");
                continue;
            }

            if (int.TryParse(bet.bet_value, out int number) && number >= 0 && number < NUMBER_COUNT)
            {
                AddBetToNumber(number, bet.amount, false);
            }
            else
            {
                Debug.LogWarning($"Invalid bet value for Fun Target: {bet.bet_value}");
            }
        }
    }
}
