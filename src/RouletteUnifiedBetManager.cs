using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Manages the bet cells of the Roulette table
/// Cells: numbers 0-36 and 00, red/black, even/odd, low/high, 3 dozens, 3 columns;
/// each click bets the selected chip value on that cell
/// </summary>
public class RouletteUnifiedBetManager : MonoBehaviour
{
    [Header("Number Bet Buttons")]
    [Tooltip("38 buttons: index = number for 0-36, index 37 for 00 (assign in order)")]
    public Button[] numberButtons = new Button[GameConstants.ROULETTE_NUMBER_COUNT];

    [Header("Outside Bet Buttons")]
    public Button redButton;
    public Button blackButton;
    public Button evenButton;
    public Button oddButton;
    [Tooltip("1-18")]
    public Button lowButton;
    [Tooltip("19-36")]
    public Button highButton;
    [Tooltip("1st, 2nd and 3rd dozen (assign in order)")]
    public Button[] dozenButtons = new Button[GameConstants.ROULETTE_DOZEN_COUNT];
    [Tooltip("Columns 1-3 (assign in order)")]
    public Button[] columnButtons = new Button[GameConstants.ROULETTE_COLUMN_COUNT];

    [Header("Chip Buttons")]
    [Tooltip("One button per GameConstants.CHIP_DENOMINATIONS value (1, 5, 10, 50, 100, 500, 1000, 5000, in order)")]
    public Button[] chipButtons = new Button[GameConstants.CHIP_DENOMINATIONS.Length];

    [Header("Winning Number Highlight")]
    [Tooltip("Glow sprite flashed on the winning number button")]
    public Sprite winningNumberGlowSprite;

    [Tooltip("Current player balance")]
    public float playerBalance = 0f;

    [Tooltip("Whether betting is currently allowed")]
    public bool canPlaceBets = true;

    [Header("Previous Bets")]
    [Tooltip("Previous bets from last session")]
    public PreviousBetData[] previousBets = new PreviousBetData[0];

    // Events
    public event Action<float> OnTotalBetAmountChanged;
    public event Action<float> OnBalanceUpdated;
    public event Action<string> OnBetError;
    public event Action OnBetButtonClicked; // User clicked a bet cell
    public event Action OnChipSelected; // User selected a chip

    private class BetCell
    {
        public Button button;
        public TMP_Text amountText; // The cell's child text, if it has one
        public PendingBetInfo bet; // betType/numbers are the server's bet_type/bet_value
    }

    private readonly List<BetCell> cells = new List<BetCell>();
    // Click history - every bet in order, so undo can take back the last one
    private readonly List<KeyValuePair<BetCell, float>> clickHistory = new List<KeyValuePair<BetCell, float>>();
    private BettingChipData[] chips;

    // Track if player has placed a bet this session (for Replay button)
    private bool hasPlayerInteractedThisSession = false;

    void Awake()
    {
        for (int i = 0; i < numberButtons.Length; i++)
        {
            AddCell(numberButtons[i], "number", i == GameConstants.ROULETTE_SPECIAL_00_INDEX ? "00" : i.ToString());
        }
        AddCell(redButton, "color", "red");
        AddCell(blackButton, "color", "black");
        AddCell(evenButton, "even_odd", "even");
        AddCell(oddButton, "even_odd", "odd");
        AddCell(lowButton, "high_low", "low");
        AddCell(highButton, "high_low", "high");
        for (int i = 0; i < dozenButtons.Length; i++)
        {
            AddCell(dozenButtons[i], "dozen", (i + 1).ToString());
        }
        for (int i = 0; i < columnButtons.Length; i++)
        {
            AddCell(columnButtons[i], "column", (i + 1).ToString());
        }

        // Chip 1 is selected at start
        chips = new BettingChipData[GameConstants.CHIP_DENOMINATIONS.Length];
        for (int i = 0; i < chips.Length; i++)
        {
            chips[i] = new BettingChipData { amount = GameConstants.CHIP_DENOMINATIONS[i], isSelected = i == 0 };
            if (i < chipButtons.Length && chipButtons[i] != null)
            {
                int chipIndex = i; // Capture for closure
                chipButtons[i].onClick.AddListener(() => SelectChip(chipIndex));
            }
        }
    }

    void AddCell(Button button, string betType, string betValue)
    {
        if (button == null) return;

        BetCell cell = new BetCell
        {
            button = button,
            amountText = button.GetComponentInChildren<TMP_Text>(),
            bet = new PendingBetInfo { betType = betType, numbers = betValue }
        };
        cells.Add(cell);
        button.onClick.AddListener(() => OnCellClicked(cell));
    }

    BetCell FindCell(string betType, string betValue)
    {
        return cells.Find(c => c.bet.betType == betType && c.bet.numbers == betValue);
    }

    void SelectChip(int index)
    {
        for (int i = 0; i < chips.Length; i++)
        {
            chips[i].isSelected = i == index;
        }
        OnChipSelected?.Invoke();
    }

    void OnCellClicked(BetCell cell)
    {
        // Check betting lock
        if (!canPlaceBets)
        {
            ProductionLogger.LogWarning("Betting is closed. canPlaceBets is false.");
            OnBetError?.Invoke("Betting is closed. No new bets allowed in the last 10 seconds.");
            return;
        }

        AddBet(cell, Array.Find(chips, c => c.isSelected).amount, true);
    }

    /// <summary>
    /// The single path for every bet (clicks, replays, pending session bets); refused when the
    /// total would pass the balance. Only a user click counts as interaction and raises
    /// OnBetButtonClicked.
    /// </summary>
    void AddBet(BetCell cell, float amount, bool isUserClick)
    {
        float total = GetTotalBetAmount();
        if (total + amount > playerBalance)
        {
            Debug.LogWarning($"Insufficient balance: {total + amount} > {playerBalance}");
            OnBetError?.Invoke("Insufficient balance");
            return;
        }

        cell.bet.amount += amount;
        clickHistory.Add(new KeyValuePair<BetCell, float>(cell, amount));
        UpdateCellText(cell);
        // Marked before the event: the UI manager picks Bet OK or Re-apply from it on that event.
        if (isUserClick)
        {
            MarkPlayerInteraction();
        }
        OnTotalBetAmountChanged?.Invoke(GetTotalBetAmount());
        // Any new bet ends the winning-number flash from the last round.
        StopWinningNumberButtonFlash();

        // Trigger OnBetButtonClicked only for user clicks
        if (isUserClick)
        {
            OnBetButtonClicked?.Invoke();
        }
    }

    void UpdateCellText(BetCell cell)
    {
        if (cell.amountText != null)
        {
            cell.amountText.text = cell.bet.amount > 0 ? cell.bet.amount.ToString("F0") : "";
        }
    }

    /// <summary>
    /// Takes back the last click only.
    /// </summary>
    public void CancelSpecificBet()
    {
        if (clickHistory.Count == 0)
        {
            return;
        }

        KeyValuePair<BetCell, float> lastBet = clickHistory[clickHistory.Count - 1];
        clickHistory.RemoveAt(clickHistory.Count - 1);
        lastBet.Key.bet.amount -= lastBet.Value;
        UpdateCellText(lastBet.Key);

        OnTotalBetAmountChanged?.Invoke(GetTotalBetAmount());
    }

    public void CancelAllBets()
    {
        foreach (BetCell cell in cells)
        {
            cell.bet.amount = 0;
            UpdateCellText(cell);
        }
        clickHistory.Clear();

        OnTotalBetAmountChanged?.Invoke(0);
    }

    public float GetTotalBetAmount()
    {
        float total = 0;
        foreach (BetCell cell in cells)
        {
            total += cell.bet.amount;
        }
        return total;
    }

    public int GetClickHistoryCount()
    {
        return clickHistory.Count;
    }

    /// <summary>
    /// One entry per cell with a positive total, as the bet endpoint takes them.
    /// </summary>
    public List<BetData> GetAllBetsForAPI()
    {
        List<BetData> allBets = new List<BetData>();
        foreach (BetCell cell in cells)
        {
            if (cell.bet.amount > 0)
            {
                allBets.Add(new BetData
                {
                    bet_type = cell.bet.betType,
                    bet_value = cell.bet.numbers,
                    amount = cell.bet.amount
                });
            }
        }
        return allBets;
    }

    /// <summary>
    /// The balance is only replaced on a successful, well-formed response.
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
                    SetPlayerBalance(response.data.balance);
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
    /// The full balance, not reduced by the bets on the table.
    /// </summary>
    public float GetAvailableBalance()
    {
        return playerBalance;
    }

    public void SetPlayerBalance(float balance)
    {
        playerBalance = balance;
        OnBalanceUpdated?.Invoke(playerBalance);
    }

    public void SetAllButtonsEnabled(bool enabled)
    {
        foreach (BetCell cell in cells)
        {
            cell.button.interactable = enabled;
        }
        foreach (Button chipButton in chipButtons)
        {
            if (chipButton != null)
                chipButton.interactable = enabled;
        }
    }

    public void LoadPreviousBets(PreviousBetData[] bets)
    {
        previousBets = bets ?? new PreviousBetData[0];
    }

    public void TriggerBetError(string error)
    {
        OnBetError?.Invoke(error);
    }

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

        // Added to the bets already on the table; when the balance runs short the later ones are
        // refused one by one.
        foreach (PreviousBetData bet in previousBetsData)
        {
            ApplyBet(bet.bet_type, bet.bet_value, bet.amount);
        }
    }

    /// <summary>
    /// Restores bets the server already holds; unlike ApplyPreviousBets it ignores the betting lock.
    /// </summary>
    public void ApplyPendingSessionBets(PendingWinningBet[] pendingBets)
    {
        if (pendingBets == null)
            return;

        foreach (PendingWinningBet bet in pendingBets)
        {
            ApplyBet(bet.bet_type, bet.bet_value, bet.amount);
        }
    }

    void ApplyBet(string betType, string betValue, float amount)
    {
        BetCell cell = FindCell(betType, betValue);
        if (cell == null)
        {
            Debug.LogWarning($"Unknown bet for Roulette: {betType} {betValue}");
            return;
        }
        AddBet(cell, amount, false);
    }

    /// <summary>
    /// Flashes the button of "0"-"36" or "00" until StopWinningNumberButtonFlash or the next bet;
    /// anything else flashes nothing.
    /// </summary>
    public void FlashWinningNumberButton(string winningNumber)
    {
        StopWinningNumberButtonFlash();

        BetCell cell = FindCell("number", winningNumber);
        if (cell != null)
        {
            ButtonSpriteFlasher.StartFlash(cell.button, winningNumberGlowSprite, this, GameConstants.BUTTON_FLASH_INTERVAL);
        }
    }

    public void StopWinningNumberButtonFlash()
    {
        foreach (Button button in numberButtons)
        {
            ButtonSpriteFlasher.StopFlash(button);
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
}
