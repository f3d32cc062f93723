using UnityEngine;
using Models;

public static class GameConstants
{
    // Timing Constants
    public const int AUTO_BET_TIME_THRESHOLD = 10; // seconds
    public const int BETTING_WINDOW_DURATION = 60; // seconds

    // Animation Durations
    public const float SPIN_ANIMATION_DURATION = 6.5f;
    public const float ROULETTE_SPIN_DURATION = 8f;
    public const float SPIN_COMPLETE_WAIT = 0.5f;
    public const float ZOOM_ANIMATION_DURATION = 1.8f; // Seconds to zoom in roulette board
    public const float BUTTON_FLASH_INTERVAL = 0.5f;

    // Input Thresholds
    public const float LONG_PRESS_DURATION = 0.5f;
    public const float LONG_PRESS_BET_INTERVAL = 0.1f;
    /// <summary>
    /// The least total that is sent at the auto-bet and that makes Bet OK flash; the start message
    /// in the UI managers shows the same 5.
    /// </summary>
    public const float MINIMUM_BET_AMOUNT = 5f;

    // Roulette Constants
    public const int ROULETTE_NUMBER_COUNT = 38; // 0-36 + 00
    public const int ROULETTE_NUMBERS = 36; // 1-36
    public const int ROULETTE_SPECIAL_00_INDEX = 37; // Index for "00"
    public const int ROULETTE_RED_BLACK_COUNT = 2;
    public const int ROULETTE_EVEN_ODD_COUNT = 2;
    public const int ROULETTE_HIGH_LOW_COUNT = 2;
    public const int ROULETTE_COLUMN_COUNT = 3;
    public const int ROULETTE_DOZEN_COUNT = 3;

    // FunTarget Constants
    public const int FUNTARGET_NUMBER_COUNT = 10; // 0-9

    // UI Layout Constants
    public const float MOBILE_SCREEN_DIAGONAL_THRESHOLD = 6.9f; // inches
    public const float MOBILE_GRID_SCALE = 1.1f;

    // Network Constants
    public const float BALANCE_UPDATE_INTERVAL = 5f;
    public const float MASTER_VOLUME = 1.0f;

    // Session Display
    public const int MAX_RECENT_SESSIONS_DISPLAYED = 10;

    // Chip Denominations
    public static readonly float[] CHIP_DENOMINATIONS = { 1f, 5f, 10f, 50f, 100f, 500f, 1000f, 5000f };
}
