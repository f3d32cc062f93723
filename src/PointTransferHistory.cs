using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Models;

/// <summary>
/// Dashboard list of the user's point transfers
/// Uses GET /api/transfer-requests
/// </summary>
public class PointTransferHistory : MonoBehaviour
{
    [Header("History UI")]
    [SerializeField] private TMP_Text historyText;

    void Start()
    {
        RefreshList();
    }

    /// <summary>
    /// One line per transfer in the server's order (newest first); a failure is logged and leaves
    /// the list as it was.
    /// </summary>
    public void RefreshList()
    {
        ApiService.Instance.Get(ApiConfig.Url("/api/transfer-requests"), (responseJson) =>
        {
            try
            {
                TransferHistoryResponse response = JsonUtility.FromJson<TransferHistoryResponse>(responseJson);
                if (!response.success || response.data == null)
                {
                    ProductionLogger.LogWarning("Failed to fetch transfer history: Invalid response");
                    return;
                }

                List<string> lines = new List<string>();
                foreach (TransferHistoryItem transfer in response.data)
                {
                    // created_at is ISO 8601; shown as local date and time
                    string date = DateTime.TryParse(transfer.created_at, out DateTime created)
                        ? created.ToString("yyyy-MM-dd HH:mm") : transfer.created_at;
                    lines.Add($"{transfer.from_user_id} -> {transfer.to_user_id}  {transfer.amount:F2}  {transfer.status}  {date}");
                }
                historyText.text = lines.Count > 0 ? string.Join("\n", lines) : "No transfers yet";
            }
            catch (Exception e)
            {
                ProductionLogger.LogError($"Error parsing transfer history: {e.Message}");
            }
        }, (error) =>
        {
            ProductionLogger.LogWarning($"Failed to fetch transfer history: {error}");
        }, true);
    }
}
