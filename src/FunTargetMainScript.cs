using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Main orchestrator for FunTarget game. Coordinates all game components.
/// </summary>
public class FunTargetMainScript : MonoBehaviour
{
    /// <summary>
    /// Set from ApiConfig in Start; OnDestroy leaves the socket room only when it is non-empty.
    /// </summary>
    private string gameId = "";
    private string currentSessionId = "";
    
    [Header("Reel Reference")]
    public CenterSpriteReel reelScript;
    
    [Header("Manager References")]
    public FunTargetBetManager betManager;
    public FunTargetUIManager uiManager;
    
    [Header("Audio")]
    [Tooltip("Drag your MP3/WAV Audio File here")]
    public AudioClip tickSoundClip;
    [Tooltip("Drag your MP3/WAV Audio File here")]
    public AudioClip spinSoundClip;
    [Tooltip("Optional. If unset, sound effects use the same AudioSource as tick.")]
    public AudioSource soundEffectsSource;
    [Tooltip("Plays when spin starts")]
    public AudioClip wheelStartClip;
    [Tooltip("Plays just before spin ends (wheel stop feel)")]
    public AudioClip wheelEndClip;
    [Tooltip("Plays when you win after spin ends")]
    public AudioClip winClip;
    [Tooltip("Plays when take/claim succeeds")]
    public AudioClip takeClip;
    [Tooltip("Plays when you lose after spin (only if a bet was placed)")]
    public AudioClip loseClip;
    [Tooltip("Plays when user clicks a bet button (each tap or long-press step)")]
    public AudioClip betClickClip;
    [Tooltip("Plays when user selects a chip denomination")]
    public AudioClip chipClickClip;
    /// <summary>
    /// Cached and reused every tick so the countdown does not allocate a new wait object each
    /// second.
    /// </summary>
    private static readonly WaitForSeconds oneSecondWait = new WaitForSeconds(1f);
    
    private AudioSource tickSoundSource;
    
    // Game state
    private float currentBalance = 0f;
    private int currentTimeRemaining = 0;
    private Coroutine timerCoroutine;
    private bool timerRunning = false;
    private bool isSpinning = false;
    private bool autoBetTriggered = false;
    
    // Latest session from current round
    private SessionInfo storedSessionData;
    
    // Winning number and color for animation
    private string pendingWinningNumber = null;
    private string pendingWinningImage = null;
    
    // User's win status for propagation
    private bool userWon = false;
    // Set true in FetchSessionDuringSpin if this round's previous_bets has user's bets
    private bool hadBetThisRound = false;
    
    // Store recent sessions and previous bets
    private RecentSessionData[] recentSessions = new RecentSessionData[0];
    private PreviousBetData[] previousBets = new PreviousBetData[0];
    
    // Store pending winnings for claim
    private PendingWinning[] pendingWinnings = null;
    private bool hasPendingWinnings = false;
    
    // Track if animation has been triggered to prevent double triggering
    private bool animationTriggered = false;

    void Start()
    {
        gameId = ApiConfig.FunTargetGameId;

        if (tickSoundSource == null)
        {
            tickSoundSource = GetComponent<AudioSource>();
            if (tickSoundSource == null)
            {
                tickSoundSource = gameObject.AddComponent<AudioSource>();
            }
        }

        // Auto-find references
        if (reelScript == null)
        {
            reelScript = FindObjectOfType<CenterSpriteReel>();
        }
        if (betManager == null)
        {
            betManager = FindObjectOfType<FunTargetBetManager>();
        }
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<FunTargetUIManager>();
        }

        InitializeGame();
    }

    public void PlayTick(AudioClip soundToPlay)
    {
        if (tickSoundSource == null)
        {
            tickSoundSource = GetComponent<AudioSource>();
            if (tickSoundSource == null)
            {
                tickSoundSource = gameObject.AddComponent<AudioSource>();
            }
        }

        if (tickSoundSource != null && soundToPlay != null)
        {
            tickSoundSource.PlayOneShot(soundToPlay);
        }
    }

    private void PlaySound(AudioSource source, AudioClip clip)
    {
        if (clip == null)
        {
            return;
        }

        // Falls back to the tick source, creating an AudioSource if needed, so effects still play
        // when no separate source is assigned.
        AudioSource targetSource = source != null ? source : tickSoundSource;
        if (targetSource == null)
        {
            tickSoundSource = GetComponent<AudioSource>();
            if (tickSoundSource == null)
            {
                tickSoundSource = gameObject.AddComponent<AudioSource>();
            }
            targetSource = tickSoundSource;
        }

        if (targetSource != null)
        {
            targetSource.PlayOneShot(clip);
        }
    }

    private void InitializeGame()
    {
        // Get active session and join
        GetActiveSessionAndJoin();
        
        // Connect to socket and join FunTarget game room
        ConnectSocketAndJoinGame();

        // Subscribe to BetManager events
        if (betManager != null)
        {
            betManager.OnBalanceUpdated += HandleBalanceUpdated;
            betManager.OnBetError += HandleBetError;
            betManager.OnTotalBetAmountChanged += HandleTotalBetAmountChanged;
            betManager.OnBetButtonClicked += HandleBetButtonClicked;
            betManager.OnChipSelected += HandleChipSelected;

            // Fetch balance on scene load
            betManager.FetchPlayerBalance();
        }
    }

    /// <summary>
    /// GET active session and join it.
    /// </summary>
    private void GetActiveSessionAndJoin()
    {
        string url = ApiConfig.Url($"/api/games/{ApiConfig.FunTargetGameId}/sessions/active");

        ApiService.Instance.Get(url, (responseJson) =>
        {
            try
            {
                ActiveSessionResponse response = JsonUtility.FromJson<ActiveSessionResponse>(responseJson);
                
                // Read before the success check, so it assumes data is present even when success
                // is false.
                betManager.currenSessionBetPlaced = response.data.has_placed_bet;

                if (response.success)
                {
                    // Store session ID
                    currentSessionId = response.data.session.id;
                    
                    // Store recent sessions and previous bets
                    if (response.data.recent_sessions != null)
                    {
                        recentSessions = response.data.recent_sessions;
                    }

                    // Update UI with recent sessions immediately (so current_bet_color is set)
                    // This ensures betting time class is set before any status-based UI updates
                    if (uiManager != null)
                    {
                        // Recent sessions are pushed to the UI before any pending-winnings or
                        // status handling so the betting colour is set first.
                        uiManager.UpdateRecentSessions(recentSessions);
                        uiManager.UpdatePreviousBets(previousBets);
                    }
                    
                    // Check if user has pending winnings
                    if (response.data.pending_winnings != null && response.data.pending_winnings.Length > 0)
                    {
                        pendingWinnings = response.data.pending_winnings;
                        hasPendingWinnings = true;
                        
                        // Disable betting when there are pending winnings
                        betManager.canPlaceBets = false;
                        // While winnings are unclaimed the board stays locked;
                        // HandlePendingWinningsClaimed is what re-enables it.
                        betManager.SetAllButtonsEnabled(false);
                        
                        // Calculate total pending winnings
                        float totalPending = 0f;
                        // Sums every pending entry, e.g. wins of 20 and 30 show 50 to claim.
                        foreach (var winning in pendingWinnings)
                        {
                            totalPending += winning.win_amount;
                        }
                        
                        // Show pending winnings UI
                        if (uiManager != null)
                        {
                            uiManager.ShowPendingWinnings(totalPending);
                            uiManager.StartTakeButtonFlash();
                        }
                        
                        // The first pending entry supplies the number and image the wheel will
                        // stop on.
                        if (pendingWinnings[0].result != null && !string.IsNullOrEmpty(pendingWinnings[0].result.number))
                        {
                            pendingWinningNumber = pendingWinnings[0].result.number;
                            pendingWinningImage = pendingWinnings[0].result.innerImage;
                        }
                        
                        // Show their bets
                        if (betManager != null && pendingWinnings[0].bets != null && pendingWinnings[0].bets.Length > 0)
                        {
                            betManager.ApplyPendingSessionBets(pendingWinnings[0].bets);
                        }
                        // With no result number this passes an empty string to the flash call.
                        betManager.FlashWinningNumberButton(pendingWinningNumber ?? "");
                    }
                    else
                    {
                        hasPendingWinnings = false;
                        pendingWinnings = null;
                        // No pending winnings, continue normally
                        
                        // Load and display previous bets
                        if (response.data.previous_bets != null)
                        {
                            previousBets = response.data.previous_bets;
                            if (betManager != null)
                            {
                                betManager.LoadPreviousBets(previousBets);
                            }
                        }

                        // The UI is only reset for a new session when no spin is showing.
                        if (!isSpinning && uiManager != null)
                        {
                            uiManager.OnNewSessionStarted(previousBets, false);
                        }

                        // During a spin the session is stored rather than shown, so the result
                        // animation is not disturbed.
                        if (isSpinning)
                        {
                            // Store session data for later use - don't update UI during spin
                            storedSessionData = response.data.session;
                        }
                        else
                        {
                            // Update UI immediately if not spinning
                            UpdateSessionUI(response.data.session);
                            
                            // Calculate timer from betting_end_time (always recalculate, don't use server's time_remaining)
                            CalculateAndStartTimer(response.data.session);
                        }

                        // Rejoining a round the player already bet in restores those bets and
                        // keeps the board locked so the same round is not bet twice.
                        if (response.data.has_placed_bet)
                        {
                            betManager.currenSessionBetPlaced = true;
                            betManager.ApplyPendingSessionBets(response.data.session_bets);
                            uiManager.ShowInstructionMessage("Your Bet Has Been Accepted.");
                            betManager.canPlaceBets = false;
                            betManager.SetAllButtonsEnabled(false);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("No active session found. Will retry when session becomes available.");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing active session response: {e.Message}");
            }
        },
        (error) =>
        {
            Debug.LogError($"Failed to get active session: {error}");
        });
    }

    /// <summary>
    /// Calculate timer duration from betting_end_time and start timer.
    /// </summary>
    private void CalculateAndStartTimer(SessionInfo session)
    {
        try
        {
            // Parsed as local time and compared with DateTime.Now; an end time 42.7 s ahead gives
            // 42, and a past end time gives 0.
            DateTime bettingEndTime = DateTime.Parse(session.betting_end_time);
            DateTime now = DateTime.Now;
            TimeSpan timeUntilEnd = bettingEndTime - now;
            int timeRemaining = Mathf.Max(0, (int)timeUntilEnd.TotalSeconds);

            StartTimerWithSound(timeRemaining);
        }
        catch (Exception e)
        {
            // Any parse failure falls back to the server's own time_remaining.
            Debug.LogError($"Error parsing betting_end_time: {e.Message}. Using time_remaining instead.");

            // Fallback to time_remaining if parsing fails
            StartTimerWithSound(session.time_remaining);
        }
    }

    /// <summary>
    /// Start timer countdown in coroutine.
    /// </summary>
    private void StartTimerWithSound(int timeRemaining)
    {
        currentTimeRemaining = timeRemaining;
        // Resetting this lets the 10-second auto-bet fire once for the new round.
        autoBetTriggered = false; // Reset flag when timer starts

        // Don't restart if already running
        if (timerCoroutine == null)
        {
            timerCoroutine = StartCoroutine(TimerWithSoundCoroutine());
        }
    }

    /// <summary>
    /// Timer countdown coroutine.
    /// </summary>
    private System.Collections.IEnumerator TimerWithSoundCoroutine()
    {
        timerRunning = true;

        // Runs for the life of the object; OnDestroy stops it.
        while (true)
        {
            // Play tick sound
            if (!isSpinning)
            {
                PlayTick(tickSoundClip);
            }

            // At 10 seconds or less - trigger auto-bet (a round joined with less left gets it too)
            if (currentTimeRemaining <= GameConstants.AUTO_BET_TIME_THRESHOLD)
            {
                CheckAutoBet();
            }
            
            // Wait 1 second
            yield return oneSecondWait;

            currentTimeRemaining--;
            // The tick after 0 ends the round: the spin starts and the counter wraps to 59 until
            // the next session fetch sets the real time.
            if (currentTimeRemaining < 0)
            {
                OnTimerEnded();
                currentTimeRemaining = 59;
                autoBetTriggered = false;
            }

            // Update timer UI
            if (uiManager != null)
            {
                uiManager.UpdateTimer(currentTimeRemaining);
            }
        }
    }

    /// <summary>
    /// Called when timer ends.
    /// </summary>
    private void OnTimerEnded()
    {
        // Set spinning flag to prevent auto-bets during spin
        isSpinning = true;
        
        // Reset animation trigger for new spin
        animationTriggered = false;

        // Update "FOR AMUSEMENT ONLY NO CASH VALUE" during spin
        uiManager.ShowInstructionMessage("FOR AMUSEMENT ONLY NO CASH VALUE");

        // Prepare for animation - disable betting
        PrepareAnimation();

        // Fetch session to get the winning number
        FetchSessionDuringSpin();
    }

    /// <summary>
    /// Fetch session during spin to get winning number and results.
    /// </summary>
    private void FetchSessionDuringSpin()
    {
        string url = ApiConfig.Url($"/api/games/{ApiConfig.FunTargetGameId}/sessions/active");
        
        // Skip fetching session if there are pending winnings to claim
        // Pending winnings data is already available from initial fetch
        if (hasPendingWinnings && pendingWinnings != null && pendingWinnings.Length > 0)
        {
            // No spin runs, so the flag is cleared again for the ticks, the auto-bet and the
            // session reload after the claim.
            isSpinning = false;
            return;
        }

        ApiService.Instance.Get(url, (responseJson) =>
        {
            try
            {
                ActiveSessionResponse response = JsonUtility.FromJson<ActiveSessionResponse>(responseJson);

                if (response.success && response.data != null)
                {
                    storedSessionData = response.data.session;
                    currentSessionId = response.data.session.id;
                    
                    // Check if user has pending winnings (refresh winning number)
                    if (response.data.pending_winnings != null && response.data.pending_winnings.Length > 0)
                    {
                        // Update pending winnings with fresh data
                        pendingWinnings = response.data.pending_winnings;
                        hasPendingWinnings = true;
                        
                        if (pendingWinnings[0].result != null && !string.IsNullOrEmpty(pendingWinnings[0].result.number))
                        {
                            pendingWinningNumber = pendingWinnings[0].result.number;
                            pendingWinningImage = pendingWinnings[0].result.innerImage;
                        }
                    }
                    else
                    {
                        // No pending winnings - update state if it was previously set
                        if (hasPendingWinnings)
                        {
                            hasPendingWinnings = false;
                            pendingWinnings = null;
                        }

                        // Restart the timer for the next round
                        CalculateAndStartTimer(response.data.session);
                    }
                    
                    // Get winning number from recent_sessions[0].result.number
                    if (response.data.recent_sessions != null && response.data.recent_sessions.Length > 0)
                    {
                        RecentSessionData latestRecentSession = response.data.recent_sessions[0];
                        // A pending winning's own result takes priority over the latest recent
                        // session.
                        if (!hasPendingWinnings && latestRecentSession.result != null && !string.IsNullOrEmpty(latestRecentSession.result.number))
                        {
                            pendingWinningNumber = latestRecentSession.result.number;
                            pendingWinningImage = latestRecentSession.result.innerImage;
                        }
                        
                        // Check if user won in the latest session
                        if (latestRecentSession.user_won)
                        {
                            userWon = true;
                        }
                        
                        // Update stored recent sessions
                        recentSessions = response.data.recent_sessions;
                    }
                    
                    if (response.data.previous_bets != null)
                    {
                        previousBets = response.data.previous_bets;
                    }
                    
                    // Check if user placed bet in current round

                    hadBetThisRound = response.data.has_placed_bet || (response.data.previous_bets != null && response.data.previous_bets.Length > 0);
                    
                    // Set betPlacedThisSession flag for UI
                    uiManager.betPlacedThisSession = hadBetThisRound;
                    
                    // Trigger animation immediately after winning number is available
                    PlayAnimation();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing session response: {e.Message}");
            }
        },
        (error) =>
        {
            Debug.LogError($"Failed to fetch session: {error}");
        });
    }

    /// <summary>
    /// Prepare for animation - disable betting.
    /// </summary>
    private void PrepareAnimation()
    {
        // Disable new bets during spin
        betManager.canPlaceBets = false;
        betManager.SetAllButtonsEnabled(false);
    }

    /// <summary>
    /// Play animation with winning number.
    /// </summary>
    private void PlayAnimation()
    {
        // Prevent double triggering
        if (animationTriggered)
        {
            return;
        }
        
        // Ensure we have winning number
        if (string.IsNullOrEmpty(pendingWinningNumber))
        {
            Debug.LogWarning("PlayAnimation called but pendingWinningNumber not set. Skipping animation.");
            // Without a result the spin is ended at once so betting is not left locked.
            OnSpinComplete();
            return;
        }

        // Mark as triggered to prevent double calls
        animationTriggered = true;

        // Play spin sound
        PlaySound(soundEffectsSource, wheelStartClip);

        if (reelScript != null)
        {
            // Parse winning number as index (0-9)
            if (int.TryParse(pendingWinningNumber, out int winningIndex) && winningIndex >= 0 && winningIndex <= 9)
            {
                reelScript.StopAtIndex(winningIndex, pendingWinningImage);
                
                // Wait for animation to complete
                StartCoroutine(WaitForSpinComplete());
            }
            else
            {
                // Invalid number, just complete
                OnSpinComplete();
            }
        }
        else
        {
            // No reel script, just complete
            OnSpinComplete();
        }
    }

    /// <summary>
    /// Wait for spin animation to complete.
    /// </summary>
    private System.Collections.IEnumerator WaitForSpinComplete()
    {
        // These waits are fixed, 6.5 s plus 0.5 s, not tied to the reel, so they must be kept in
        // step with its spin length.
        yield return new WaitForSeconds(GameConstants.SPIN_ANIMATION_DURATION);
        PlaySound(soundEffectsSource, wheelEndClip);

        // Wait a bit more for spin to visually complete
        yield return new WaitForSeconds(GameConstants.SPIN_COMPLETE_WAIT);
        
        OnSpinComplete();
    }

    /// <summary>
    /// Called when spin completes. Updates UI and prepares for new round.
    /// </summary>
    private void OnSpinComplete()
    {
        // Mark spinning as complete
        isSpinning = false;
        
        // Reset animation triggered flag
        animationTriggered = false;
        
        // If user has pending winnings, don't auto-complete - wait for claim
        if (hasPendingWinnings && pendingWinnings != null && pendingWinnings.Length > 0)
        {
            // Play win sound
            PlaySound(soundEffectsSource, winClip);
            
            // Calculate total pending winnings
            float totalPending = 0f;
            foreach (var winning in pendingWinnings)
            {
                totalPending += winning.win_amount;
            }
            
            // Update winner UI with pending amount
            if (uiManager != null)
            {
                uiManager.UpdateWinner(totalPending);
                uiManager.ShowPendingWinnings(totalPending);
                uiManager.StartTakeButtonFlash();
            }
            uiManager.ShowInstructionMessage("Congratulations!!! You Win.");
            
            // Update recent sessions UI (will show flashing color for pending winnings sessions)
            if (uiManager != null && recentSessions != null && recentSessions.Length > 0)
            {
                uiManager.UpdateRecentSessions(recentSessions);
            }
            
            // Flash winning number button
            if (betManager != null)
            {
                betManager.FlashWinningNumberButton(pendingWinningNumber ?? "");
            }
            
            return;
        }
        
        betManager.FetchPlayerBalance();
        
        // Play lose sound
        if (hadBetThisRound)
        {
            PlaySound(soundEffectsSource, loseClip);
        }

        // Clear previous bets and allow betting for new round
        betManager.CancelAllBets();
        betManager.currenSessionBetPlaced = false;
        betManager.canPlaceBets = true;
        betManager.SetAllButtonsEnabled(true);
        
        // Flash winning number button one last time
        if (betManager != null)
        {
            betManager.FlashWinningNumberButton(pendingWinningNumber ?? "");
        }
        uiManager.ShowInstructionMessage("Please Bet to Start Game . Minimum Bet=5");
        
        // Update recent sessions UI
        if (uiManager != null && recentSessions != null && recentSessions.Length > 0)
        {
            uiManager.UpdateRecentSessions(recentSessions);
        }
        
        // Reset userWon flag for next round
        userWon = false;
        hadBetThisRound = false;
        
        // Notify UI that a new session has started
        if (uiManager != null)
        {
            // userWon was reset just above, so this always passes false.
            uiManager.OnNewSessionStarted(previousBets, userWon);
        }
        
        // Reset for next round
        pendingWinningNumber = null;
        storedSessionData = null;
    }

    /// <summary>
    /// Check if we're at 10 seconds and trigger auto-bet if user has placed bet.
    /// </summary>
    private void CheckAutoBet()
    {
        // Skip auto-bet if already spinning
        if (isSpinning)
        {
            return;
        }

        // Only trigger once
        if (autoBetTriggered)
        {
            return;
        }

        // Check if user has selected any bets
        if (betManager == null)
        {
            return;
        }

        // Check if any bets are selected
        if (betManager.GetTotalBetAmount() >= GameConstants.MINIMUM_BET_AMOUNT)
        {
            autoBetTriggered = true;
            PlaceAllBets();
        }
        else
        {
            betManager.CancelAllBets();
        }

        // Disable new bets
        betManager.canPlaceBets = false;
        betManager.SetAllButtonsEnabled(false);
    }

    /// <summary>
    /// Updates session UI based on session status.
    /// </summary>
    private void UpdateSessionUI(SessionInfo session)
    {
        bool canBet = session.status == "betting" && session.time_remaining > GameConstants.AUTO_BET_TIME_THRESHOLD;
    }

    /// <summary>
    /// Place all selected bets to the API.
    /// </summary>
    public void PlaceAllBets()
    {
        // Stops a second submission in a round whose bets were already accepted.
        if (betManager.currenSessionBetPlaced)
        {
            return;
        }

        if (betManager == null)
        {
            Debug.LogError("BetManager not found!");
            return;
        }

        if (string.IsNullOrEmpty(currentSessionId))
        {
            Debug.LogError("No active session. Cannot place bet.");
            betManager.TriggerBetError("No active session");
            return;
        }
        
        // Don't allow new bets if there are pending winnings to claim
        if (hasPendingWinnings && pendingWinnings != null && pendingWinnings.Length > 0)
        {
            Debug.LogWarning("Cannot place bets while pending winnings exist. Please claim winnings first.");
            return;
        }

        // Get all bets from BetManager
        var allBets = betManager.GetAllBetsForAPI();

        if (allBets == null || allBets.Count == 0)
        {
            Debug.LogWarning("No bets to place");
            betManager.TriggerBetError("No bets selected");
            return;
        }

        // Create request
        PlaceBetsRequest request = new PlaceBetsRequest
        {
            session_id = currentSessionId,
            bets = allBets.Select(bet => new BetRequestItem
            {
                bet_type = bet.bet_type,
                bet_value = bet.bet_value,
                amount = bet.amount
            }).ToArray()
        };

        string jsonBody = JsonUtility.ToJson(request);
        string url = ApiConfig.Url($"/api/games/{ApiConfig.FunTargetGameId}/bet");

        // The board is locked and marked as bet only once the server accepts; on failure it stays
        // open.
        ApiService.Instance.Post(url, jsonBody, (response) =>
        {
            // Disable betting immediately after successful placement
            betManager.canPlaceBets = false;
            betManager.SetAllButtonsEnabled(false);

            uiManager.ShowInstructionMessage("Your Bet Has Been Accepted.");
            betManager.currenSessionBetPlaced = true;
        },
        (error) =>
        {
            Debug.LogError($"Failed to place bets: {error}");
            betManager.TriggerBetError($"Failed to place bets: {error}");
        });
    }

    /// <summary>
    /// Handles balance update from BetManager.
    /// </summary>
    private void HandleBalanceUpdated(float balance)
    {
        currentBalance = balance;
        UpdateScoreDisplay();
    }

    /// <summary>
    /// Handles total bet amount change from BetManager.
    /// </summary>
    private void HandleTotalBetAmountChanged(float totalBetAmount)
    {
        UpdateScoreDisplay();
    }

    /// <summary>
    /// Updates the score display with current balance minus total bets.
    /// </summary>
    private void UpdateScoreDisplay()
    {
        if (betManager != null && uiManager != null)
        {
            // Score = Available Balance - Total Bets
            // This shows the amount available for betting without going negative
            float availableBalance = betManager.GetAvailableBalance();
            float totalBetAmount = betManager.GetTotalBetAmount();
            // Shows balance minus bets still on the board, e.g. 200 with 35 staked reads 165.
            float score = availableBalance - totalBetAmount;

            uiManager.UpdateScore(score);
        }
    }

    /// <summary>
    /// Handles bet errors.
    /// </summary>
    private void HandleBetError(string error)
    {
        Debug.LogWarning($"Bet error: {error}");
    }

    /// <summary>Handles bet button press (includes long-press repeated steps).</summary>
    private void HandleBetButtonClicked()
    {
        PlaySound(soundEffectsSource, betClickClip);
    }

    /// <summary>Handles chip denomination selection.</summary>
    private void HandleChipSelected()
    {
        PlaySound(soundEffectsSource, chipClickClip);
    }

    private void OnDestroy()
    {
        // Leave FunTarget game room
        if (!string.IsNullOrEmpty(gameId))
        {
            // Leaves the socket room on scene unload so the server stops sending events for this
            // game.
            SocketService.Instance?.LeaveGame(gameId);
        }
        
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
        }
        if (betManager != null)
        {
            // Unsubscribing is needed because the bet manager may outlive this object and would
            // otherwise call into it.
            betManager.OnBalanceUpdated -= HandleBalanceUpdated;
            betManager.OnBetError -= HandleBetError;
            betManager.OnTotalBetAmountChanged -= HandleTotalBetAmountChanged;
            betManager.OnBetButtonClicked -= HandleBetButtonClicked;
            betManager.OnChipSelected -= HandleChipSelected;
        }
    }
    
    /// <summary>
    /// Connect to socket and join FunTarget game room.
    /// </summary>
    private void ConnectSocketAndJoinGame()
    {
        if (SocketService.Instance == null)
        {
            Debug.LogWarning("SocketService not available");
            return;
        }
        
        SocketService.Instance.Connect(() =>
        {
            ProductionLogger.LogImportant("Socket connected, joining FunTarget game room");
            // The room is joined from the connect callback because joining needs an open
            // connection.
            SocketService.Instance.JoinGame(gameId);
        },
        (error) =>
        {
            ProductionLogger.LogWarning($"Socket connection failed: {error}");
        });
    }
    
    /// <summary>
    /// Claim pending winnings via API.
    /// </summary>
    public void ClaimPendingWinnings()
    {
        if (pendingWinnings == null || pendingWinnings.Length == 0)
        {
            Debug.LogWarning("No pending winnings to claim");
            return;
        }
        
        // Get session_id from first pending winning (all should be from same session)
        string sessionId = pendingWinnings[0].session_id;
        string url = ApiConfig.Url($"/api/games/{ApiConfig.FunTargetGameId}/sessions/{sessionId}/claim");
        
        ApiService.Instance.Post(url, "", (responseJson) =>
        {
            try
            {
                ClaimWinningsResponse response = JsonUtility.FromJson<ClaimWinningsResponse>(responseJson);
                
                if (response.success)
                {
                    ProductionLogger.LogImportant($"Successfully claimed winnings: {response.data.total_claimed}");

                    PlaySound(soundEffectsSource, takeClip);
                    
                    // A reported balance of zero or less is not trusted, so the balance is
                    // re-fetched instead.
                    if (response.data != null && response.data.balance > 0f)
                    {
                        if (betManager != null)
                            betManager.SetPlayerBalance(response.data.balance);
                    }
                    else
                    {
                        if (betManager != null)
                            betManager.FetchPlayerBalance();
                    }
                    HandlePendingWinningsClaimed();
                }
                else
                {
                    Debug.LogError($"Failed to claim winnings: {response.message}");
                    // Show error message to user
                    if (uiManager != null)
                    {
                        uiManager.ShowInstructionMessage($"Failed to claim winnings: {response.message}");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing claim response: {e.Message}");
                // Even if parsing fails, consider it claimed if API returned success
                // The claim might have succeeded but response format might be different
                HandlePendingWinningsClaimed();
                // Also try to fetch balance as fallback
                if (betManager != null)
                {
                    betManager.FetchPlayerBalance();
                }
            }
        },
        (error) =>
        {
            Debug.LogError($"Failed to claim winnings: {error}");
            // Show error message to user
            if (uiManager != null)
            {
                uiManager.ShowInstructionMessage($"Failed to claim winnings: {error}");
            }
        });
    }
    
    /// <summary>
    /// Handle pending winnings claimed - clear state and re-enable betting.
    /// </summary>
    private void HandlePendingWinningsClaimed()
    {
        hasPendingWinnings = false;
        pendingWinnings = null;
        
        // Hide pending winnings UI and stop take button flashing
        if (uiManager != null)
        {
            uiManager.StopTakeButtonFlash();
            uiManager.ResetWinnerText();
            uiManager.ShowInstructionMessage("Please Bet to Start Game . Minimum Bet=5");
        }
        
        // Stop winning number button flashing
        if (betManager != null)
        {
            betManager.StopWinningNumberButtonFlash();
        }
        
        // Re-enable betting
        if (betManager != null)
        {
            betManager.canPlaceBets = true;
            betManager.SetAllButtonsEnabled(true);
            // Also cancel any old bets from previous session
            betManager.CancelAllBets();
        }
        
        // Refresh session to get current pastResults for color display
        GetActiveSessionAndJoin();
    }
}
