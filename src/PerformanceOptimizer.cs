using UnityEngine;

/// <summary>
/// Utility class for performance optimizations in Unity
/// </summary>
public static class PerformanceOptimizer
{
    /// <summary>
    /// Apply all performance optimizations at startup
    /// </summary>
    public static void OptimizeForMobile()
    {
        // 1. Set physics timestep
        Time.fixedDeltaTime = 0.02f; // 50 Hz
        
        // 2. Unload unused assets (free memory)
        Resources.UnloadUnusedAssets();
        // A full collection pauses the game, so this belongs at startup rather than during play.
        System.GC.Collect();
        
        ProductionLogger.LogImportant("Performance optimizations applied!");
    }
    
    /// <summary>
    /// Optimize graphics settings
    /// </summary>
    public static void OptimizeGraphics()
    {
        // Graphics optimizations for mobile
        QualitySettings.shadowDistance = 50f; // Reduce shadow distance
        
        // Reduce light count warning
        Light[] lights = UnityEngine.Object.FindObjectsOfType<Light>();
        // Only a warning above two lights; nothing in the scene is changed.
        if (lights.Length > 2)
        {
            ProductionLogger.LogWarning($"Found {lights.Length} lights. Consider reducing for better performance.");
        }
        
        // Enable GPU instancing for better batching
        EnableGPUInstancing();
    }
    
    /// <summary>
    /// Enable GPU instancing for all materials
    /// </summary>
    private static void EnableGPUInstancing()
    {
        // FindObjectsOfType scans the whole scene, skips inactive objects, and costs more as the
        // renderer count grows.
        Renderer[] renderers = UnityEngine.Object.FindObjectsOfType<Renderer>();
        foreach (var renderer in renderers)
        {
            if (renderer == null) continue;
            
            foreach (var material in renderer.sharedMaterials)
            {
                // Matches any shader name that contains "Standard". Because sharedMaterials is
                // changed, every renderer using that material is affected.
                if (material != null && material.shader.name.Contains("Standard"))
                {
                    material.enableInstancing = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Optimize batching by grouping similar objects
    /// </summary>
    public static void OptimizeBatching()
    {
        // Unity automatically batches static objects
        // Mark UI elements that don't change as static
        // This happens in the Editor, not runtime
        ProductionLogger.LogDebug("Remember to mark static UI elements as [Static] in Inspector");
    }
    
    /// <summary>
    /// Visit the graphics of every canvas
    /// </summary>
    public static void CacheCanvasComponents()
    {
        UnityEngine.Canvas[] canvases = UnityEngine.Object.FindObjectsOfType<UnityEngine.Canvas>();
        foreach (var canvas in canvases)
        {
            if (canvas == null) continue;
            
            var graphics = canvas.GetComponentsInChildren<UnityEngine.UI.Graphic>(false); // false = only active ones
            foreach (var graphic in graphics)
            {
                // The property is read only for its side effect of looking up the graphic's
                // canvas; the value is discarded.
                _ = graphic.canvas;
            }
        }
    }
    
    /// <summary>
    /// Rendering quality settings
    /// </summary>
    public static void OptimizeMemory()
    {
        // With vSync off, Application.targetFrameRate caps the frame rate instead.
        QualitySettings.vSyncCount = 0; // Disable VSync for better frame rate
        
        // Reduce shadow resolution for mobile
        QualitySettings.shadowResolution = ShadowResolution.Low;
    }
}
