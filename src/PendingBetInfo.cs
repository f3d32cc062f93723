using UnityEngine;

/// <summary>
/// Serializable class holding the data of a pending bet
/// </summary>
[System.Serializable]
public class PendingBetInfo
{
    /// <summary>
    /// Grid position of the bet cell; amount is the stake for that cell.
    /// </summary>
    public int row;
    public int col;
    public string betType;
    public string numbers;
    public float amount;
}
