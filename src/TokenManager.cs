/*
 * Stores the login token in PlayerPrefs under one key and saves to disk on every change;
 * IsLoggedIn is true whenever a non-empty string is stored.
 */
using UnityEngine;

/// <summary>
/// Simple token manager for JWT persistence using PlayerPrefs
/// </summary>
public static class TokenManager
{
    private const string TOKEN_KEY = "UserAccessToken";
    
    public static void SaveToken(string token)
    {
        PlayerPrefs.SetString(TOKEN_KEY, token);
        PlayerPrefs.Save();
    }
    
    public static string GetToken()
    {
        return PlayerPrefs.GetString(TOKEN_KEY, "");
    }
    
    public static bool IsLoggedIn()
    {
        return !string.IsNullOrEmpty(GetToken());
    }
    
    public static void ClearToken()
    {
        // Deleting the key makes later GetToken calls fall back to the empty default.
        PlayerPrefs.DeleteKey(TOKEN_KEY);
        PlayerPrefs.Save();
    }
}
