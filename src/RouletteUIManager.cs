using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

/// <summary>
/// Manages the overall UI for the Roulette game
/// This component handles all UI text elements, bet summary, and game information display
/// </summary>
public class RouletteUIManager : MonoBehaviour
{
    // Reapply button flash settings
    [Header("Reapply Button Flash Settings")]
    [Tooltip("Flash interval in seconds")]
    public float reapplyFlashInterval = 0.5f;
    
    [Header("Bet Summary UI")]
    public TMP_Text totalBetsText;           // Total amount of bets placed
    public TMP_Text yourBetsText;            // Number of bets placed (show as numbers instead of names)
    public Transform betsListParent;         // Parent object for bet items (optional, can be null)

    [Header("Score/Balance UI")]
    [Tooltip("Display player's current balance")]
    public TMP_Text scoreText;               // Your current balance display
    
    [Header("Timer UI")]
    [Tooltip("Display time remaining in M:SS format")]
    public TMP_Text timerText;               // Timer display under Score heading
    
    [Header("Winner Display UI")]
    [Tooltip("Display last winning number")]
    public TMP_Text winnerText;              // Last winning number (e.g., "27")
    
    [Header("Recent Sessions UI")]
    [Tooltip("Display last 5 winning numbers")]
    public TMP_Text[] lastWinningNumbersText; // Max 5 recent results
    
    [Header("Previous Bets UI")]
    [Tooltip("Panel showing previous bets with re-apply button")]
    public GameObject previousBetsPanel;     // Panel containing previous bets UI
    public Transform previousBetsListParent; // Parent for previous bet items
    public Button reapplyBetsButton;         // "Re-apply Previous Bets" button

    [Header("Chip Selection UI")]
    [Tooltip("Array of chip selection buttons")]
    public Button[] chipButtons;             // Array of chip selection buttons

    [Header("Action Buttons")]
    [Tooltip("Confirm bets button")]
    public Button betOkButton;               // "Confirm Bets" button
    [Tooltip("Cancel all bets button")]
    public Button cancelBetButton;           // "Cancel All Bets" button
    [Tooltip("Take button (if needed)")]
    public Button takeButton;                // Button that replaces bet button when timerValue == 0
    [Tooltip("Cancel specific bet button")]
    public Button cancelSpecificBetButton;   // Button for canceling specific bets
    [Tooltip("Go to dashboard button: ")]
    public Button goToDashboardButton;

    [Header("Betting Controls")]
    [Tooltip("Parent object for all betting controls (to enable/disable)")]
    public GameObject bettingControlsParent; // Parent for all betting UI controls

    [Header("Instruction Messages UI")]
    [Tooltip("Text field for displaying instruction messages")]
    public TMP_Text instructionMessageText;  // Text field for instruction messages under previous bets

    // Bet Ok button flash settings
    [Header("Bet OK Button Flash Settings")]
    [Tooltip("Glow sprite for bet OK button flashing")]
    public Sprite betOkButtonGlowSprite;

    [Tooltip("Glow sprite for reapply button flashing")]
    public Sprite reapplyButtonGlowSprite;

    // Take button flash settings
    [Header("Take Button Flash Settings")]
    [Tooltip("Glow sprite for take button flashing")]
    public Sprite takeButtonGlowSprite;

    // Private variables
    private RouletteUnifiedBetManager unifiedBetManager;
    private bool hasPreviousBets = false;
    private PreviousBetData[] currentPreviousBets;
    private int currentTimerValue; // Track current timer value
    public bool betPlacedThisSession = false; // Track if bet was placed this session
    public bool takeButtonFlashing = false; // Track if take button is currently flashing
    
    // Button visibility state tracking to prevent unnecessary updates
    private bool lastShowReapply = false;
    private bool lastShowBetOk = false;

    // Pending winnings flag — blocks Bet OK on page refresh
    private bool hasPendingWinnings = false;
    
    void Start()
    {
        
            instructionMessageText.text = "Please Bet to Start Game . Minimum Bet=5";

        // Ensure previous bets panel is hidden at start
        if (previousBetsPanel != null)
        {
            previousBetsPanel.SetActive(false);
        }
        // Find unified bet manager
        unifiedBetManager = FindObjectOfType<RouletteUnifiedBetManager>();
        // Without a bet manager, the summary and flashing never update and all bet actions are
        // ignored.
        if (unifiedBetManager != null)
        {
            // Subscribe to bet events
            unifiedBetManager.OnTotalBetAmountChanged += OnTotalBetAmountChanged;
        }
        
        // Set up button listeners
        if (betOkButton != null)
            betOkButton.onClick.AddListener(OnBetOkClicked);
            
        if (cancelBetButton != null)
            cancelBetButton.onClick.AddListener(OnCancelBetClicked);
            
        if (reapplyBetsButton != null)
            reapplyBetsButton.onClick.AddListener(OnReapplyBetsClicked);
            
        if (cancelSpecificBetButton != null)
            cancelSpecificBetButton.onClick.AddListener(OnCancelSpecificBetClicked);

        if (goToDashboardButton != null)
            goToDashboardButton.onClick.AddListener(GoToDashboard);
        if (takeButton != null)
            takeButton.onClick.AddListener(OnTakeButtonClicked);
            
    }

    void Update()
    {
        // Check if a keyboard is available
        if (Keyboard.current == null)
        {
            return;
        }
        
        // Check if an input field is currently selected or active
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            if (selectedObject.GetComponent<UnityEngine.UI.InputField>() != null || 
                selectedObject.GetComponent<TMPro.TMP_InputField>() != null)
            {
                return; // Don't process keyboard shortcuts when typing
            }
        }
        
        // Bet ok button (Enter key)
        if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
        {
            // The shortcut obeys the same visibility and interactable state as the button. A
            // hidden or disabled Bet OK can't be triggered from the keyboard.
            if (betOkButton != null && betOkButton.gameObject.activeInHierarchy && betOkButton.interactable)
            {
                OnBetOkClicked();
                // Returning after a shortcut handles one action per frame, so Enter and Space
                // pressed together only confirm.
                return;
            }
        }
        
        // Take button (Space - take button if flashing)
        if (Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            // Space only collects while the Take button is shown and interactable, matching a
            // mouse click.
            if (takeButton != null && takeButton.gameObject.activeInHierarchy && takeButton.interactable)
            {
                OnTakeButtonClicked();
                return;
            }
        }
        
    }

    /// <summary>
    /// Update the score/balance text
    /// </summary>
    public void UpdateScore(float balance)
    {
        if (scoreText != null)
        {
            // Balance is shown with two decimals, for example 12.5 shows as "12.50".
            scoreText.text = balance.ToString("F2");
        }
    }


    /// <summary>
    /// Update the timer time display ONLY (no bet UI) - Original method
    /// </summary>
    public void UpdateTimer(int timeRemaining)
    {
        // The stored value is read by CheckBetOkButtonFlashConditions, so it must be set before
        // that check runs at the end of this method.
        currentTimerValue = timeRemaining; // Track current timer value
        
        // Disable betting UI buttons when timer <= 10 seconds
        if (timeRemaining <= GameConstants.AUTO_BET_TIME_THRESHOLD && unifiedBetManager != null)
        {
            unifiedBetManager.canPlaceBets = false;
            unifiedBetManager.SetAllButtonsEnabled(false);
        }
        
        if (timerText != null)
        {
            // Display seconds in 0:SS format
            timerText.text = $"0:{timeRemaining:D2}";
        }
        
        // Check flash conditions when timer updates
        CheckBetOkButtonFlashConditions();
    }

    /// <summary>
    /// Update the winner display
    /// </summary>
    public void UpdateWinner(string winningNumber)
    {
        if (winnerText != null)
        {
            winnerText.text = winningNumber;
        }
    }
    
    public void UpdateWinner(float winAmount)
    {
        if (winnerText != null)
        {
            winnerText.text = $"{winAmount:F2}";
        }
    }

    /// <summary>
    /// Update the recent sessions display (last 5 winning numbers)
    /// </summary>
    public void UpdateRecentSessions(RecentSessionData[] sessions)
    {
        if (lastWinningNumbersText == null || sessions == null || sessions.Length == 0)
            return;

        int displayCount = 0;

        // Take the last 5 sessions (they're already sorted by getSessions)
        foreach (var session in sessions)
        {
            if (displayCount >= lastWinningNumbersText.Length)
                break;

            // Sessions with no result or an empty number are skipped, and they don't take up a
            // display slot.
            if (session != null && session.result != null && !string.IsNullOrEmpty(session.result.number))
            {
                // Access TMP_Text elements directly without GetComponent
                lastWinningNumbersText[displayCount].text = session.result.number;
                // Only "red" gets red text. Every other color value, including black and green,
                // shows as white.
                lastWinningNumbersText[displayCount].color = (session.result.color == "red") ? Color.red : Color.white;
                displayCount++;
            }
        }
    }


    /// <summary>
    /// Update previous bets display with re-apply functionality
    /// </summary>
    public void UpdatePreviousBets(PreviousBetData[] bets)
    {
        if (previousBetsPanel == null || bets == null || bets.Length == 0)
        {
            if (previousBetsPanel != null)
            {
                previousBetsPanel.SetActive(false);
            }
            return;
        }

        // The panel is shown before its old children are cleared. Destroy takes effect at the end
        // of the frame, so iterating the children while destroying them is allowed.
        previousBetsPanel.SetActive(true);

        // Clear existing previous bet UI elements
        if (previousBetsListParent != null)
        {
            foreach (Transform child in previousBetsListParent)
            {
                Destroy(child.gameObject);
            }
        }

    }

    /// <summary>
    /// Enable or disable betting controls
    /// </summary>
    public void SetBettingControlsEnabled(bool enabled)
    {
        // Hiding the parent and setting interactable are both done, so individual buttons stay off
        // even if they sit outside this parent.
        if (bettingControlsParent != null)
        {
            bettingControlsParent.SetActive(enabled);
        }

        // Also enable individual buttons
        if (betOkButton != null)
            betOkButton.interactable = enabled;
            
        if (cancelBetButton != null)
            cancelBetButton.interactable = enabled;

        // Enable/disable chip buttons array
        if (chipButtons != null)
        {
            foreach (Button chipButton in chipButtons)
            {
                if (chipButton != null)
                    chipButton.interactable = enabled;
            }
        }
    }

    /// <summary>
    /// Callback when bet OK button is clicked
    /// </summary>
    private void OnBetOkClicked()
    {
        var roulette = FindObjectOfType<RouletteMainScript>();

        // Block if winnings are pending
        if (roulette != null && roulette.HasPendingWinnings()) {
            return;
        }

        // Stop flashing Bet OK button immediately when clicked
        StopBetOkButtonFlash();

        // The flag is set even if betting has already closed and nothing is sent. This stops Bet
        // OK from flashing again for the rest of the session.
        betPlacedThisSession = true; // Mark that bet was placed this session

        if (roulette != null && unifiedBetManager != null)
        {
            // Bets are only sent while betting is open. After the ten-second cutoff the click has
            // no effect beyond the flag.
            if (unifiedBetManager.canPlaceBets)
            {
                roulette.PlaceAllBets();
            }
        }
    }

    /// <summary>
    /// Callback when cancel bet button is clicked (cancels all bets)
    /// </summary>
    private void OnCancelBetClicked()
    {
        if (unifiedBetManager != null && unifiedBetManager.canPlaceBets)
        {
            unifiedBetManager.CancelAllBets();
        }
    }

    /// <summary>
    /// Callback when cancel specific bet button is clicked (removes one bet)
    /// </summary>
    private void OnCancelSpecificBetClicked()
    {
        if (unifiedBetManager != null && unifiedBetManager.canPlaceBets)
        {
            unifiedBetManager.CancelSpecificBet();
        }
    }

    /// <summary>
    /// Callback when re-apply previous bets button is clicked
    /// </summary>
    private void OnReapplyBetsClicked()
    {
        if (unifiedBetManager == null)
        {
            Debug.LogWarning("UnifiedBetManager not found. Cannot apply previous bets.");
            return;
        }

        // Previous bets are stored only by OnNewSessionStarted. Until a session starts, this path
        // reports that there is nothing to apply.
        if (currentPreviousBets == null || currentPreviousBets.Length == 0)
        {
            Debug.LogWarning("No previous bets to apply.");
            ShowInstructionMessage("No previous bets to apply.");
            return;
        }

        // The cutoff applies to re-applying as well, so old bets can't be added in the last ten
        // seconds.
        if (!unifiedBetManager.canPlaceBets)
        {
            Debug.LogWarning("Cannot apply bets: betting is closed.");
            ShowInstructionMessage("Cannot apply bets: betting is closed.");
            return;
        }

        // Apply previous bets through unified manager (player interaction flag already set when button was shown)
        unifiedBetManager.ApplyPreviousBets(currentPreviousBets);
        
        // Mark that player has interacted this session when they apply bets
        unifiedBetManager.MarkPlayerInteraction();

        // Stop flashing and hide reapply button after applying bets
        StopReapplyButtonFlash();
        UpdateButtonVisibility();

        ProductionLogger.LogImportant("Previous bets applied successfully.");
        ShowInstructionMessage("Previous bets applied.");
    }

    /// <summary>
    /// Update bet summary (total amount and count)
    /// </summary>
    public void UpdateBetSummary(float totalAmount, int totalBets)
    {
        if (totalBetsText != null)
        {
            totalBetsText.text = $"{totalAmount:F2}";
        }

        if (yourBetsText != null)
        {
            yourBetsText.text = $"{totalBets}";
        }
    }

    /// <summary>
    /// Event callback for when total bet amount changes
    /// </summary>
    void OnTotalBetAmountChanged(float totalAmount)
    {
        // Get both total amount and bet count from the manager
        float betAmount = unifiedBetManager?.GetTotalBetAmount() ?? 0f;
        // The count comes from click history rather than the event argument, so the summary shows
        // clicks made, not distinct bets.
        int betCount = unifiedBetManager?.GetClickHistoryCount() ?? 0;
        
        UpdateBetSummary(betAmount, betCount);
        
        // Hide reapply button when player places any bet (stop flashing too)
        if (betCount > 0)
        {
            StopReapplyButtonFlash();
            if (reapplyBetsButton != null)
                reapplyBetsButton.gameObject.SetActive(false);
        }
        
        // Check flash conditions when bet changes
        CheckBetOkButtonFlashConditions();
        
        // Re-evaluate button visibility: hide BetOK and restart ReApply flash
        // if player just canceled all bets back to 0
        UpdateButtonVisibility();
    }

    /// <summary>
    /// Show an instruction message under previous bets
    /// </summary>
    public void ShowInstructionMessage(string message)
    {
        if (instructionMessageText != null)
        {
            instructionMessageText.text = message;
            instructionMessageText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Handle new session start - refresh UI and apply previous bets if available
    /// </summary>
    public void OnNewSessionStarted(PreviousBetData[] previousBets, bool userWon)
    {
        // Reset any previous lock condition when timer != 0
        if (unifiedBetManager != null)
        {
            unifiedBetManager.ResetPlayerInteractionState();
            // Re-enable betting when new session starts with wait time
            unifiedBetManager.SetAllButtonsEnabled(true);
            // canPlaceBets is set between the two enable calls. Both SetAllButtonsEnabled calls
            // pass true, so the buttons end up enabled either way.
            unifiedBetManager.canPlaceBets = true;
            // Restore all buttons when timer > 10 seconds
            unifiedBetManager.SetAllButtonsEnabled(true);
        }

        // Reset bet placement flag for new session
        betPlacedThisSession = false;
        
        // Stop flashing buttons when new session starts
        StopBetOkButtonFlash();

        // Store previous bets data
        currentPreviousBets = previousBets;
        // Null and empty arrays are both treated as having no previous bets. This hides Re-apply
        // and leaves Bet OK as the visible choice.
        hasPreviousBets = previousBets != null && previousBets.Length > 0;

        // Show/hide buttons based on availability (now, when timer is actually 0)
        UpdateButtonVisibility();

        // Start flashing Reapply Bets if there are previous bets
        if (hasPreviousBets)
        {
            StartReapplyButtonFlash();
        }

        // Show "you win" message if user won
        if (userWon)
        {
            ShowInstructionMessage("Congratulations!!! You Win");
            StartTakeButtonFlash(); // Start flashing Take button to indicate winning
        }

        // Ensure the Take button is visible
        if (takeButton != null)
        {
            takeButton.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Update button visibility based on state
    /// </summary>
    private void UpdateButtonVisibility()
    {
        if (unifiedBetManager == null) return;
        
        bool playerHasInteracted = unifiedBetManager.HasPlayerInteractedThisSession();
        // Re-apply is offered only until the player does something this session. After that, Bet
        // OK takes its place.
        bool showReapply = hasPreviousBets && !playerHasInteracted;
        // Bet OK and Re-apply are mutually exclusive here: exactly one is shown. The else branch
        // below is never reached with these two values.
        bool showBetOk = !showReapply; // Show Bet OK when reapply is hidden
        
        // Only update if state actually changed
        if (showReapply == lastShowReapply && showBetOk == lastShowBetOk)
        {
            return; // No change needed, skip update
        }
        
        // State changed, update tracking variables
        lastShowReapply = showReapply;
        lastShowBetOk = showBetOk;
        
        // Simple condition: If no player interaction and previous bets exist, show reapply
        if (showBetOk)
        {
            if (betOkButton != null)
                betOkButton.gameObject.SetActive(true);
            if (reapplyBetsButton != null)
            {
                reapplyBetsButton.gameObject.SetActive(false);
                // Stop Reapply Bets flashing when hiding the button
                StopReapplyButtonFlash();
            }
        }
        else if (showReapply)
        {
            if (reapplyBetsButton != null)
                reapplyBetsButton.gameObject.SetActive(true);
            if (betOkButton != null)
            {
                betOkButton.gameObject.SetActive(false);
                // Stop BetOK flashing when hiding the button
                StopBetOkButtonFlash();
            }
        }
        else
        {
            // Hide both buttons (timer running or player has interacted)
            if (betOkButton != null)
            {
                betOkButton.gameObject.SetActive(false);
                StopBetOkButtonFlash();
            }
            if (reapplyBetsButton != null)
            {
                reapplyBetsButton.gameObject.SetActive(false);
                // Stop Reapply Bets flashing when hiding the button
                StopReapplyButtonFlash();
            }
        }
    }
    
    /// <summary>
    /// Start flashing the reapply button with predefined glow sprite
    /// </summary>
    private void StartReapplyButtonFlash()
    {
        StopReapplyButtonFlash(); // Stop any existing flash first
        
        if (reapplyBetsButton != null && reapplyButtonGlowSprite != null)
        {
            ButtonSpriteFlasher.StartFlash(reapplyBetsButton, reapplyButtonGlowSprite, this, reapplyFlashInterval);

            // Ensure Bet OK button is hidden when reapply button is shown
            if (betOkButton != null)
            {
                betOkButton.gameObject.SetActive(false);
                StopBetOkButtonFlash(); // Stop flashing BetOK when hiding it
            }
        }
    }
    
    /// <summary>
    /// Stop flashing the reapply button and restore original sprite
    /// </summary>
    private void StopReapplyButtonFlash()
    {
        if (reapplyBetsButton != null)
        {
            ButtonSpriteFlasher.StopFlash(reapplyBetsButton);
        }
    }
    
    /// <summary>
    /// Start flashing the Take button with predefined glow sprite
    /// </summary>
    public void StartTakeButtonFlash()
    {
        // Any running flash is stopped before starting a new one. Otherwise two flash loops could
        // alternate sprites on the same button.
        StopTakeButtonFlash();
        takeButtonFlashing = true;

        // Disable any bets when Take button is flashing
        if (unifiedBetManager != null)
        {
            unifiedBetManager.canPlaceBets = false;
            unifiedBetManager.SetAllButtonsEnabled(false);
        }

        if (takeButton != null && takeButtonGlowSprite != null)
        {
            ButtonSpriteFlasher.StartFlash(takeButton, takeButtonGlowSprite, this, reapplyFlashInterval);
        }
    }
    
    /// <summary>
    /// Stop flashing the Take button and restore original sprite
    /// </summary>
    public void StopTakeButtonFlash()
    {
        if (takeButton != null)
        {
            ButtonSpriteFlasher.StopFlash(takeButton);
        }
        takeButtonFlashing = false;
    }
    
    /// <summary>
    /// Start flashing the Bet OK button to indicate ready to place bet
    /// </summary>
    private void StartBetOkButtonFlash()
    {
        StopBetOkButtonFlash(); // Stop any existing flash first
        
        if (betOkButton != null && betOkButtonGlowSprite != null)
        {
            ButtonSpriteFlasher.StartFlash(betOkButton, betOkButtonGlowSprite, this, reapplyFlashInterval);

            // Hide Reapply Bets button when BetOK starts flashing
            if (reapplyBetsButton != null)
            {
                reapplyBetsButton.gameObject.SetActive(false);
                StopReapplyButtonFlash(); // Stop flashing Reapply when hiding it
            }
        }
    }
    
    /// <summary>
    /// Stop flashing the Bet OK button and restore original sprite
    /// </summary>
    private void StopBetOkButtonFlash()
    {
        if (betOkButton != null)
        {
            ButtonSpriteFlasher.StopFlash(betOkButton);
        }
    }

    /// <summary>
    /// Check conditions and start/stop Bet OK button flashing accordingly
    /// </summary>
    private void CheckBetOkButtonFlashConditions()
    {
        if (unifiedBetManager == null) return;
        
        // Guard: Only proceed if Bet OK button exists and is active
        if (betOkButton == null || !betOkButton.gameObject.activeInHierarchy) 
        {
            return;
        }

        // Flash Bet OK only when: bet >= 5, timer > 10, and bet NOT yet placed this session
        if (unifiedBetManager.GetTotalBetAmount() >= GameConstants.MINIMUM_BET_AMOUNT && currentTimerValue > GameConstants.AUTO_BET_TIME_THRESHOLD &&
            !betPlacedThisSession && unifiedBetManager.canPlaceBets && !hasPendingWinnings)
        {
            // The IsFlashing checks keep the flash from restarting on every timer tick, which
            // would reset its interval each second.
            if (!ButtonSpriteFlasher.IsFlashing(betOkButton))
            {
                StartBetOkButtonFlash();
            }
        }
        else
        {
            if (ButtonSpriteFlasher.IsFlashing(betOkButton))
            {
                StopBetOkButtonFlash();
            }
        }
    }

    /// <summary>
    /// Clean up event subscriptions
    /// </summary>
    void OnDestroy()
    {
        // The handler is unsubscribed so the bet manager doesn't call into this destroyed
        // component.
        if (unifiedBetManager != null)
        {
            unifiedBetManager.OnTotalBetAmountChanged -= OnTotalBetAmountChanged;
        }
    }

    public void GoToDashboard()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Dashboard");
    }

    /// <summary>
    /// Called when Take button is clicked - claims pending winnings, starts new session
    /// </summary>
    public void OnTakeButtonClicked()
    {
        // The flash is stopped before claiming, so the button stops prompting even if
        // RouletteMainScript is absent.
        StopTakeButtonFlash();

        var roulette = FindObjectOfType<RouletteMainScript>();
        if (roulette != null)
        {
            roulette.ClaimPendingWinnings();
        }
    }

    public void SetHasPendingWinnings(bool value)
    {
        hasPendingWinnings = value;
        // Only setting the flag stops the flash. Clearing it doesn't restart the flash; that
        // happens at the next timer or bet update.
        if (value) StopBetOkButtonFlash();   // Stop BetOK flashing if pending winnings restored
    }

    public void ShowPendingWinnings(float winAmount)
    {
        if (winnerText != null) winnerText.text = $"{winAmount:F2}";
        ShowInstructionMessage("Congratulations!!! You Win.");
    }

    public void ResetWinnerText()
    {
        // "0" is shown as the reset state for the winner text, not an empty string.
        if (winnerText != null) winnerText.text = "0";
    }
}
