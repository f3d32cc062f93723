using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helper class to disable raycast targets on non-interactive UI elements for performance
/// </summary>
public static class UIOptimizationHelper
{
    /// <summary>
    /// Disable raycast targets on graphics that don't need user interaction
    /// This improves performance by reducing the number of raycast checks
    /// </summary>
    public static void OptimizeUIRaycasts()
    {
        // Find all Image components and disable raycast on non-interactive elements
        Image[] images = UnityEngine.Object.FindObjectsOfType<Image>();
        
        foreach (Image img in images)
        {
            // Skips entries destroyed after the search.
            if (img == null) continue;
            
            // Keep Button images, but disable for decorative ones
            bool isButton = img.GetComponent<Button>() != null;
            bool isToggle = img.GetComponent<Toggle>() != null;
            bool isSlider = img.GetComponent<Slider>() != null;
            bool isScrollView = img.GetComponent<ScrollRect>() != null;
            // Images on layout groups keep raycasts, so they still catch clicks in scroll areas.
            bool hasLayoutGroup = img.GetComponent<LayoutGroup>() != null;
            
            // If it's not an interactive element, disable its raycast target
            if (!isButton && !isToggle && !isSlider && !isScrollView && !hasLayoutGroup)
            {
                img.raycastTarget = false;
            }
        }
    }
    
    /// <summary>
    /// Disable raycast targets on legacy Text components (decorative elements)
    /// </summary>
    public static void OptimizeTextRaycasts()
    {
        // Every legacy Text loses raycasts, including clickable text without its own Graphic;
        // TextMeshPro text is not touched.
        Text[] texts = UnityEngine.Object.FindObjectsOfType<Text>();
        foreach (Text txt in texts)
        {
            if (txt != null)
            {
                txt.raycastTarget = false;
            }
        }
    }
}
