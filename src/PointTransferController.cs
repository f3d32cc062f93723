/*
 * Drives a transfer panel. A button opens it, three fields collect account, PIN and amount, and
 * either the transfer button or Enter sends the request. Input is checked locally, then
 * TransferPoints serializes a PointTransferRequest and posts it with authorization through
 * ApiService. isProcessing and the disabled button block a second send until HandleSuccess or
 * HandleError resets them. On success it asks any RefreshScreen and PointTransferHistory in the
 * scene to reload; on error it maps status codes or words found in the error text to a short
 * message.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Point Transfer Controller
/// Handles user-to-user point transfer using account number and PIN
/// Uses POST /api/transfer-requests with JSON: {to_user_id, amount, pin, description}
/// </summary>
public class PointTransferController : MonoBehaviour
{
    [Header("Panel & Buttons")]
    [SerializeField] private Button openTransferBtn;   // Btn_transfer
    [SerializeField] private Button closeBtn;          // Btn_Close
    [SerializeField] private Button transferBtn;       // Btn_Transfer
    [SerializeField] private GameObject transferPanel; // transferSerTansform

    [Header("Input Fields")]
    [SerializeField] private TMP_InputField accountInput;
    [SerializeField] private TMP_InputField pinInput;
    [SerializeField] private TMP_InputField amountInput;

    [Header("Response")]
    [SerializeField] private TextMeshProUGUI responseText;

    /// <summary>
    /// Stays set while one request is in flight; Enter calls OnTransferClicked directly and
    /// bypasses the disabled button, so this flag is what stops a second send.
    /// </summary>
    private bool isProcessing = false;
    /// <summary>
    /// Remembers the last focused field so the Tab step can still be chosen in a frame where no
    /// field reports isFocused.
    /// </summary>
    private TMP_InputField lastFocusedField;

    void Start()
    {
        // The panel starts hidden, and Update returns early while it is hidden, so keys do nothing
        // until OpenPanel runs.
        transferPanel.SetActive(false);

        openTransferBtn.onClick.AddListener(OpenPanel);
        closeBtn.onClick.AddListener(ClosePanel);
        transferBtn.onClick.AddListener(OnTransferClicked);

        ClearResponse();
    }

    void Update()
    {
        if (!transferPanel.activeSelf) return;

        // Keyboard.current is null when no keyboard is present, so all key checks are skipped.
        if (UnityEngine.InputSystem.Keyboard.current == null) return;

        if (accountInput.isFocused) lastFocusedField = accountInput;
        else if (pinInput.isFocused) lastFocusedField = pinInput;
        else if (amountInput.isFocused) lastFocusedField = amountInput;

        // Tab moves from account to PIN to amount to the transfer button; from the button, with
        // lastFocusedField null and no field focused, it wraps back to account.
        if (UnityEngine.InputSystem.Keyboard.current.tabKey.wasPressedThisFrame)
        {
            if (lastFocusedField == accountInput || accountInput.isFocused)
            {
                pinInput.Select();
                pinInput.ActivateInputField();
                lastFocusedField = pinInput;
            }
            else if (lastFocusedField == pinInput || pinInput.isFocused)
            {
                amountInput.Select();
                amountInput.ActivateInputField();
                lastFocusedField = amountInput;
            }
            else if (lastFocusedField == amountInput || amountInput.isFocused)
            {
                transferBtn.Select();
                lastFocusedField = null;
            }
            else
            {
                accountInput.Select();
                accountInput.ActivateInputField();
                lastFocusedField = accountInput;
            }
        }

        // Enter sends from any field, even while the user is typing; a repeated press during a
        // request only shows the wait message.
        if (UnityEngine.InputSystem.Keyboard.current.enterKey.wasPressedThisFrame ||
            UnityEngine.InputSystem.Keyboard.current.numpadEnterKey.wasPressedThisFrame)
        {
            OnTransferClicked();
        }
    }

    void OpenPanel()
    {
        transferPanel.SetActive(true);
        // Opening clears any leftover values and message, then focuses the account field so typing
        // can start at once.
        ClearInputFields();
        ClearResponse();
        accountInput.Select();
        accountInput.ActivateInputField();
        lastFocusedField = accountInput;
    }

    void ClosePanel()
    {
        transferPanel.SetActive(false);
        ClearInputFields();
        ClearResponse();
        lastFocusedField = null;
    }

    void OnTransferClicked()
    {
        if (isProcessing)
        {
            ShowResponse("Processing... please wait", false);
            return;
        }

        // Values are trimmed, so input made only of whitespace counts as empty.
        string account = accountInput.text.Trim();
        string pin = pinInput.text.Trim();
        string amountStr = amountInput.text.Trim();

        if (string.IsNullOrEmpty(account))
        {
            ShowResponse("Enter Account Number", false);
            return;
        }
        if (string.IsNullOrEmpty(pin))
        {
            ShowResponse("Enter PIN", false);
            return;
        }
        // Empty amount falls through to TryParse and shows "Invalid amount" instead of a dedicated
        // message. Group separators are refused, so a decimal point of another locale is not
        // read as one.
        if (!float.TryParse(amountStr, System.Globalization.NumberStyles.Float, null, out float amount) || amount <= 0)
        {
            ShowResponse("Invalid amount", false);
            return;
        }

        TransferPoints(account, pin, amount);
    }

    void TransferPoints(string toUserId, string pin, float amount)
    {
        isProcessing = true;
        transferBtn.interactable = false;
        // Shown in red because success is false; the outcome message from either handler replaces
        // it.
        ShowResponse("Processing transfer...", false);

        // Field names match the snake_case JSON keys, because JsonUtility writes public fields
        // under their own names.
        PointTransferRequest request = new PointTransferRequest
        {
            to_user_id = toUserId,
            pin = pin,
            amount = amount,
            description = "Point Transfer"
        };

        string json = JsonUtility.ToJson(request);
        string url = ApiConfig.Url("/api/transfer-requests");

        ApiService.Instance.Post(url, json,
            onSuccess: HandleSuccess,
            onError: HandleError,
            requiresAuth: true);
    }

    void HandleSuccess(string response)
    {
        // The flag and button are reset before parsing, so an exception further down still leaves
        // the panel usable.
        isProcessing = false;
        transferBtn.interactable = true;

        try
        {
            // The parsed result is discarded. A body that fails to parse, or a refresh call that
            // throws, still shows success, but any refresh not yet reached is skipped.
            JsonUtility.FromJson<PointTransferResponse>(response);
            ShowResponse("Transfer successful!", true);
            
            // Both lookups search the scene by type at call time, so either screen may be missing.
            RefreshScreen refreshScreen = FindFirstObjectByType<RefreshScreen>();
            if (refreshScreen != null)
            {
                refreshScreen.OnRefreshClicked();
            }
            
            PointTransferHistory historyScript = FindFirstObjectByType<PointTransferHistory>();
            if (historyScript != null)
            {
                historyScript.RefreshList();
            }
        }
        catch
        {
            ShowResponse("Transfer successful!", true);
        }

        // Fields are cleared only on success, so after an error the user can correct the input and
        // resend.
        ClearInputFields();
    }

    void HandleError(string error)
    {
        isProcessing = false;
        transferBtn.interactable = true;
        ProductionLogger.LogWarning("Transfer Error: " + error);

        // Matching is by substring of the whole error text, in this order; for example, a 400
        // whose body mentions insufficient balance shows "Invalid PIN or Account", and the digits
        // 404 anywhere in a body also count as a match.
        if (error.Contains("401")) ShowResponse("Session expired. Login again.", false);
        else if (error.Contains("400")) ShowResponse("Invalid PIN or Account", false);
        else if (error.Contains("404")) ShowResponse("User not found", false);
        else if (error.ToLower().Contains("insufficient")) ShowResponse("Insufficient balance", false);
        else ShowResponse("Transfer failed. Try again.", false);
    }

    void ShowResponse(string msg, bool success)
    {
        responseText.text = msg;
        responseText.color = success ? Color.green : Color.red;
    }

    void ClearResponse()
    {
        responseText.text = "";
    }

    void ClearInputFields()
    {
        accountInput.text = "";
        pinInput.text = "";
        amountInput.text = "";
    }

    void OnDestroy()
    {
        // RemoveAllListeners also drops any listeners that other scripts added to these buttons.
        openTransferBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.RemoveAllListeners();
        transferBtn.onClick.RemoveAllListeners();
    }
}
