/*
 * Runs the login scene. Start disables the Enter button and sends a HEAD request to the update
 * URL, then compares the returned ETag with the one saved in PlayerPrefs. A changed ETag downloads
 * the installer into the temporary cache, launches it and quits; any other outcome enables the
 * login UI. Login posts the trimmed username and the password as JSON through ApiService. On
 * success it stores the token, resets the inactivity counter, connects the socket and loads the
 * Dashboard a second later. The button's interactable flag gates every submit path.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
public class LoginPageScript : MonoBehaviour
{
    [Header("UI References")]
    public TMP_InputField usernameInputField;
    public TMP_InputField passwordInputField;
    public Button enterButton;
    public TMP_Text responseMessageText;

    [Header("Blink Animation")]
    public int blinkCount = 5;
    public float blinkSpeed = 0.15f;

    private ApiService apiService;
    private Coroutine blinkCoroutine;
    /// <summary>
    /// Stays null until one of the fields is selected, so the first Tab press goes to the username
    /// field.
    /// </summary>
    private TMP_InputField currentFocusedField; // Track current focused field for Tab switching

    private const string APK_URL = "https://cdn.updates.example/main/app.apk";
    /// <summary>
    /// Read once, when the class is first used; the result serves both the HEAD check and the
    /// download.
    /// </summary>
    private static readonly string EXE_URL = Environment.GetEnvironmentVariable("FUNGAME_UPDATE_URL") ?? "https://cdn.updates.example/main/game.exe";
    private const string PREF_APK_ETAG = "APK_ETAG";
    /// <summary>
    /// PlayerPrefs key for the ETag that later checks compare against: either the first one seen or
    /// the one whose installer was last started.
    /// </summary>
    private const string PREF_EXE_ETAG = "EXE_ETAG";

    void Start()
    {
        apiService = ApiService.Instance;
        
        if (enterButton != null)
            enterButton.onClick.AddListener(OnEnterButtonClicked);

        // Handle Enter key on input fields
        if (usernameInputField != null)
        {
            // Enter in either field goes through the same handler as the button, so the
            // interactable guard there also blocks submits while the button is disabled.
            usernameInputField.onSubmit.AddListener((_) => OnEnterButtonClicked());
            // Track which field is focused
            usernameInputField.onSelect.AddListener((_) => currentFocusedField = usernameInputField);
        }

        if (passwordInputField != null)
        {
            passwordInputField.onSubmit.AddListener((_) => OnEnterButtonClicked());
            // Track which field is focused
            passwordInputField.onSelect.AddListener((_) => currentFocusedField = passwordInputField);
        }

        // Disable button initially until update check completes
        SetButtonEnabled(false);

        // Start update check
        ShowMessage("Checking for updates...", false);
        // The button stays disabled until this coroutine, or the download it may start, reaches
        // EnableLoginUI; a successful install quits instead.
        StartCoroutine(CheckForUpdate());
    }

    /// <summary>
    /// Handle Tab key to switch between username and password fields
    /// </summary>
    private void OnGUI()
    {
        Event e = Event.current;
        // Check for TAB key specifically
        if (e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.Tab)
        {
            // Marking the event used stops later IMGUI handling of the same Tab press.
            e.Use(); // Consume the event
            
            // Any other state, including null or the password field, sends focus to the username
            // field, so Tab alternates between the two fields.
            if (currentFocusedField == usernameInputField)
            {
                FocusInputField(passwordInputField);
            }
            else
            {
                FocusInputField(usernameInputField);
            }
        }
    }

    #region Update Process

    IEnumerator CheckForUpdate()
    {
        // HEAD returns only headers, so the ETag can be compared without downloading the
        // installer, and the 10-second timeout limits how long login stays locked.
        UnityEngine.Networking.UnityWebRequest req = UnityEngine.Networking.UnityWebRequest.Head(EXE_URL);
        req.timeout = 10;
        yield return req.SendWebRequest();

        // A failed request (no connection, timeout, HTTP error) skips the comparison and falls
        // through to EnableLoginUI, so the check never blocks login.
        if (req.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
        {
            string newETag = req.GetResponseHeader("ETag");
            string savedETag = PlayerPrefs.GetString(PREF_EXE_ETAG, "");

            req.Dispose();

            // Only update if ETag is different AND we have a previously saved ETag
            if (!string.IsNullOrEmpty(newETag) && newETag != savedETag)
            {
                // Example: saved "" and new "abc" only stores "abc" with no download, while saved
                // "abc" and new "def" starts the download; an equal or empty new ETag changes
                // nothing.
                if (string.IsNullOrEmpty(savedETag))
                {
                    // First run - just save the ETag, no update needed
                    PlayerPrefs.SetString(PREF_EXE_ETAG, newETag);
                    PlayerPrefs.Save();
                }
                else
                {
                    // Different from saved - update available!
                    ShowMessage("New update found! Downloading...", false);
                    // yield break keeps the EnableLoginUI call at the bottom from running after
                    // DownloadAndInstall, which already enables login itself on failure.
                    yield return StartCoroutine(DownloadAndInstall(newETag));
                    yield break;
                }
            }
        }
        else
        {
            req.Dispose();
        }

        // No update needed
        EnableLoginUI();
    }

    IEnumerator DownloadAndInstall(string newETag)
    {
        // Download EXE (overwrite mode)
        string exePath = Path.Combine(Application.temporaryCachePath, "FunMindSP_Setup.exe");
        // Removes any installer left from an earlier run before the new download writes to the
        // same path.
        if (File.Exists(exePath)) File.Delete(exePath); // remove old temp file

        UnityEngine.Networking.UnityWebRequest req = new UnityEngine.Networking.UnityWebRequest(EXE_URL);
        req.downloadHandler = new UnityEngine.Networking.DownloadHandlerFile(exePath);
        var operation = req.SendWebRequest();

        while (!operation.isDone)
        {
            // Example: a downloadProgress of 0.456 becomes 45.6 and is rounded to 46%; Clamp01
            // keeps the shown value within 0–100.
            int percent = Mathf.RoundToInt(Mathf.Clamp01(req.downloadProgress) * 100);
            if (responseMessageText != null)
            {
                responseMessageText.text = $"Downloading update... {percent}%";
                responseMessageText.color = Color.green;
            }
            yield return null;
        }

        // Read only after the loop, once the request is done and its result is final.
        if (req.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
        {
            ShowMessage("Download complete! Installing...", false);
            req.Dispose();
            // The half-second pause lets the "Installing" message show before the installer
            // process is started.
            yield return new WaitForSeconds(0.5f);

            // Launch EXE; the new ETag is kept only once it has started, so an update that could
            // not be started is offered again at the next check, and the login opens meanwhile.
            try
            {
                System.Diagnostics.Process.Start(exePath);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to start the update: {e.Message}");
                EnableLoginUI();
                yield break;
            }
            PlayerPrefs.SetString(PREF_EXE_ETAG, newETag);
            PlayerPrefs.Save();
            Application.Quit();
        }
        else
        {
            req.Dispose();
            ShowMessage("Download failed!", true);
            // Keeps the red blinking failure message on screen for 2 seconds before EnableLoginUI
            // replaces it with the login prompt.
            yield return new WaitForSeconds(2f);
            EnableLoginUI();
        }
    }

    /// <summary>
    /// Asks Android to relaunch this app. It takes the package's launch intent, wraps it in a
    /// PendingIntent and sets an alarm 15000 ms after the current wall-clock time. A null launch
    /// intent schedules nothing, and any exception from the Java calls is logged as a warning and
    /// not rethrown.
    /// </summary>
    void ScheduleAutoRestart(UnityEngine.AndroidJavaObject context)
    {
        try
        {
            UnityEngine.AndroidJavaObject pm = context.Call<UnityEngine.AndroidJavaObject>("getPackageManager");
            UnityEngine.AndroidJavaObject intent = pm.Call<UnityEngine.AndroidJavaObject>(
                "getLaunchIntentForPackage",
                context.Call<string>("getPackageName")
            );

            if (intent != null)
            {
                intent.Call<UnityEngine.AndroidJavaObject>("addFlags", 0x10000000); // FLAG_ACTIVITY_NEW_TASK

                UnityEngine.AndroidJavaObject pendingIntent =
                    new UnityEngine.AndroidJavaClass("android.app.PendingIntent")
                        .CallStatic<UnityEngine.AndroidJavaObject>(
                            "getActivity",
                            context, 0, intent, 0x04000000  // FLAG_IMMUTABLE
                        );
                    
                UnityEngine.AndroidJavaObject alarmManager = context.Call<UnityEngine.AndroidJavaObject>(
                    "getSystemService",
                    "alarm"
                );
                
                // Trigger restart in 15 seconds
                long triggerAtMillis = new UnityEngine.AndroidJavaClass("java.lang.System")
                    .CallStatic<long>("currentTimeMillis") + 15000;
                    
                alarmManager.Call("set", 0, triggerAtMillis, pendingIntent);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Auto-restart failed: " + e.Message);
        }
    }

    void EnableLoginUI()
    {
        // This prompt blinks even though it is green; ShowMessage blinks only error messages.
        ShowMessageWithBlink("Please Now Login", Color.green);
        SetButtonEnabled(true);
        FocusInputField(usernameInputField); // Auto focus username field
    }

    #endregion

    #region Login Logic

    public void OnEnterButtonClicked()
    {
        // This guard covers the button and Enter in both fields. The button is off during the
        // update check and while a login request is pending, so no second request is sent.
        if (!enterButton.interactable) return;

        // Only the username is trimmed and the password is sent exactly as typed; a username of
        // spaces only becomes empty and is rejected below.
        string username = usernameInputField.text.Trim();
        string password = passwordInputField.text;

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            ShowMessage("Enter username & password", true);
            return;
        }

        // Disabled before Post. The error callback and both failure branches of the success
        // callback turn it back on; a successful login leaves it off while the dashboard loads.
        SetButtonEnabled(false);
        ShowMessage("Logging in...", false);

        // Create login request
        LoginRequest loginRequest = new LoginRequest
        {
            username = username,
            password = password,
            source = "game" // Identifies login from the game
        };

        string jsonData = JsonUtility.ToJson(loginRequest);
        apiService.Post(
            ApiConfig.Url("/api/auth/login"),
            jsonData,
            OnLoginSuccess,
            OnLoginError,
            false // No auth needed for login
        );
    }

    private void OnLoginSuccess(string json)
    {
        try
        {
            LoginResponse response = JsonUtility.FromJson<LoginResponse>(json);
            
            // Example: a response that parses but has no data.accessToken counts as a failed
            // login, not a success.
            if (response != null && response.data != null && !string.IsNullOrEmpty(response.data.accessToken))
            {
                TokenManager.SaveToken(response.data.accessToken);
                
                // Reset session counter on successful login
                SessionInactivityTracker.Instance.ResetCounter();
                
                // Connect to Socket.IO on successful login
                SocketService.Instance.Connect(
                    () => {
                        Debug.Log("Socket.IO connected");
                    },
                    (error) => {
                        Debug.LogWarning($"Socket.IO failed: {error}");
                    }
                );
                
                // Subscribe to logout events
                SocketService.Instance.OnUserLogout += OnUserLogout;
                
                ShowMessage("Login successful!", false);
                // The one-second delay lets "Login successful!" show; OnUserLogout cancels this
                // pending call if a logout event arrives first.
                Invoke(nameof(LoadDashboard), 1f);
            }
            else
            {
                ShowMessage("Login failed: Invalid response", true);
                SetButtonEnabled(true);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Login parse error: {e}");
            ShowMessage("Login failed", true);
            SetButtonEnabled(true);
        }
    }

    private void OnUserLogout(LogoutData logoutData)
    {
        Debug.Log($"User logout event received: {logoutData.reason}");
        // Cancelling first stops a pending dashboard load from running after the token is cleared.
        CancelInvoke(nameof(LoadDashboard));
        TokenManager.ClearToken();
        SocketService.Instance.Disconnect();
        SocketService.Instance.OnUserLogout -= OnUserLogout;
        ShowMessage("You have been logged out. Reason: " + logoutData.reason, true);
        // Reloading the LoginPage scene after 2 seconds leaves the reason readable; the reload
        // runs Start again, including the update check.
        Invoke(nameof(ReturnToLogin), 2f);
    }

    private void ReturnToLogin()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoginPage");
    }

    private void OnLoginError(string err)
    {
        Debug.LogError($"Login error: {err}");
        
        // Contains is ordinal and case-sensitive and the branches are tried in order, so a text
        // with both "already logged in" and "locked" shows the first message; unmatched text gets
        // the generic one.
        if (err.Contains("already logged in"))
        {
            ShowMessage("You are already logged in from another device.", true);
        }
        else if (err.Contains("Unauthorized role"))
        {
            ShowMessage("Access denied. Only players and shop owners can login to the game.", true);
        }
        else if (err.Contains("locked"))
        {
            ShowMessage("Account locked. Too many failed attempts.", true);
        }
        else
        {
            ShowMessage("Login failed. Check credentials.", true);
        }
        
        SetButtonEnabled(true);
    }

    void LoadDashboard()
    {
        SceneManager.LoadScene("Dashboard");
    }

    #endregion

    #region UI Helpers

    void ShowMessage(string msg, bool error)
    {
        // Stopping a running blink first matters: its loop would otherwise keep writing its saved
        // color over the new text's color.
        if (blinkCoroutine != null)
        {
            StopCoroutine(blinkCoroutine);
            blinkCoroutine = null;
        }

        responseMessageText.text = msg;
        responseMessageText.color = error ? Color.red : Color.green;

        if (error)
            blinkCoroutine = StartCoroutine(BlinkText());
    }

    void ShowMessageWithBlink(string msg, Color color)
    {
        if (blinkCoroutine != null)
        {
            StopCoroutine(blinkCoroutine);
            blinkCoroutine = null;
        }

        responseMessageText.text = msg;
        responseMessageText.color = color;
        blinkCoroutine = StartCoroutine(BlinkText());
    }

    IEnumerator BlinkText()
    {
        // Saves the color set just before the coroutine started. The hidden phase keeps its RGB
        // with alpha 0, and each cycle ends visible. A blinkCount of 0 skips the blinking.
        Color originalColor = responseMessageText.color;
        
        for (int i = 0; i < blinkCount; i++)
        {
            responseMessageText.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0);
            yield return new WaitForSeconds(blinkSpeed);
            responseMessageText.color = originalColor;
            yield return new WaitForSeconds(blinkSpeed);
        }
        
        // Clearing the reference lets ShowMessage and OnDestroy tell a running blink from a
        // finished one.
        blinkCoroutine = null;  // Always reset to null after coroutine finishes

    }

    void SetButtonEnabled(bool enable)
    {
        if (enterButton != null)
            enterButton.interactable = enable;
    }

    /// <summary>
    /// Helper method to properly focus an input field
    /// </summary>
    private void FocusInputField(TMP_InputField field)
    {
        // Without an EventSystem nothing can be selected, so the call does nothing, including the
        // tracker update.
        if (field == null || EventSystem.current == null) return;

        // Clear first
        EventSystem.current.SetSelectedGameObject(null);
        
        // Update tracker
        currentFocusedField = field;
        
        // Set new focus
        EventSystem.current.SetSelectedGameObject(field.gameObject);
        // Select plus ActivateInputField puts the caret in the field, so typing can start without
        // a click.
        field.Select();
        field.ActivateInputField();
    }

    #endregion

    void OnDestroy()
    {
        // Stops a blink still running when the scene object goes away.
        if (blinkCoroutine != null)
            StopCoroutine(blinkCoroutine);
            
        // Cleanup listeners
        if (enterButton != null)
            enterButton.onClick.RemoveListener(OnEnterButtonClicked);
            
        // RemoveAllListeners drops listeners added at runtime, including the Start lambdas;
        // persistent listeners set in the Inspector are not affected.
        if (usernameInputField != null)
            usernameInputField.onSubmit.RemoveAllListeners(); // Lambda makes RemoveListener tricky, simplest to remove all
            
        if (passwordInputField != null)
            passwordInputField.onSubmit.RemoveAllListeners();
            
        // Balances the += in OnLoginSuccess so the socket service stops calling into this
        // destroyed object; removing a handler that was never added does nothing.
        if (SocketService.Instance != null)
            SocketService.Instance.OnUserLogout -= OnUserLogout;
    }
}
