/*
 * Runs the repeating roulette round against the game's REST API. Start loads the active session,
 * and a countdown coroutine ticks once per second. Near the deadline it submits or clears the
 * player's bets. At zero it locks the table, fetches the session again to learn the result, and
 * plays the wheel animation. OnSpinComplete then either shows unclaimed winnings or resets the
 * table. The flags isSpinning, hasPendingWinnings, animationTriggered and pendingWinningNumber
 * coordinate the asynchronous HTTP callbacks with the coroutine, and unclaimed winnings keep
 * betting locked until ClaimPendingWinnings succeeds and reloads the session.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class RouletteMainScript : MonoBehaviour
{
    [Header("Roulette References")]
    public RouletteeScript rouletteScript;
    
    [Header("Manager References")]
    public RouletteUnifiedBetManager unifiedBetManager;
    public RouletteUIManager uiManager;
    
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
    /// Resolved lazily on this GameObject by Start, PlayTick or PlaySound, using an existing
    /// AudioSource first and adding one otherwise; PlaySound falls back to it whenever
    /// soundEffectsSource is unset.
    /// </summary>
    private AudioSource tickSoundSource;
    
    private bool isWaitingForResult = false;
    private float currentBalance = 0f;
    /// <summary>
    /// Seconds left as counted by the coroutine. Each session load overwrites it from the server,
    /// and once it goes below zero it restarts at 59, so a cycle without a server update lasts 60
    /// ticks.
    /// </summary>
    private int currentTimeRemaining = 0;
    /// <summary>
    /// Holds the single countdown coroutine; StartTimerWithSound only starts one while this is
    /// null, so later session loads just reset the count the running coroutine reads.
    /// </summary>
    private Coroutine timerCoroutine = null;
    private bool timerRunning = false;
    /// <summary>
    /// Set when the countdown runs out and cleared by OnSpinComplete or by the pending-winnings
    /// skip in FetchSessionDuringSpin; while set, ticks are muted, CheckAutoBet returns early and
    /// GetActiveSessionAndJoin leaves the timer alone.
    /// </summary>
    private bool isSpinning = false;
    /// <summary>
    /// Set only when CheckAutoBet actually submits and cleared by every timer restart or wrap,
    /// giving at most one automatic submission per round.
    /// </summary>
    private bool autoBetTriggered = false;
    /// <summary>
    /// Set after the bet POST succeeds so PlaceAllBets refuses a second bet for the session;
    /// cleared on each session load, losing spin end and claim.
    /// </summary>
    private bool currentSessionBetPlaced = false;
    private SessionInfo storedSessionData = null;
    /// <summary>
    /// Number the wheel stops on and the board flashes; taken from the first pending winning when
    /// there is one, otherwise from the newest recent session.
    /// </summary>
    private string pendingWinningNumber = null;
    private string pendingWinningImage = null;
    private bool userWon = false;
    /// <summary>
    /// Decides whether the lose clip plays; computed in FetchSessionDuringSpin from the server
    /// response rather than from local bet state.
    /// </summary>
    private bool hadBetThisRound = false;
    
    private string gameId = "";
    private string currentSessionId = "";
    private RecentSessionData[] recentSessions = new RecentSessionData[0];

    private PreviousBetData[] previousBets = new PreviousBetData[0];
    
    /// <summary>
    /// Unclaimed wins returned by the server; while set, betting stays locked, and only the first
    /// entry's session id, result and bets are used.
    /// </summary>
    private PendingWinning[] pendingWinnings = null;
    private bool hasPendingWinnings = false;
    /// <summary>
    /// Prevents PlayAnimation from starting the wheel twice in one round; reset when the timer ends
    /// and when the spin completes.
    /// </summary>
    private bool animationTriggered = false;
    
    /// <summary>
    /// Assigning the clip and calling Play replaces whatever this source was playing, unlike the
    /// PlayOneShot calls in the other helpers, which overlap; with loop set the clip repeats until
    /// StopAudio.
    /// </summary>
    public void PlayAudio(AudioSource refSource, AudioClip clip, bool loop = false)
    {
        if (refSource != null && clip != null)
        {
            refSource.clip = clip;
            refSource.loop = loop;
            refSource.Play();
        }
    }

    public void StopAudio(AudioSource refSource)
    {
        if (refSource != null)
        {
            refSource.Stop();
        }
    }

    /// <summary>
    /// Resolves the tick source the same way Start does, so it also works before Start has run; a
    /// null clip plays nothing.
    /// </summary>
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

    /// <summary>
    /// Effects go to the given source when it is assigned and otherwise to the tick source, so with
    /// soundEffectsSource unset, effects and ticks share one AudioSource and overlap through
    /// PlayOneShot.
    /// </summary>
    private void PlaySound(AudioSource source, AudioClip clip)
    {
        if (clip == null) { return; }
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
    
    /// <summary>
    /// Needs the flag and a non-empty array together, the same test used before placing bets,
    /// during the spin fetch and at spin completion.
    /// </summary>
    public bool HasPendingWinnings()
    {
        return hasPendingWinnings && pendingWinnings != null && pendingWinnings.Length > 0;
    }

    /// <summary>
    /// References left empty in the inspector are looked up in the scene; gameId must be set before
    /// InitializeGame because the socket join reads it.
    /// </summary>
    void Start()
    {
        gameId = ApiConfig.RouletteGameId;
        if (tickSoundSource == null)
        {
            tickSoundSource = GetComponent<AudioSource>();
            if (tickSoundSource == null)
            {
                tickSoundSource = gameObject.AddComponent<AudioSource>();
            }
        }
        
        if (rouletteScript == null)
        {
            rouletteScript = FindObjectOfType<RouletteeScript>();
        }
        
        if (unifiedBetManager == null)
        {
            unifiedBetManager = FindObjectOfType<RouletteUnifiedBetManager>();
        }
        
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<RouletteUIManager>();
        }
        
        InitializeGame();
    }
    
    /// <summary>
    /// The session request and the socket connection start independently without waiting for each
    /// other; the bet manager subscriptions made here are removed in OnDestroy.
    /// </summary>
    void InitializeGame()
    {
        GetActiveSessionAndJoin();
        ConnectSocketAndJoinGame();
        
        if (unifiedBetManager != null)
        {
            unifiedBetManager.OnBalanceUpdated += HandleBalanceUpdated;
            unifiedBetManager.OnBetError += HandleBetError;
            unifiedBetManager.OnTotalBetAmountChanged += HandleTotalBetAmountChanged;
            unifiedBetManager.OnBetButtonClicked += HandleBetButtonClicked;
            unifiedBetManager.OnChipSelected += HandleChipSelected;
            unifiedBetManager.FetchPlayerBalance();
        }
    }
    
    /// <summary>
    /// Loads the current round and sets up one of two states: unclaimed winnings, which lock the
    /// table until claimed, or an open round, which records the session id and starts the
    /// countdown. Runs at startup and after every claim.
    /// </summary>
    void GetActiveSessionAndJoin()
    {
        // Cleared before the request so the loaded session can take a bet even if the previous one
        // already had one.
        currentSessionBetPlaced = false;
        string url = ApiConfig.Url($"/api/games/{ApiConfig.RouletteGameId}/sessions/active");
        
        ApiService.Instance.Get(url,
            (responseJson) =>
            {
                try
                {
                    var response = JsonUtility.FromJson<ActiveSessionResponse>(responseJson);
                    if (response.success)
                    {
                        // The history is only replaced when the response contains it, so a missing
                        // list keeps the earlier results on screen.
                        if (response.data.recent_sessions != null)
                        {
                            recentSessions = response.data.recent_sessions;
                        }
                        
                        if (uiManager != null)
                        {
                            uiManager.UpdateRecentSessions(recentSessions);
                            // previousBets here is still the array held before this response; the
                            // response's previous_bets are stored further down, and only in the
                            // no-winnings branch.
                            uiManager.UpdatePreviousBets(previousBets);
                        }
                        
                        // Winnings branch: the table is locked, the summed amount and the flashing
                        // take button are shown, and the first winning's bets are put back on the
                        // board next to its flashing number.
                        if (response.data.pending_winnings != null && response.data.pending_winnings.Length > 0)
                        {
                            pendingWinnings = response.data.pending_winnings;
                            hasPendingWinnings = true;
                            
                            unifiedBetManager.canPlaceBets = false;
                            unifiedBetManager.SetAllButtonsEnabled(false);
                            
                            if (uiManager != null)
                            {
                                uiManager.SetHasPendingWinnings(true);
                            }
                            
                            // Sum across every unclaimed entry, so wins of 40 and 25 show 65.
                            float totalWinAmount = 0f;
                            foreach (var pw in pendingWinnings)
                            {
                                totalWinAmount += pw.win_amount;
                            }
                            if (uiManager != null)
                            {
                                uiManager.ShowPendingWinnings(totalWinAmount);
                                uiManager.StartTakeButtonFlash();
                            }
                            
                            // Only the first entry's result is read; without a number,
                            // pendingWinningNumber keeps its earlier value, and the flash below
                            // gets an empty string if that is null.
                            if (pendingWinnings[0].result != null && !string.IsNullOrEmpty(pendingWinnings[0].result.number))
                            {
                                pendingWinningNumber = pendingWinnings[0].result.number;
                                pendingWinningImage = pendingWinnings[0].result.innerImage;
                            }
                            
                            if (unifiedBetManager != null && pendingWinnings[0].bets != null && pendingWinnings[0].bets.Length > 0)
                            {
                                unifiedBetManager.ApplyPendingSessionBets(pendingWinnings[0].bets);
                            }
                            
                            unifiedBetManager.FlashWinningNumberButton(pendingWinningNumber ?? "");
                        }
                        else
                        {
                            hasPendingWinnings = false;
                            pendingWinnings = null;
                            
                            // Only this branch takes the new session id and tells the inactivity
                            // tracker a session started.
                            currentSessionId = response.data.session.id;
                            SessionInactivityTracker.Instance.OnNewSessionStarted(currentSessionId);
                            if (response.data.previous_bets != null)
                            {
                                previousBets = response.data.previous_bets;
                                if (unifiedBetManager != null)
                                {
                                    unifiedBetManager.LoadPreviousBets(previousBets);
                                }
                            }
                            
                            if (!isSpinning && uiManager != null)
                            {
                                uiManager.OnNewSessionStarted(previousBets, false);
                            }
                            
                            // During a spin the count is not touched and the session is only
                            // stored, because FetchSessionDuringSpin restarts the countdown
                            // itself.
                            if (isSpinning)
                            {
                                storedSessionData = response.data.session;
                            }
                            else
                            {
                                UpdateSessionUI(response.data.session);
                                CalculateAndStartTimer(response.data.session);
                            }
                            
                            // When the server already holds a bet for this session, its bets are
                            // redrawn on the board and the table is locked.
                            if (response.data.has_placed_bet)
                            {
                                unifiedBetManager.ApplyPendingSessionBets(response.data.session_bets);
                                uiManager.ShowInstructionMessage("Your Bet Has Been Accepted.");
                                unifiedBetManager.canPlaceBets = false;
                                unifiedBetManager.SetAllButtonsEnabled(false);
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
            }
        );
    }
    
    /// <summary>
    /// Remaining time is the server's end time minus the local clock, truncated to whole seconds
    /// and clamped at zero; for example, an end 20.7 s away gives 20, and one already passed gives
    /// 0. If parsing throws, the server's time_remaining is used instead.
    /// </summary>
    void CalculateAndStartTimer(SessionInfo session)
    {
        try
        {
            DateTime endTime = DateTime.Parse(session.betting_end_time);
            DateTime now = DateTime.Now;
            TimeSpan timeUntilEnd = endTime - now;
            
            int timeRemainingSeconds = Mathf.Max(0, (int)timeUntilEnd.TotalSeconds);
            
            StartTimerWithSound(timeRemainingSeconds);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error parsing betting_end_time: {e.Message}. Using time_remaining instead.");
            StartTimerWithSound(session.time_remaining);
        }
    }
    
    /// <summary>
    /// Resets the count and re-arms the auto-bet; an already running coroutine simply continues
    /// from the new value on its next step.
    /// </summary>
    void StartTimerWithSound(int timeRemaining)
    {
        currentTimeRemaining = timeRemaining;
        autoBetTriggered = false;
        
        if (timerCoroutine == null)
        {
            timerCoroutine = StartCoroutine(TimerWithSoundCoroutine());
        }
    }
    
    /// <summary>
    /// One cached wait object is reused for every one-second step instead of allocating a new one
    /// per tick.
    /// </summary>
    private static readonly WaitForSeconds oneSecondWait = new WaitForSeconds(1.0f);
    
    /// <summary>
    /// Runs for the life of the component. Each step ticks unless a spin is running, may auto-bet,
    /// waits one second, counts down and pushes the new value to the UI.
    /// </summary>
    private IEnumerator TimerWithSoundCoroutine()
    {
        timerRunning = true;
        
        while (true)
        {
            if (!isSpinning)
            {
                PlayTick(tickSoundClip);
            }
            
            // From ten seconds before the deadline bets are submitted or discarded, also when the
            // remaining time jumps past 10 (for example, restarting from a parsed end time of 8).
            if (currentTimeRemaining <= GameConstants.AUTO_BET_TIME_THRESHOLD)
            {
                CheckAutoBet();
            }
            
            yield return oneSecondWait;
            
            currentTimeRemaining--;
            
            // Trace from 1: tick, wait, 0 shown; tick, wait, -1 triggers OnTimerEnded, and the UI
            // shows 59. That 59 is only a local value until FetchSessionDuringSpin loads the next
            // session's time.
            if (currentTimeRemaining < 0)
            {
                OnTimerEnded();
                currentTimeRemaining = 59;
                autoBetTriggered = false;
            }
            
            if (uiManager != null)
            {
                uiManager.UpdateTimer(currentTimeRemaining);
            }
        }
    }
    
    /// <summary>
    /// Sets isSpinning first so the coroutine stops ticking and auto-betting at once, then locks
    /// the table and asks the server for the result.
    /// </summary>
    void OnTimerEnded()
    {
        isSpinning = true;
        animationTriggered = false;
        
        uiManager.ShowInstructionMessage("FOR AMUSEMENT ONLY NO CASH VALUE");
        
        PrepareAnimation();
        FetchSessionDuringSpin();
    }
    
    /// <summary>
    /// Reads the active session again when the countdown ends. The finished round's number comes
    /// from the first pending winning or else the first recent session, and the returned session's
    /// times restart the countdown.
    /// </summary>
    void FetchSessionDuringSpin()
    {
        string url = ApiConfig.Url($"/api/games/{ApiConfig.RouletteGameId}/sessions/active");
        // While winnings are unclaimed, the spin fetch is skipped entirely and no animation plays,
        // so isSpinning is cleared again for the ticks, the auto-bet and the session reload after
        // the claim.
        if (hasPendingWinnings && pendingWinnings != null && pendingWinnings.Length > 0)
        {
            isSpinning = false;
            return;
        }
        
        ApiService.Instance.Get(url,
            (responseJson) =>
            {
                try
                {
                    var response = JsonUtility.FromJson<ActiveSessionResponse>(responseJson);
                    if (response.success && response.data != null)
                    {
                        // The returned session id replaces the old one, so bets in the next round
                        // are sent against it.
                        storedSessionData = response.data.session;
                        
                        currentSessionId = response.data.session.id;
                        SessionInactivityTracker.Instance.OnNewSessionStarted(currentSessionId);
                        
                        // A win found here is what sends OnSpinComplete down its win path; the
                        // countdown is not restarted in this case, so it keeps running from its
                        // wrapped value.
                        if (response.data.pending_winnings != null && response.data.pending_winnings.Length > 0)
                        {
                            pendingWinnings = response.data.pending_winnings;
                            hasPendingWinnings = true;
                            
                            if (uiManager != null)
                            {
                                uiManager.SetHasPendingWinnings(true);
                            }
                            
                            if (pendingWinnings[0].result != null && !string.IsNullOrEmpty(pendingWinnings[0].result.number))
                            {
                                pendingWinningNumber = pendingWinnings[0].result.number;
                                pendingWinningImage = pendingWinnings[0].result.innerImage;
                            }
                        }
                        else
                        {
                            hasPendingWinnings = false;
                            pendingWinnings = null;
                            CalculateAndStartTimer(response.data.session);
                        }
                        
                        if (response.data.recent_sessions != null && response.data.recent_sessions.Length > 0)
                        {
                            RecentSessionData latestSession = response.data.recent_sessions[0];
                            
                            // The newest recent result only fills the number when there is no
                            // pending win, so a pending winning's number takes precedence.
                            if (!hasPendingWinnings && latestSession.result != null && !string.IsNullOrEmpty(latestSession.result.number))
                            {
                                pendingWinningNumber = latestSession.result.number;
                                pendingWinningImage = latestSession.result.innerImage;
                            }
                            
                            // userWon is only ever raised here and is cleared in OnSpinComplete's
                            // losing path.
                            if (latestSession.user_won)
                            {
                                userWon = true;
                            }
                            
                            recentSessions = response.data.recent_sessions;
                        }
                        
                        if (response.data.previous_bets != null)
                        {
                            previousBets = response.data.previous_bets;
                        }

                        // A round counts as bet on if the server says a bet was placed or returns
                        // any previous bets; this drives the lose sound and the UI's flag.
                        hadBetThisRound = response.data.has_placed_bet || (response.data.previous_bets != null && response.data.previous_bets.Length > 0);
                        uiManager.betPlacedThisSession = hadBetThisRound;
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
            }
        );
    }
    
    /// <summary>
    /// Locks the table for the spin; it is reopened only in OnSpinComplete's losing path or after a
    /// claim.
    /// </summary>
    void PrepareAnimation()
    {
        if (unifiedBetManager != null)
        {
            unifiedBetManager.canPlaceBets = false;
            unifiedBetManager.SetAllButtonsEnabled(false);
        }
    }
    
    /// <summary>
    /// Without a number the wheel is skipped, but completion still runs after the same 1.8 s pause,
    /// so the round is still settled.
    /// </summary>
    void PlayAnimation()
    {
        if (animationTriggered)
        {
            return;
        }
        
        if (string.IsNullOrEmpty(pendingWinningNumber))
        {
            Debug.LogWarning("PlayAnimation called but pendingWinningNumber not set. Skipping animation.");
            StartCoroutine(WaitForSpinComplete());
            return;
        }
        
        animationTriggered = true;
        
        PlaySound(soundEffectsSource, wheelStartClip);
        
        if (rouletteScript != null)
        {
            // The first callback starts the completion wait; the second only plays the end clip.
            rouletteScript.StartCombinedAnimation(pendingWinningNumber, () =>
            {
                StartCoroutine(WaitForSpinComplete());
            }, () =>
            {
                PlaySound(soundEffectsSource, wheelEndClip);
            });
        }
        else
        {
            StartCoroutine(WaitForSpinComplete());
        }
    }
    
    /// <summary>
    /// Fixed 1.8 s pause between the wheel callback and applying the result.
    /// </summary>
    IEnumerator WaitForSpinComplete()
    {
        yield return new WaitForSeconds(1.8f);
        OnSpinComplete();
    }
    
    /// <summary>
    /// Either keeps the table locked and presents the win for claiming, or resets the table for the
    /// next round. Loss with a bet: flash the number, refetch the balance, play the lose clip,
    /// clear the chips, reopen the buttons, clear the round flags.
    /// </summary>
    void OnSpinComplete()
    {
        isSpinning = false;
        animationTriggered = false;
        
        // The win path returns early, so chips stay on the board, buttons stay disabled and
        // pendingWinningNumber is kept for the flash until ClaimPendingWinnings runs.
        if (hasPendingWinnings && pendingWinnings != null && pendingWinnings.Length > 0)
        {
            PlaySound(soundEffectsSource, winClip);
            
            float totalWinAmount = 0f;
            foreach (var pw in pendingWinnings)
            {
                totalWinAmount += pw.win_amount;
            }
            
            if (uiManager != null)
            {
                uiManager.UpdateWinner(totalWinAmount);
                uiManager.ShowPendingWinnings(totalWinAmount);
                uiManager.StartTakeButtonFlash();
            }
            
            uiManager.ShowInstructionMessage("Congratulations!!! You Win.");
            
            if (uiManager != null && recentSessions != null && recentSessions.Length > 0)
            {
                uiManager.UpdateRecentSessions(recentSessions);
            }
            
            if (unifiedBetManager != null)
            {
                unifiedBetManager.FlashWinningNumberButton(pendingWinningNumber ?? "");
            }
            
            return;
        }
        
        if (unifiedBetManager != null && !string.IsNullOrEmpty(pendingWinningNumber))
        {
            unifiedBetManager.FlashWinningNumberButton(pendingWinningNumber ?? "");
        }
        
        unifiedBetManager.FetchPlayerBalance();
        
        if (hadBetThisRound)
        {
            PlaySound(soundEffectsSource, loseClip);
        }
        
        // Clearing the chips and the placed flag together lets the new session accept a fresh bet.
        unifiedBetManager.CancelAllBets();
        currentSessionBetPlaced = false;
        unifiedBetManager.canPlaceBets = true;
        unifiedBetManager.SetAllButtonsEnabled(true);
        uiManager.ShowInstructionMessage("Please Bet to Start Game . Minimum Bet=5");
        
        if (uiManager != null && recentSessions != null && recentSessions.Length > 0)
        {
            uiManager.UpdateRecentSessions(recentSessions);
        }
        
        userWon = false;
        hadBetThisRound = false;

        if (uiManager != null)
        {
            uiManager.OnNewSessionStarted(previousBets, userWon);
        }
        
        // Cleared so the next spin depends on the next server fetch instead of reusing this
        // number.
        pendingWinningNumber = null;
        storedSessionData = null;
    }
    
    /// <summary>
    /// Returns the stored array itself, so callers see the same instance this class later replaces
    /// on each fetch.
    /// </summary>
    public PreviousBetData[] GetPreviousBets()
    {
        return previousBets;
    }
    
    /// <summary>
    /// Called on every tick once the count is at or below the threshold. A table total of at least
    /// GameConstants.MINIMUM_BET_AMOUNT is submitted once; a smaller total is cleared, and because
    /// autoBetTriggered stays false the clearing repeats each tick until the round ends. In both
    /// cases the table is locked.
    /// </summary>
    void CheckAutoBet()
    {
        if (isSpinning)
        {
            return;
        }
        
        if (autoBetTriggered)
        {
            return;
        }
        
        if (unifiedBetManager == null)
        {
            return;
        }
        
        float totalBetAmount = unifiedBetManager.GetTotalBetAmount();
        if (totalBetAmount >= GameConstants.MINIMUM_BET_AMOUNT)
        {
            autoBetTriggered = true;
            PlaceAllBets();
        }
        else
        {
            unifiedBetManager.CancelAllBets();
        }
        
        unifiedBetManager.canPlaceBets = false;
        unifiedBetManager.SetAllButtonsEnabled(false);
    }
    
    void UpdateSessionUI(SessionInfo session)
    {
        bool isBettingOpen = session.status == "betting" && session.time_remaining > GameConstants.AUTO_BET_TIME_THRESHOLD;
    }
    
    /// <summary>
    /// Checks run in order: already placed, no manager, no session id, pending winnings, empty
    /// table. Only the missing-session and empty-table cases report through TriggerBetError; the
    /// others only log.
    /// </summary>
    public void PlaceAllBets()
    {
        if (currentSessionBetPlaced)
        {
            Debug.LogWarning("Bet already placed for this session. Cannot place another bet.");
            return;
        }
        
        if (unifiedBetManager == null)
        {
            Debug.LogError("UnifiedBetManager not found!");
            return;
        }
        
        if (string.IsNullOrEmpty(currentSessionId))
        {
            Debug.LogError("No active session. Cannot place bet.");
            unifiedBetManager.TriggerBetError("No active session");
            return;
        }
        
        if (hasPendingWinnings && pendingWinnings != null && pendingWinnings.Length > 0)
        {
            Debug.LogWarning("Cannot place bets while pending winnings exist. Please claim winnings first.");
            return;
        }
        
        var bets = unifiedBetManager.GetAllBetsForAPI();
        if (bets == null || bets.Count == 0)
        {
            Debug.LogWarning("No bets to place");
            unifiedBetManager.TriggerBetError("No bets selected");
            return;
        }
        
        // Each bet is copied field by field into the request type, so only type, value and amount
        // are serialised.
        var betRequests = new List<BetRequestItem>();
        foreach (var bet in bets)
        {
            betRequests.Add(new BetRequestItem
            {
                bet_type = bet.bet_type,
                bet_value = bet.bet_value,
                amount = bet.amount
            });
        }
        
        var request = new PlaceBetsRequest
        {
            session_id = currentSessionId,
            bets = betRequests.ToArray()
        };
        
        string url = ApiConfig.Url($"/api/games/{ApiConfig.RouletteGameId}/bet");
        string jsonData = JsonUtility.ToJson(request);
        
        ApiService.Instance.Post(url, jsonData,
            (response) =>
            {
                // The placed flag and the lock are set only after the server accepts. On failure
                // nothing changes here; when called from CheckAutoBet the table is already locked
                // and autoBetTriggered stays set, so no second automatic attempt is made that
                // round.
                currentSessionBetPlaced = true;
                SessionInactivityTracker.Instance.OnBetPlaced();
                unifiedBetManager.canPlaceBets = false;
                unifiedBetManager.SetAllButtonsEnabled(false);
                uiManager.ShowInstructionMessage("Your Bet Has Been Accepted.");
            },
            (error) =>
            {
                Debug.LogError($"Failed to place bets: {error}");
                unifiedBetManager.TriggerBetError($"Failed to place bets: {error}");
            }
        );
    }
    
    void HandleBalanceUpdated(float balance)
    {
        currentBalance = balance;
        UpdateScoreDisplay();
    }
    
    void HandleTotalBetAmountChanged(float totalBetAmount)
    {
        UpdateScoreDisplay();
    }
    
    /// <summary>
    /// With an available balance of 100 and 30 on the table the score shows 70; with 120 on the
    /// table it is clamped to 0.
    /// </summary>
    void UpdateScoreDisplay()
    {
        if (unifiedBetManager != null && uiManager != null)
        {
            // The score uses the manager's available balance, not the value stored by
            // HandleBalanceUpdated.
            float availableBalance = unifiedBetManager.GetAvailableBalance();
            float totalBetAmount = unifiedBetManager.GetTotalBetAmount();
            float scoreAmount = availableBalance - totalBetAmount;
            
            scoreAmount = Mathf.Max(0f, scoreAmount);
            
            uiManager.UpdateScore(scoreAmount);
        }
    }
    
    void HandleBetError(string error)
    {
        Debug.LogWarning($"Bet error: {error}");
    }

    void HandleBetButtonClicked()
    {
        PlaySound(soundEffectsSource, betClickClip);
    }

    void HandleChipSelected()
    {
        PlaySound(soundEffectsSource, chipClickClip);
    }
    
    /// <summary>
    /// Reverses the start-up wiring: socket handlers, the game room, the countdown coroutine and
    /// the bet manager subscriptions.
    /// </summary>
    void OnDestroy()
    {
        if (SocketService.Instance != null)
        {
            SocketService.Instance.OnSessionStart -= HandleSessionStart;
            SocketService.Instance.OnSessionEnd -= HandleSessionEnd;
        }
        
        if (!string.IsNullOrEmpty(gameId))
        {
            SocketService.Instance?.LeaveGame(gameId);
        }
        
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
        }
        
        if (unifiedBetManager != null)
        {
            unifiedBetManager.OnBalanceUpdated -= HandleBalanceUpdated;
            unifiedBetManager.OnBetError -= HandleBetError;
            unifiedBetManager.OnTotalBetAmountChanged -= HandleTotalBetAmountChanged;
            unifiedBetManager.OnBetButtonClicked -= HandleBetButtonClicked;
            unifiedBetManager.OnChipSelected -= HandleChipSelected;
        }
    }

    /// <summary>
    /// JoinGame only runs after a successful connect, using the gameId set in Start; a connection
    /// failure is only logged.
    /// </summary>
    void ConnectSocketAndJoinGame()
    {
        if (SocketService.Instance == null)
        {
            Debug.LogWarning("SocketService not available");
            return;
        }
        
        SocketService.Instance.Connect(() =>
        {
            ProductionLogger.LogImportant("Socket connected, joining Roulette game room");
            SocketService.Instance.JoinGame(gameId);
        }, (error) =>
        {
            ProductionLogger.LogWarning("Socket connection failed: " + error);
        });
    }
    
    void SubscribeToSocketEvents()
    {
        if (SocketService.Instance == null)
        {
            return;
        }
        
        SocketService.Instance.OnSessionStart += HandleSessionStart;
        SocketService.Instance.OnSessionEnd += HandleSessionEnd;
    }
    
    void HandleSessionStart(SessionStartData data)
    {
    }

    void HandleSessionEnd(SessionEndData data)
    {
    }
    
    /// <summary>
    /// Claims through the first pending entry's session id. On success it plays the take clip and
    /// applies the returned balance when above zero, otherwise it refetches the balance. A parse
    /// failure is treated as claimed and also refetches. A request error or an unsuccessful
    /// response leaves everything pending, so the take can be tried again.
    /// </summary>
    public void ClaimPendingWinnings()
    {
        if (pendingWinnings == null || pendingWinnings.Length == 0)
        {
            Debug.LogWarning("No pending winnings to claim");
            return;
        }
        
        string sessionId = pendingWinnings[0].session_id;
        string url = ApiConfig.Url($"/api/games/{ApiConfig.RouletteGameId}/sessions/{sessionId}/claim");
        
        ApiService.Instance.Post(url, "",
            (responseJson) =>
            {
                try
                {
                    var response = JsonUtility.FromJson<ClaimWinningsResponse>(responseJson);
                    if (response.success)
                    {
                        ProductionLogger.LogImportant($"Successfully claimed winnings: {response.data.total_claimed}");
                        PlaySound(soundEffectsSource, takeClip);
                        if (response.data != null && response.data.balance > 0)
                        {
                            if (unifiedBetManager != null)
                            {
                                unifiedBetManager.SetPlayerBalance(response.data.balance);
                            }
                        }
                        else if (unifiedBetManager != null)
                        {
                            unifiedBetManager.FetchPlayerBalance();
                        }
                        HandlePendingWinningsClaimed();
                    }
                    else
                    {
                        Debug.LogError($"Failed to claim winnings: {response.message}");
                        if (uiManager != null)
                        {
                            uiManager.ShowInstructionMessage("Failed to claim winnings: " + response.message);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error parsing claim response: {e.Message}");
                    HandlePendingWinningsClaimed();
                    if (unifiedBetManager != null)
                    {
                        unifiedBetManager.FetchPlayerBalance();
                    }
                }
            },
            (error) =>
            {
                Debug.LogError($"Failed to claim winnings: {error}");
                if (uiManager != null)
                {
                    uiManager.ShowInstructionMessage("Failed to claim winnings: " + error);
                }
            }
        );
    }
    
    /// <summary>
    /// Clears the win state, reopens the table and removes the restored bets from the board, then
    /// reloads the session, which records the new session id and restarts the countdown.
    /// </summary>
    void HandlePendingWinningsClaimed()
    {
        hasPendingWinnings = false;
        pendingWinnings = null;
        currentSessionBetPlaced = false;
        
        if (uiManager != null)
        {
            uiManager.SetHasPendingWinnings(false);
            uiManager.StopTakeButtonFlash();
            uiManager.ResetWinnerText();
            uiManager.ShowInstructionMessage("Please Bet to Start Game . Minimum Bet=5");
        }
        
        if (unifiedBetManager != null)
        {
            unifiedBetManager.StopWinningNumberButtonFlash();
            unifiedBetManager.canPlaceBets = true;
            unifiedBetManager.SetAllButtonsEnabled(true);
            unifiedBetManager.CancelAllBets();
        }
        
        GetActiveSessionAndJoin();
    }
}
