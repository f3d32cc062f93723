using System;

namespace Models
{
    /// <summary>
    /// GET /api/transfer-requests response; field names are the server's JSON keys.
    /// </summary>
    [Serializable]
    public class TransferHistoryResponse
    {
        public bool success;
        public TransferHistoryItem[] data;
    }

    [Serializable]
    public class TransferHistoryItem
    {
        public string transaction_id;
        public string from_user_id;
        public string to_user_id;
        public float amount;
        public string description;
        public string status;
        public string created_at;
    }
}
