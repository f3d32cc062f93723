using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Models;

/// <summary>
/// Manages all UI elements for the FunTarget game.
/// Handles betting controls, score, timer, winner display, recent sessions, and previous bets.
/// </summary>
public class FunTargetUIManager : MonoBehaviour
{
    [Header("Bet Summary UI")]
    public TMP_Text totalBetsText;
    public TMP_Text yourBetsText;

    [Header("Score/Balance UI")]
    [Tooltip("Display player's current balance")]
    public TMP_Text scoreText;

    [Header("Timer UI")]
    [Tooltip("Display time remaining in M:SS format")]
    public TMP_Text timerText;

    [Header("Winner Display UI")]
    [Tooltip("Display last winning number")]
    public TMP_Text winnerText;

    [Header("Recent Sessions UI")]
    [Tooltip("Display last 10 winning numbers")]
    public TMP_Text[] lastWinningNumbersText;

    [Header("Previous Bets UI")]
    [Tooltip("Panel showing previous bets with re-apply button")]
    public GameObject previousBetsPanel;
    public Transform previousBetsListParent;
    public Button reapplyBetsButton;

    [Header("Chip Selection UI")]
    [Tooltip("Array of chip selection buttons")]
    public Button[] chipButtons;

    [Header("Action Buttons")]
    [Tooltip("Confirm bets button")]
    public Button betOkButton;
    [Tooltip("Cancel all bets button")]
    public Button cancelBetButton;
    [Tooltip("Take button (if needed)")]
    public Button takeButton;
    [Tooltip("Cancel specific bet button")]
    public Button cancelSpecificBetButton;
    [Tooltip("Go to dashboard button")]
    public Button goToDashboardButton;

    [Header("Betting Controls")]
    [Tooltip("Parent object for all betting controls (to enable/disable)")]
    public GameObject bettingControlsParent;

    [Header("Instruction Messages UI")]
    [Tooltip("Text field for displaying instruction messages")]
    public TMP_Text instructionMessageText;

    [Tooltip("Glow sprite for reapply button flashing")]
    public Sprite reapplyButtonGlowSprite;
    [Header("Reapply Button Flash Settings")]
    [Tooltip("Flash interval in seconds")]
    public float reapplyFlashInterval = 0.5f;

    [Header("Take Button Flash Settings")]
    [Tooltip("Glow sprite for take button flashing")]
    public Sprite takeButtonGlowSprite;

    [Header("Bet OK Button Flash Settings")]
    [Tooltip("Glow sprite for bet OK button flashing")]
    public Sprite betOkButtonGlowSprite;

    // BetManager reference
    private FunTargetBetManager betManager;

    /// <summary>
    /// Set once per session start and read only to decide whether Re-apply is shown and flashes; a
    /// null or empty previous-bet array counts as none.
    /// </summary>
    private bool hasPreviousBets = false;
    private PreviousBetData[] currentPreviousBets = null;
    /// <summary>
    /// Last value passed to UpdateTimer; the BetOk flash check compares it with the 10 second
    /// cutoff, and it stays 0 until the first timer update, so BetOk cannot flash before then.
    /// </summary>
    private int currentTimerValue = 0;
    /// <summary>
    /// Set by the BetOk click even when submission is skipped, and cleared only by
    /// OnNewSessionStarted; while true the BetOk flash will not restart this session.
    /// </summary>
    public bool betPlacedThisSession = false;
    /// <summary>
    /// Public so other scripts can see that winnings are waiting to be taken; it is true from
    /// StartTakeButtonFlash until StopTakeButtonFlash.
    /// </summary>
    public bool takeButtonFlashing = false;

    private void Start()
    {
        // Set initial instruction message
        instructionMessageText.text = "Please Bet to Start Game . Minimum Bet=5";

        // Initialize previous bets panel (hidden initially, no previous bets have shown)
        if (previousBetsPanel != null)
        {
            previousBetsPanel.SetActive(false);
        }

        // Find BetManager
        betManager = FindObjectOfType<FunTargetBetManager>();

        // Without a bet manager the bet summary never updates; UpdateTimer and
        // StartTakeButtonFlash still dereference it, so those would throw.
        if (betManager != null)
        {
            betManager.OnTotalBetAmountChanged += OnTotalBetAmountChanged;
        }

        // Setup button listeners
        if (betOkButton != null)
        {
            betOkButton.onClick.AddListener(OnBetOkClicked);
        }

        if (cancelBetButton != null)
        {
            cancelBetButton.onClick.AddListener(OnCancelBetClicked);
        }

        if (reapplyBetsButton != null)
        {
            reapplyBetsButton.onClick.AddListener(OnReapplyBetsClicked);
        }

        if (cancelSpecificBetButton != null)
        {
            cancelSpecificBetButton.onClick.AddListener(OnCancelSpecificBetClicked);
        }

        if (goToDashboardButton != null)
        {
            goToDashboardButton.onClick.AddListener(GoToDashboard);
        }

        if (takeButton != null)
        {
            takeButton.onClick.AddListener(OnTakeButtonClicked);
        }
    }

    /// <summary>
    /// Keyboard shortcuts: Enter confirms bets and Space takes winnings, each only when the
    /// matching button is active in the hierarchy and interactable, so the shortcut can do no more
    /// than a click.
    /// </summary>
    private void Update()
    {
        // Keyboard.current is null on devices with no keyboard, so shortcuts are skipped entirely
        // there.
        if (UnityEngine.InputSystem.Keyboard.current == null)
            return;

        // Only handle shortcuts if no input field is focused
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            // Typing Enter or Space into a legacy or TMP text field must not also confirm a bet or
            // claim winnings.
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected.GetComponent<InputField>() != null || selected.GetComponent<TMP_InputField>() != null)
            {
                return; // Don't interfere with input fields
            }
        }

        // Check for Enter key press (Input System)
        if (UnityEngine.InputSystem.Keyboard.current.enterKey.wasPressedThisFrame ||
            UnityEngine.InputSystem.Keyboard.current.numpadEnterKey.wasPressedThisFrame)
        {
            if (betOkButton != null && betOkButton.gameObject.activeInHierarchy && betOkButton.interactable)
            {
                OnBetOkClicked();
                // Returning stops Space from also firing Take in the same frame as Enter.
                return;
            }
        }

        // Check for Space key press (Input System)
        if (UnityEngine.InputSystem.Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            if (takeButton != null && takeButton.gameObject.activeInHierarchy && takeButton.interactable)
            {
                OnTakeButtonClicked();
                return;
            }
        }
    }

    /// <summary>
    /// Update score display
    /// </summary>
    public void UpdateScore(float balance)
    {
        if (scoreText != null)
        {
            scoreText.text = balance.ToString("F2");
        }
    }

    /// <summary>
    /// Update timer display in M:SS format
    /// </summary>
    /// <param name="timeRemaining">Time remaining in seconds</param>
    public void UpdateTimer(int timeRemaining)
    {
        // Stored before the cutoff check so the flash check below sees the new value.
        currentTimerValue = timeRemaining;

        // Enforce betting cutoff when timer reaches 10 seconds
        if (timeRemaining <= GameConstants.AUTO_BET_TIME_THRESHOLD)
        {
            // Betting closes at 10 seconds or less, matching the "more than 10 seconds" rule in
            // the BetOk flash check; it runs on every tick at or below 10, and only
            // OnNewSessionStarted reopens it.
            betManager.canPlaceBets = false;
            betManager.SetAllButtonsEnabled(false);
        }

        if (timerText != null)
        {
            // Format as M:SS (e.g., 0:55, 1:30)
            int minutes = timeRemaining / 60;
            // 75 seconds gives 1 and 15, shown as "1:15"; 5 seconds shows as "0:05" because of D2.
            int seconds = timeRemaining % 60;
            timerText.text = string.Format("{0}:{1:D2}", minutes, seconds);
        }

        // Check BetOk button flash conditions
        CheckBetOkButtonFlashConditions();
    }

    /// <summary>
    /// Display winner amount
    /// </summary>
    /// <param name="winAmount">Win amount to display</param>
    public void UpdateWinner(float winAmount)
    {
        if (winnerText != null)
        {
            winnerText.text = string.Format("{0:F2}", winAmount);
        }
    }

    /// <summary>
    /// Reset winner text to "0" when timer resets to 60 seconds
    /// </summary>
    public void ResetWinnerText()
    {
        if (winnerText != null)
        {
            winnerText.text = "0";
        }
    }

    /// <summary>
    /// Update recent sessions display
    /// </summary>
    public void UpdateRecentSessions(RecentSessionData[] sessions)
    {
        // A null or empty list leaves the previous numbers on screen and does not clear them.
        if (lastWinningNumbersText == null || sessions == null || sessions.Length == 0)
        {
            return;
        }

        // Counts filled slots, not sessions read, so a session with no number is skipped without
        // leaving a gap; extra slots beyond the sessions given keep their old text.
        int displayCount = 0;
        foreach (var session in sessions)
        {
            if (displayCount >= lastWinningNumbersText.Length)
                break;

            if (session != null && session.result != null && !string.IsNullOrEmpty(session.result.number))
            {
                // Display the winning number
                lastWinningNumbersText[displayCount].text = session.result.number;
                displayCount++;
            }
        }
    }

    /// <summary>
    /// Show or hide the previous bets panel and clear its list
    /// </summary>
    public void UpdatePreviousBets(PreviousBetData[] bets)
    {
        // Hides the panel for null or empty bets; this method does not update the bets kept for
        // Re-apply, which only OnNewSessionStarted sets.
        if (previousBetsPanel == null || bets == null || bets.Length == 0)
        {
            if (previousBetsPanel != null)
            {
                previousBetsPanel.SetActive(false);
            }
            return;
        }

        previousBetsPanel.SetActive(true);

        // Clear existing previous bets list
        if (previousBetsListParent != null)
        {
            foreach (Transform child in previousBetsListParent)
            {
                // Destroy takes effect at the end of the frame, so the children are still present
                // while this loop runs.
                Destroy(child.gameObject);
            }
        }

    }

    /// <summary>
    /// Enable/disable all betting controls
    /// </summary>
    public void SetBettingControlsEnabled(bool enabled)
    {
        if (bettingControlsParent != null)
        {
            bettingControlsParent.SetActive(enabled);
        }

        if (betOkButton != null)
        {
            betOkButton.interactable = enabled;
        }

        if (cancelBetButton != null)
        {
            cancelBetButton.interactable = enabled;
        }

        if (chipButtons != null)
        {
            foreach (Button chip in chipButtons)
            {
                if (chip != null)
                {
                    chip.interactable = enabled;
                }
            }
        }
    }

    /// <summary>
    /// Handle BetOk button click
    /// </summary>
    private void OnBetOkClicked()
    {
        // Stop BetOk flash when clicked
        StopBetOkButtonFlash();
        // Set before the canPlaceBets check, so a press after the cutoff still marks the session
        // and suppresses the BetOk flash.
        betPlacedThisSession = true;
        // Call main script to submit bets
        FunTargetMainScript mainScript = FindObjectOfType<FunTargetMainScript>();
        // Assumes betManager was found in Start; if it was not, this line throws.
        if (mainScript != null && betManager.canPlaceBets)
        {
            mainScript.PlaceAllBets();
        }
    }

    /// <summary>
    /// Handle Cancel button click
    /// </summary>
    private void OnCancelBetClicked()
    {
        if (betManager != null && betManager.canPlaceBets)
        {
            betManager.CancelAllBets();
        }
    }

    /// <summary>
    /// Handle Cancel Specific Bet button click
    /// </summary>
    private void OnCancelSpecificBetClicked()
    {
        if (betManager != null && betManager.canPlaceBets)
        {
            betManager.CancelSpecificBet();
        }
    }

    /// <summary>
    /// Handle Re-apply Previous Bets button click
    /// </summary>
    private void OnReapplyBetsClicked()
    {
        if (betManager == null)
        {
            Debug.LogWarning("BetManager not found. Cannot apply previous bets.");
            return;
        }

        if (currentPreviousBets == null || currentPreviousBets.Length == 0)
        {
            Debug.LogWarning("No previous bets to apply.");
            ShowInstructionMessage("No previous bets to apply.");
            return;
        }

        // Checked after the empty check so that, once betting has closed with nothing to reapply,
        // the player sees "No previous bets" rather than "closed".
        if (!betManager.canPlaceBets)
        {
            Debug.LogWarning("Cannot apply bets: betting is closed.");
            ShowInstructionMessage("Cannot apply bets: betting is closed.");
            return;
        }

        // Apply previous bets
        betManager.ApplyPreviousBets(currentPreviousBets);

        // Mark player interaction
        betManager.MarkPlayerInteraction();

        // Stop reapply flash (after first use in session)
        StopReapplyButtonFlash();

        // Switch buttons: hide Re-apply, show BetOk
        UpdateButtonVisibility();

        // Show success message
        ShowInstructionMessage("Previous bets applied.");
    }


    /// <summary>
    /// Update bet summary display (total bets and number of bets)
    /// </summary>
    /// <param name="totalAmount">Total amount of all bets</param>
    /// <param name="totalBets">Total number of bets</param>
    public void UpdateBetSummary(float totalAmount, int totalBets)
    {
        if (totalBetsText != null)
        {
            totalBetsText.text = string.Format("{0:F2}", totalAmount);
        }
        if (yourBetsText != null)
        {
            yourBetsText.text = string.Format("{0}", totalBets);
        }
    }

    /// <summary>
    /// Handle bet total change event from BetManager
    /// </summary>
    /// <param name="totalAmount">Total bet amount</param>
    private void OnTotalBetAmountChanged(float totalAmount)
    {
        // The event argument is ignored; the amount and click count are read again from the
        // manager so both figures come from the same state.
        float totalBetAmount = betManager?.GetTotalBetAmount() ?? 0f;
        int totalBetCount = betManager?.GetClickHistoryCount() ?? 0;
        UpdateBetSummary(totalBetAmount, totalBetCount);
        // Stop reapply flash once any bet has been clicked
        if (totalBetCount > 0)
        {
            // Any bet in the session ends the Re-apply offer, even when that bet was not a
            // re-apply.
            StopReapplyButtonFlash();
            // Hide ReApply button immediately when user places a bet
            if (reapplyBetsButton != null)
            {
                reapplyBetsButton.gameObject.SetActive(false);
            }
        }
        // Check BetOk button flash conditions
        CheckBetOkButtonFlashConditions();
        UpdateButtonVisibility();
    }

    /// <summary>
    /// Show instruction message
    /// </summary>
    /// <param name="message">Message to display</param>
    public void ShowInstructionMessage(string message)
    {
        if (instructionMessageText != null)
        {
            instructionMessageText.text = message;
            instructionMessageText.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Handle new session start event
    /// </summary>
    /// <param name="previousBets">Previous bets for re-apply</param>
    /// <param name="userWon">Whether user won in previous session</param>
    public void OnNewSessionStarted(PreviousBetData[] previousBets, bool userWon)
    {
        // Reset interaction state for new session
        if (betManager != null)
        {
            // Interaction state is reset before UpdateButtonVisibility runs below, otherwise
            // Re-apply would stay hidden in the new session.
            betManager.ResetPlayerInteractionState();
            // Re-enable all buttons for new session
            betManager.SetAllButtonsEnabled(true);
            // Betting reopens here after the 10 second cutoff or a pending win closed it.
            betManager.canPlaceBets = true;
            betManager.SetAllButtonsEnabled(true);
        }

        // Reset bet placed flag
        betPlacedThisSession = false;

        // Stop BetOk flash on new session
        StopBetOkButtonFlash();

        // Store previous bets
        currentPreviousBets = previousBets;
        // The flag is derived here and not recomputed elsewhere, so the bets kept for Re-apply and
        // the flag always match.
        hasPreviousBets = previousBets != null && previousBets.Length > 0;

        // Update button visibility based on previous bets availability
        UpdateButtonVisibility();
        // Only start reapply flash if previous bets exist
        if (hasPreviousBets)
        {
            StartReapplyButtonFlash();
        }

        // Show winner message and start take button flash if user won
        if (userWon)
        {
            ShowInstructionMessage("Congratulations!!! You Win");
            // Called after reopening betting above, because this closes betting again until the
            // winnings are taken.
            StartTakeButtonFlash();
        }

        if (takeButton != null)
        {
            takeButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Update button visibility based on interaction state and previous bets
    /// </summary>
    private void UpdateButtonVisibility()
    {
        if (betManager == null) return;

        bool hasInteracted = betManager.HasPlayerInteractedThisSession();
        // Re-apply and BetOk are never both shown: Re-apply only while previous bets exist and the
        // player has not acted this session.
        bool showReapply = hasPreviousBets && !hasInteracted;

        // Default: BetOk visible, ReApply hidden
        if (!showReapply)
        {
            if (betOkButton != null)
            {
                betOkButton.gameObject.SetActive(true);
            }
            if (reapplyBetsButton != null)
            {
                reapplyBetsButton.gameObject.SetActive(false);
                StopReapplyButtonFlash();
                return;
            }
        }
        // Reapply visible, BetOk hidden (only on session start if no interaction)
        else if (showReapply)
        {
            if (reapplyBetsButton != null)
            {
                reapplyBetsButton.gameObject.SetActive(true);
            }
            if (betOkButton != null)
            {
                betOkButton.gameObject.SetActive(false);
                StopBetOkButtonFlash();
                return;
            }
        }
    }

    /// <summary>
    /// Start reapply button flashing
    /// </summary>
    private void StartReapplyButtonFlash()
    {
        StopReapplyButtonFlash();

        if (reapplyBetsButton != null && reapplyButtonGlowSprite != null)
        {
            // The flash interval is shared by the Re-apply, Take and BetOk flashes.
            ButtonSpriteFlasher.StartFlash(reapplyBetsButton, reapplyButtonGlowSprite,
                this, reapplyFlashInterval);
            // Ensure BetOk is stopped when reapply flash starts
            if (betOkButton != null)
            {
                betOkButton.gameObject.SetActive(false);
                StopBetOkButtonFlash();
            }
        }
    }

    private void StopReapplyButtonFlash()
    {
        if (reapplyBetsButton != null)
        {
            ButtonSpriteFlasher.StopFlash(reapplyBetsButton);
        }
    }

    /// <summary>
    /// Start take button flashing
    /// </summary>
    public void StartTakeButtonFlash()
    {
        StopTakeButtonFlash();
        // Betting is locked here; claiming through OnTakeButtonClicked does not reopen it in this
        // class, and only the next OnNewSessionStarted does.
        takeButtonFlashing = true;
        // Disable betting while winnings are pending
        betManager.canPlaceBets = false;
        betManager.SetAllButtonsEnabled(false);
        if (takeButton != null && takeButtonGlowSprite != null)
        {
            ButtonSpriteFlasher.StartFlash(takeButton, takeButtonGlowSprite,
                this, reapplyFlashInterval);
        }
    }

    public void StopTakeButtonFlash()
    {
        if (takeButton != null)
        {
            ButtonSpriteFlasher.StopFlash(takeButton);
        }
        takeButtonFlashing = false;
    }

    /// <summary>
    /// Start BetOk button flashing
    /// </summary>
    private void StartBetOkButtonFlash()
    {
        StopBetOkButtonFlash();

        if (betOkButton != null && betOkButtonGlowSprite != null)
        {
            ButtonSpriteFlasher.StartFlash(betOkButton, betOkButtonGlowSprite,
                this, reapplyFlashInterval);
            // Ensure Reapply is stopped and hidden when BetOk flash starts
            if (reapplyBetsButton != null)
            {
                reapplyBetsButton.gameObject.SetActive(false);
                StopReapplyButtonFlash();
            }
        }
    }

    private void StopBetOkButtonFlash()
    {
        if (betOkButton != null)
        {
            ButtonSpriteFlasher.StopFlash(betOkButton);
        }
    }

    /// <summary>
    /// Check and update BetOk button flash based on conditions
    /// Flash when: bet >= 5 AND more than 10 seconds remaining
    /// Stop when: betting closes OR bet placed
    /// </summary>
    private void CheckBetOkButtonFlashConditions()
    {
        if (betManager == null) return;

        // 5 is the minimum bet from the start message; BetOk flashes only when a real bet is
        // pending, there is time left and nothing has been sent yet.
        bool conditionsMet = betManager.GetTotalBetAmount() >= GameConstants.MINIMUM_BET_AMOUNT &&
                             currentTimerValue > GameConstants.AUTO_BET_TIME_THRESHOLD &&
                             !betPlacedThisSession &&
                             betManager.canPlaceBets;

        if (conditionsMet)
        {
            if (!ButtonSpriteFlasher.IsFlashing(betOkButton))
            {
                StartBetOkButtonFlash();
            }
        }
        else
        {
            // Stop flash if conditions not met
            if (ButtonSpriteFlasher.IsFlashing(betOkButton))
            {
                StopBetOkButtonFlash();
            }
        }
    }

    private void OnDestroy()
    {
        if (betManager != null)
        {
            // Unsubscribing keeps the manager from calling into this destroyed object.
            betManager.OnTotalBetAmountChanged -= OnTotalBetAmountChanged;
        }
    }

    /// <summary>
    /// Navigate to dashboard scene
    /// </summary>
    public void GoToDashboard()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Dashboard");
    }

    /// <summary>
    /// Handle Take button click - triggers pending winnings claim
    /// </summary>
    public void OnTakeButtonClicked()
    {
        StopTakeButtonFlash();
        FunTargetMainScript mainScript = FindObjectOfType<FunTargetMainScript>();
        if (mainScript != null)
        {
            mainScript.ClaimPendingWinnings();
        }
    }

    /// <summary>
    /// Display pending winning data on UI without auto-refreshing
    /// User must click Take button to claim the winnings
    /// </summary>
    public void ShowPendingWinnings(float winAmount)
    {
        // Shows the amount only; claiming happens on the Take click, not here.
        if (winnerText != null)
        {
            winnerText.text = string.Format("{0:F2}", winAmount);
        }
        ShowInstructionMessage("Congratulations!!! You Win.");
    }
}
