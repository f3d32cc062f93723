using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Dashboard balance display with a refresh button
/// Uses GET /api/player/balance
/// </summary>
public class RefreshScreen : MonoBehaviour
{
    [Header("Balance UI")]
    [SerializeField] private TMP_Text balanceText;
    [SerializeField] private Button refreshButton;

    void Start()
    {
        refreshButton.onClick.AddListener(OnRefreshClicked);
        OnRefreshClicked();
    }

    /// <summary>
    /// Shows the balance with two decimals; a failure is logged and leaves the text as it was.
    /// </summary>
    public void OnRefreshClicked()
    {
        ApiService.Instance.Get(ApiConfig.Url("/api/player/balance"), (responseJson) =>
        {
            try
            {
                BalanceResponse response = JsonUtility.FromJson<BalanceResponse>(responseJson);
                if (response.success && response.data != null)
                {
                    balanceText.text = response.data.balance.ToString("F2");
                }
                else
                {
                    ProductionLogger.LogWarning("Failed to fetch balance: Invalid response");
                }
            }
            catch (Exception e)
            {
                ProductionLogger.LogError($"Error parsing balance response: {e.Message}");
            }
        }, (error) =>
        {
            ProductionLogger.LogWarning($"Failed to fetch balance: {error}");
        }, true);
    }
}
