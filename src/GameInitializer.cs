using UnityEngine;
using Models;

/// <summary>
/// GameInitializer - Automatically applies all optimizations when the game starts
/// Add this script to any GameObject in your first scene to enable runtime optimizations
/// </summary>
public class GameInitializer : MonoBehaviour
{
    void Awake()
    {
        // Apply optimizations immediately when game starts
        InitializeOptimizations();
        
        // Make this object persistent across scenes
        DontDestroyOnLoad(gameObject);
    }
    
    /// <summary>
    /// Initializes all game optimizations
    /// </summary>
    private void InitializeOptimizations()
    {
        ProductionLogger.LogImportant("=== GAME OPTIMIZATION STARTUP ===");
        
        // Log system information for debugging
        ProductionLogger.LogSystemInfo();
        
        // Apply mobile and graphics optimizations
        PerformanceOptimizer.OptimizeForMobile();
        PerformanceOptimizer.OptimizeGraphics();
        PerformanceOptimizer.OptimizeMemory();
        
        // Optimize UI components for better performance
        UIOptimizationHelper.OptimizeUIRaycasts();
        UIOptimizationHelper.OptimizeTextRaycasts();
        
        // Initialize audio pool stats
        AudioSourcePool.Instance.LogPoolStats();
        
        ProductionLogger.LogImportant("=== OPTIMIZATION COMPLETE ===");
    }
}
