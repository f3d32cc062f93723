using UnityEngine;

/// <summary>
/// Production-ready logging utility that can be disabled for release builds
/// Replaces Debug.Log calls to remove debugging overhead in production
/// </summary>
public static class ProductionLogger
{
    private const bool ENABLE_ERROR = true;
    private const bool ENABLE_WARNING = true;
    private const bool ENABLE_IMPORTANT = true;
    private const bool ENABLE_DEBUG = true;
    private const bool ENABLE_VERBOSE = true;
    
    /// <summary>
    /// Log error messages (always enabled for critical debugging)
    /// </summary>
    public static void LogError(string message)
    {
        // The bracketed prefix allows filtering by level in plain-text logs, where Unity's own log
        // type is not shown.
        Debug.LogError($"[ERROR] {message}");
    }
    
    public static void LogError(string message, UnityEngine.Object context)
    {
        Debug.LogError($"[ERROR] {message}", context);
    }
    
    /// <summary>
    /// Log warning messages
    /// </summary>
    public static void LogWarning(string message)
    {
        Debug.LogWarning($"[WARNING] {message}");
    }
    
    public static void LogWarning(string message, UnityEngine.Object context)
    {
        Debug.LogWarning($"[WARNING] {message}", context);
    }
    
    /// <summary>
    /// Log important game events (session changes, connections)
    /// </summary>
    public static void LogImportant(string message)
    {
        // Uses Debug.Log, so these entries appear as plain info messages and are kept in player
        // builds.
        Debug.Log($"[IMPORTANT] {message}");
    }
    
    public static void LogImportant(string message, UnityEngine.Object context)
    {
        Debug.Log($"[IMPORTANT] {message}", context);
    }
    
    /// <summary>
    /// Log debug information (disable in production)
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void LogDebug(string message)
    {
        Debug.Log($"[DEBUG] {message}");
    }
    
    /// <summary>
    /// Conditional removes every call site, including argument evaluation such as string
    /// interpolation, from builds without UNITY_EDITOR. The same applies to LogDebug, LogVerbose
    /// and LogAPI.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void LogDebug(string message, UnityEngine.Object context)
    {
        Debug.Log($"[DEBUG] {message}", context);
    }
    
    /// <summary>
    /// Log verbose information (disabled in production)
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void LogVerbose(string message)
    {
        Debug.Log($"[VERBOSE] {message}");
    }
    
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void LogVerbose(string message, UnityEngine.Object context)
    {
        Debug.Log($"[VERBOSE] {message}", context);
    }
    
    /// <summary>
    /// Log API requests and responses (disabled in production)
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void LogAPI(string endpoint, string response)
    {
        // The whole response body is logged on the line after the endpoint.
        Debug.Log($"[API] {endpoint}\n{response}");
    }
    
    /// <summary>
    /// Log performance metrics
    /// </summary>
    public static void LogPerformance(string metric, float value)
    {
        // The value is formatted in the current culture, so the decimal separator can differ
        // between devices.
        Debug.Log($"[PERF] {metric}: {value}");
    }
    
    /// <summary>
    /// Log exception with stack trace
    /// </summary>
    public static void LogException(System.Exception ex)
    {
        // Unlike the other methods, this adds no prefix and keeps the exception's own stack trace.
        Debug.LogException(ex);
    }
    
    /// <summary>
    /// Reserved for toggling logging; currently has no effect
    /// </summary>
    public static void SetLoggingEnabled(bool enabled)
    {
    }
    
    /// <summary>
    /// Log device and system information
    /// </summary>
    public static void LogSystemInfo()
    {
        // Writes four separate entries; systemMemorySize is reported in megabytes.
        LogImportant($"Device: {SystemInfo.deviceModel}");
        LogImportant($"OS: {SystemInfo.operatingSystem}");
        LogImportant($"RAM: {SystemInfo.systemMemorySize} MB");
        LogImportant($"GPU: {SystemInfo.graphicsDeviceName}");
    }
}
