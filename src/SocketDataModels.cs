/*
 * Plain data holders for the login exchange, live game events (countdown, result, bet, error) and
 * session, game and balance info, with no behavior of their own. Each class is marked Serializable
 * and exposes only public fields, so a field-based serializer can fill it. Nested types such as
 * LoginResponse.data and ResultEventData.result are filled as part of their parent object.
 */
using System;

#region Login Models
[System.Serializable]
public class LoginRequest
{
    public string username;
    public string password;
    public string source;
}

[System.Serializable]
public class LoginResponse
{
    public bool success;
    public LoginData data;
}

[System.Serializable]
public class LoginData
{
    public string accessToken;
    public string refreshToken;
}
#endregion

#region Event Models
[System.Serializable]
public class CountdownData
{
    public string session_id;
    public int time_remaining;
}

[System.Serializable]
public class ResultData
{
    /// <summary>
    /// The result is carried twice: as the string number and as the integer rawNumber.
    /// </summary>
    public string number;
    public int rawNumber;
    public string color;
    public bool isEven;
    public bool isOdd;
    public bool isLow;
    public bool isHigh;
    public int dozen;
    public int column;
    public string innerImage;
}

[System.Serializable]
public class ResultEventData
{
    public string session_id;
    public ResultData result;
    /// <summary>
    /// Money totals are single-precision floats.
    /// </summary>
    public float total_bets;
    public float total_payout;
    public float house_profit;
}

[System.Serializable]
public class BetData
{
    public string id;
    public string user_id;
    public string session_id;
    public string game_id;
    public string bet_type;
    public string bet_value;
    public float amount;
    public float payout_multiplier;
    public string status;
    public float payout_amount;
}

[System.Serializable]
public class ErrorData
{
    public string message;
}
#endregion

#region Info Models
[System.Serializable]
public class SessionInfo
{
    public string id;
    public string status;
    public int time_remaining;
    /// <summary>
    /// Betting window times stay as strings; nothing here parses them into dates.
    /// </summary>
    public string betting_start_time;
    public string betting_end_time;
}

[System.Serializable]
public class GameInfo
{
    public string id;
    public string name;
    public string type;
    public float house_edge;
    public bool is_active;
}
[System.Serializable]
public class BalanceData
{
    public float balance;
}
#endregion
