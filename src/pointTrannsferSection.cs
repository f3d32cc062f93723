/*
 * Runs a transfer form on an existing panel. It validates account, PIN and amount, posts a
 * PointTransferRequest with authorization through ApiService, and shows the outcome in one text
 * field. Every referenced UI object is null-checked, so any of them may be left unassigned.
 * isProcessing and the disabled transfer button block a second send until the success or error
 * handler resets them. Messages use the server's own JSON message when one is found and otherwise
 * fall back to fixed texts chosen from the error string.
 */
using UnityEngine;
using System;
using TMPro;

/// <summary>
/// Point Transfer Controller with Panel UI
/// Handles transfer from user to another user using account number and PIN
/// API: POST /api/transfer-requests with JSON {to_user_id, amount, pin, description}
/// </summary>
public class pointTrannsferSection : MonoBehaviour
{
    [Header("Input Fields")]
    [SerializeField] private TMP_InputField accountNumberInput;  // to_user_id (account number)
    [SerializeField] private TMP_InputField pinInput;            // PIN
    [SerializeField] private TMP_InputField amountInput;         // amount

    [Header("Buttons")]
    [SerializeField] private UnityEngine.UI.Button transferButton;
    [SerializeField] private UnityEngine.UI.Button closeButton;

    [Header("Response UI")]
    [SerializeField] private TextMeshProUGUI responseText;
    
    [Header("Panel Reference")]
    [SerializeField] private GameObject transferPanel;  // The panel to close

    private bool isProcessing = false;

    void Start()
    {
        // Listeners are added here and removed individually in OnDestroy, which leaves other
        // scripts' listeners on these buttons in place.
        if (transferButton != null)
        {
            transferButton.onClick.AddListener(OnTransferClicked);
        }
        
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        ClearResponse();
    }
    
    void OnCloseClicked()
    {
        // Closing only hides the panel and does not reset isProcessing; a pending request still
        // finishes, and its handler still writes to responseText.
        ClearInputFields();
        ClearResponse();
        if (transferPanel != null)
        {
            transferPanel.SetActive(false);
        }
    }

    void OnTransferClicked()
    {
        if (isProcessing)
        {
            ShowResponse("Processing... Please wait", false);
            return;
        }

        // A field that is not assigned reads as empty, so it is reported as not entered instead of
        // throwing.
        string accountNumber = accountNumberInput != null ? accountNumberInput.text.Trim() : "";
        string pin = pinInput != null ? pinInput.text.Trim() : "";
        string amountStr = amountInput != null ? amountInput.text.Trim() : "";

        if (string.IsNullOrEmpty(accountNumber))
        {
            ShowResponse("Please enter Account No", false);
            return;
        }

        if (string.IsNullOrEmpty(pin))
        {
            ShowResponse("Please enter PIN", false);
            return;
        }

        // An empty amount gets its own message here, before parsing runs.
        if (string.IsNullOrEmpty(amountStr))
        {
            ShowResponse("Please enter Amount", false);
            return;
        }

        // Parsing uses the current culture's decimal separator and refuses group separators, so
        // the other locale's decimal mark is not read as one; zero and negatives are refused.
        if (!float.TryParse(amountStr, System.Globalization.NumberStyles.Float, null, out float amount) || amount <= 0)
        {
            ShowResponse("Invalid amount", false);
            return;
        }

        TransferPoints(accountNumber, pin, amount);
    }

    void TransferPoints(string toUserId, string recipientPin, float amount)
    {
        isProcessing = true;
        SetButtonsInteractable(false);
        ShowResponse("Processing transfer...", false);

        // JsonUtility writes the keys in the declaration order of PointTransferRequest, not in the
        // order they are set here.
        PointTransferRequest request = new PointTransferRequest
        {
            to_user_id = toUserId,
            amount = amount,
            pin = recipientPin,
            description = "Point Transfer"
        };

        string jsonBody = JsonUtility.ToJson(request);
        string url = ApiConfig.Url("/api/transfer-requests");

        // Both callbacks log the raw text before handing it off, so the error log includes any
        // server body.
        ApiService.Instance.Post(url, jsonBody,
            onSuccess: (response) =>
            {
                ProductionLogger.LogImportant("Transfer Success: " + response);
                HandleTransferSuccess(response);
            },
            onError: (error) =>
            {
                ProductionLogger.LogError("Transfer Error: " + error);
                HandleTransferError(error);
            },
            requiresAuth: true
        );
    }

    void HandleTransferSuccess(string response)
    {
        // Reset before parsing, so neither branch below can leave the form locked.
        isProcessing = false;
        SetButtonsInteractable(true);

        try
        {
            // If the body has no message, the value is null or empty and the generic text is
            // shown; for example, a body of {"message":"Sent 50 points"} shows that text in green.
            PointTransferResponse result = JsonUtility.FromJson<PointTransferResponse>(response);
            
            if (result != null && !string.IsNullOrEmpty(result.message))
            {
                ShowResponse(result.message, true);
            }
            else
            {
                ShowResponse("Transfer successful!", true);
            }
            
            // The fields are cleared on both branches, so a body that fails to parse still counts
            // as a completed transfer.
            ClearInputFields();
        }
        catch
        {
            ShowResponse("Transfer successful!", true);
            ClearInputFields();
        }
    }

    void HandleTransferError(string error)
    {
        isProcessing = false;
        SetButtonsInteractable(true);

        try
        {
            // ApiService appends the body after the transport error, so the JSON is taken from the
            // first "{" to the end; for example, "HTTP/1.1 400 Bad Request: {"message":"Invalid
            // PIN"}" shows "Invalid PIN".
            if (error.Contains("{"))
            {
                string jsonPart = error.Substring(error.IndexOf("{"));
                PointTransferErrorResponse errorResponse = JsonUtility.FromJson<PointTransferErrorResponse>(jsonPart);
                
                if (errorResponse != null && !string.IsNullOrEmpty(errorResponse.message))
                {
                    ShowResponse(errorResponse.message, false);
                    return;
                }
            }
        }
        catch { }

        // This is reached when the text has no JSON, the JSON fails to parse, or it has no
        // message; the checks then run on the whole error string in this order.
        if (error.Contains("401"))
        {
            ShowResponse("Session expired. Please login again", false);
        }
        else if (error.Contains("400"))
        {
            ShowResponse("Invalid PIN or Account", false);
        }
        else if (error.Contains("404"))
        {
            ShowResponse("User not found", false);
        }
        else if (error.Contains("insufficient") || error.Contains("balance"))
        {
            ShowResponse("Insufficient balance", false);
        }
        else
        {
            ShowResponse("Transfer failed. Please try again", false);
        }
    }

    void ShowResponse(string message, bool isSuccess)
    {
        if (responseText != null)
        {
            responseText.text = message;
            responseText.color = isSuccess ? Color.green : Color.red;
        }
    }

    void ClearResponse()
    {
        if (responseText != null)
        {
            responseText.text = "";
        }
    }

    void SetButtonsInteractable(bool interactable)
    {
        // Only the transfer button is toggled, so closeButton stays usable while a request is
        // running.
        if (transferButton != null)
            transferButton.interactable = interactable;
    }

    void ClearInputFields()
    {
        if (accountNumberInput != null)
            accountNumberInput.text = "";
        
        if (pinInput != null)
            pinInput.text = "";
        
        if (amountInput != null)
            amountInput.text = "";
    }

    void OnDestroy()
    {
        if (transferButton != null)
            transferButton.onClick.RemoveListener(OnTransferClicked);
        
        if (closeButton != null)
            closeButton.onClick.RemoveListener(OnCloseClicked);
    }
}

/// <summary>
/// Sent as the request body; JsonUtility needs [Serializable] and public fields, and it uses the
/// field names as JSON keys.
/// </summary>
[System.Serializable]
public class PointTransferRequest
{
    public string to_user_id;
    public float amount;
    public string pin;
    public string description;
}

/// <summary>
/// Parsed from a success body; the code here reads only message.
/// </summary>
[System.Serializable]
public class PointTransferResponse
{
    public string message;
    public string status;
    public string transaction_id;
}

/// <summary>
/// Parsed from the JSON part of an error string; only message decides the text that is shown.
/// </summary>
[System.Serializable]
public class PointTransferErrorResponse
{
    public string message;
    public string error;
}
