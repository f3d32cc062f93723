/*
 * Plain [Serializable] classes with public fields for the session, bet, winnings and logout
 * payloads and the bet request bodies. They carry no logic. Their field names are the JSON keys,
 * mostly snake_case, so renaming a field changes the expected format. Classes nest through fields:
 * ActiveSessionResponse wraps ActiveSessionData, which holds arrays of recent sessions, previous
 * bets, pending winnings and session bets.
 */
using System;

#region Session State Models

[Serializable]
public class SessionStateData
{
    public string session_id;
    public string status;
    public int time_remaining; // Total betting time
    public string betting_start_time;
    public string betting_end_time;
    public ResultData result;
    public float total_bets;
}

[Serializable]
public class SessionUpdateData
{
    public string session_id;
    public string status;
    public int time_remaining; // Total betting time
    public string betting_start_time;
    public string betting_end_time;
}

#endregion

#region Bet Models

[Serializable]
public class BetUpdateData
{
    public BetData[] bets; // Kept for backward compatibility
    public AggregatedBet[] aggregated; // Aggregated bet data
    /// <summary>
    /// Unlike the snake_case fields elsewhere, totalAmount and totalBets are camelCase, so their
    /// JSON keys must be camelCase too.
    /// </summary>
    public float totalAmount;
    public int totalBets;
}

[Serializable]
public class AggregatedBet
{
    public string bet_type;
    public string bet_value;
    public float total_amount;
    public int bet_count;
}

[Serializable]
public class BetPlacedData
{
    public BetData bet;
    public float balance;
}

#endregion

#region Session Start/End Events

[Serializable]
public class SessionStartData
{
    public string session_id;
    public string game_id;
    /// <summary>
    /// session_number is an int here but a string in PendingWinning, so the two values can't be
    /// compared without conversion.
    /// </summary>
    public int session_number;
    public string status;
    public string betting_start_time;
    public string betting_end_time;
    public int time_remaining;
}

[Serializable]
public class SessionEndData
{
    public string session_id;
    public ResultData result;
    public float total_bets;
    public float total_payout;
    public float house_profit;
}

#endregion

#region Active Session Response

[Serializable]
public class ActiveSessionResponse
{
    /// <summary>
    /// Uses the same success-plus-data envelope as GamesListResponse, BalanceResponse,
    /// PlaceBetResponse and ClaimWinningsResponse below.
    /// </summary>
    public bool success;
    public ActiveSessionData data;
}

[Serializable]
public class ActiveSessionData
{
    public SessionInfo session;
    public RecentSessionData[] recent_sessions;
    public PreviousBetData[] previous_bets; // User's bets from last completed session
    public PendingWinning[] pending_winnings;
    public bool has_placed_bet; // For existing game compatibility
    /// <summary>
    /// Reuses the PendingWinningBet shape, so each entry also has payout_multiplier, status and
    /// payout_amount.
    /// </summary>
    public PendingWinningBet[] session_bets; // For existing game compatibility
}

[Serializable]
public class RecentSessionData
{
    public string id;
    public string status;
    public ResultData result;
    public string created_at;
    public string completed_at;
    public bool user_won; // Backend includes this field
}

[Serializable]
public class PreviousBetData
{
    public string id;
    public string bet_type;
    public string bet_value;
    public float amount;
    public string status; // 'active', 'won', 'lost'
    public float payout_amount;
}
#endregion

#region Betting Chip Model

[Serializable]
public class BettingChipData
{
    public float amount;
    public bool isSelected;
}

#endregion

#region Place Bet Request/Response

[Serializable]
public class PlaceBetRequest
{
    public string session_id;
    public string bet_type;
    public string bet_value; // 0-15 for hand numbers
    public float amount;
}

[Serializable]
public class PlaceBetsRequest
{
    /// <summary>
    /// One session_id covers every bet in the batch, and the items leave it out; PlaceBetRequest
    /// instead carries a single bet together with its own session_id.
    /// </summary>
    public string session_id;
    public BetRequestItem[] bets;
}

[Serializable]
public class BetRequestItem
{
    public string bet_type;
    public string bet_value;
    public float amount;
}

#endregion

#region Response Models

[Serializable]
public class GamesListResponse
{
    public bool success;
    public GamesListData data;
}

[Serializable]
public class GamesListData
{
    public GameInfo[] games;
}

[Serializable]
public class BalanceResponse
{
    public bool success;
    public BalanceData data;
}

[Serializable]
public class PlaceBetResponse
{
    public bool success;
    public PlaceBetResponseData data;
}

[Serializable]
public class PlaceBetResponseData
{
    public float balance;
    public float total_amount;
}
#endregion

#region Winners Models

[Serializable]
public class PendingWinning
{
    public string session_id;
    /// <summary>
    /// A string here, while SessionStartData uses an int for the same name.
    /// </summary>
    public string session_number;
    public float win_amount;
    public ResultData result;
    public PendingWinningBet[] bets;
}

[Serializable]
public class PendingWinningBet
{
    public string id;
    public string bet_type;
    public string bet_value;
    public float amount;
    public float payout_multiplier;
    public string status;
    public float payout_amount;
}

[Serializable]
public class ClaimWinningsResponse
{
    public bool success;
    public string message;
    public ClaimWinningsData data;
}

[Serializable]
public class ClaimWinningsData
{
    public float total_claimed;
    public float balance;
}

#endregion

#region Socket Models

/// <summary>
/// Logout event data from Socket.IO
/// </summary>
[Serializable]
public class LogoutData
{
    public string reason; // "concurrent_login", "unauthorized_role", "forced_logout"
}

#endregion
