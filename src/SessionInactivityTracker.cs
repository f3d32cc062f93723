using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Tracks user activity and manages auto-logout after 3 inactive sessions
/// </summary>
public class SessionInactivityTracker : MonoBehaviour
{
    private static SessionInactivityTracker _instance;
    private int inactivityCount =  0;
    private const int INACTIVITY_THRESHOLD = 3;
    private const string INACTIVITY_COUNT_KEY = "InactivityCount";
    private string currentSessionId = "";

    public static SessionInactivityTracker Instance
    {
        get
        {
            // Created lazily so callers never get null while playing; outside play mode this can
            // return null.
            if (_instance == null && Application.isPlaying)
            {
                var go = new GameObject("SessionInactivityTracker");
                _instance = go.AddComponent<SessionInactivityTracker>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    void Awake()
    {
        // A second copy placed in a scene destroys itself so the count lives in one object across
        // scene loads.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);

        // Load previous count from storage
        inactivityCount = PlayerPrefs.GetInt(INACTIVITY_COUNT_KEY, 0);
    }

    /// <summary>
    /// Called when a new session starts
    /// </summary>
    public void OnNewSessionStarted(string sessionId)
    {
        // Only rounds seen in the "RouletteeGame" scene count; any other scene leaves the count
        // and stored ID untouched.
        if (SceneManager.GetActiveScene().name != "RouletteeGame")
        {
            return;
        }

        // If this is truly a new session (different ID)
        if (!string.IsNullOrEmpty(currentSessionId) && currentSessionId != sessionId)
        {
            inactivityCount++;
            SaveInactivityCount();
            Debug.Log($"New session detected. Inactivity count: {inactivityCount}/{INACTIVITY_THRESHOLD}");
            CheckAndHandleAutoLogout();
        }

        // Stored in memory only, so after a restart the next ID is treated as the first, while the
        // count itself is reloaded from PlayerPrefs.
        currentSessionId = sessionId;
    }

    /// <summary>
    /// Called when user successfully places a bet
    /// </summary>
    public void OnBetPlaced()
    {
        // Any bet clears the streak; the current session ID is kept so the next new ID still
        // counts.
        inactivityCount = 0;
        SaveInactivityCount();
        Debug.Log("Bet placed. Inactivity counter reset.");
    }

    /// <summary>
    /// Check if auto-logout should be triggered
    /// </summary>
    public void CheckAndHandleAutoLogout()
    {
        // Uses >= so a count persisted above the threshold still logs out.
        if (inactivityCount >= INACTIVITY_THRESHOLD)
        {
            Debug.LogWarning($"Auto-logout triggered: {inactivityCount} sessions without betting");
            PerformAutoLogout();
        }
    }

    /// <summary>
    /// Performs the actual auto-logout procedure
    /// </summary>
    private void PerformAutoLogout()
    {
        // Clear tokens
        TokenManager.ClearToken();

        // Disconnect socket
        if (SocketService.Instance != null && SocketService.Instance.IsConnected)
        {
            SocketService.Instance.Disconnect();
        }

        // Reset counter
        ResetCounter();

        // Navigate to login
        SceneManager.LoadScene("LoginPage");
        Debug.Log("User logged out due to inactivity");
    }

    /// <summary>
    /// Reset the inactivity counter
    /// </summary>
    public void ResetCounter()
    {
        inactivityCount = 0;
        currentSessionId = "";
        SaveInactivityCount();
        Debug.Log("Inactivity counter reset.");
    }

    /// <summary>
    /// Get current inactivity count (for debugging/display)
    /// </summary>
    public int GetInactivityCount()
    {
        return inactivityCount;
    }

    /// <summary>
    /// Save count to PlayerPrefs
    /// </summary>
    private void SaveInactivityCount()
    {
        PlayerPrefs.SetInt(INACTIVITY_COUNT_KEY, inactivityCount);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Get remaining sessions before auto-logout
    /// </summary>
    public int GetRemainingSessions()
    {
        // Clamped at zero; e.g. count 2 gives 1, count 5 gives 0.
        return Mathf.Max(0, INACTIVITY_THRESHOLD - inactivityCount);
    }
}
