using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages chip selection for FunTarget game. Handles chip amounts: [1, 5, 10, 50, 100, 500, 1000, 5000]
/// </summary>
public class FunTargetChipSelector : MonoBehaviour
{
    /// <summary>
    /// The index of each amount in this array is what SelectChip, the chip buttons and the image
    /// and sprite arrays all line up on, so reordering it changes which button selects which value.
    /// </summary>
    [Header("Chip Configuration")]
    [Tooltip("Available chip amounts: 1, 5, 10, 50, 100, 500, 1000, 5000")]
    public float[] availableChips = { 1f, 5f, 10f, 50f, 100f, 500f, 1000f, 5000f };
    
    [Header("Chip Buttons")]
    [Tooltip("Chip selection buttons (assign in Unity Inspector)")]
    public Button[] chipButtons; // Array of 8 chip buttons
    
    [Header("Chip Images")]
    [Tooltip("Child Image components inside each chip button (assign in Unity Inspector)")]
    public Image[] chipImages; // Array of 8 Image components (children of COIN_01 to COIN_08)
    
    [Header("Chip Sprites")]
    [Tooltip("Selected sprites for each chip (selected state)")]
    public Sprite[] selectedChipSprites; // Sprites for when chip is selected (8 sprites)
    
    [Header("Betting Manager Reference")]
    [Tooltip("Reference to FunTargetBetManager")]
    public FunTargetBetManager betManager;
    
    private int selectedChipIndex = 0; // Index in availableChips array (not button index)
    /// <summary>
    /// Filled in Start from the images' inspector sprites, so the unselected look is whatever each
    /// image showed at startup.
    /// </summary>
    private Sprite[] originalSprites; // Store original sprites

    void Start()
    {
        // Auto-find BetManager if not assigned
        if (betManager == null)
        {
            betManager = FindObjectOfType<FunTargetBetManager>();
        }

        // Store original sprites from Image components
        if (chipImages != null)
        {
            // Captured before any selection runs, because UpdateChipVisuals overwrites the
            // selected image's sprite and the original would otherwise be lost.
            originalSprites = new Sprite[chipImages.Length];
            for (int i = 0; i < chipImages.Length; i++)
            {
                if (chipImages[i] != null)
                {
                    originalSprites[i] = chipImages[i].sprite;
                }
            }
        }

        // Listeners are wired before the default selection so the buttons are live from the first
        // frame.
        SetupChipButtons();
        
        // Select default chip amount (1, not 10)
        int defaultIndex = FindChipIndex(1f);
        // Falls back to the first chip when no amount of 1 is configured.
        if (defaultIndex < 0) defaultIndex = 0;
        
        // An empty chip array would make SelectChip log an invalid index, so no default is
        // selected then.
        if (availableChips.Length > 0)
        {
            // Passed as not a user click so the startup selection does not play the chip click
            // sound.
            SelectChip(defaultIndex, false);
        }
    }

    /// <summary>
    /// Set up button click listeners for each chip button.
    /// </summary>
    private void SetupChipButtons()
    {
        if (chipButtons == null || chipButtons.Length == 0)
        {
            Debug.LogWarning("Chip buttons not assigned!");
            return;
        }

        // Only buttons with a matching chip amount get a listener; extra buttons stay inert.
        for (int i = 0; i < chipButtons.Length && i < availableChips.Length; i++)
        {
            // A copy per iteration, so each lambda selects its own chip rather than the last value
            // of the loop variable.
            int chipIndex = i; // Capture for closure
            Button button = chipButtons[i];
            if (button != null)
            {
                // Clearing first keeps a repeated setup from stacking duplicate listeners on one
                // button.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => SelectChip(chipIndex, true));
            }
        }
    }

    /// <summary>
    /// Selects a chip by index (index in availableChips array).
    /// </summary>
    /// <param name="index">Index in availableChips array.</param>
    /// <param name="isUserClick">True when the chip was chosen by the player (plays click sound).</param>
    public void SelectChip(int index, bool isUserClick = true)
    {
        // The SelectChipN helpers pass -1 when their amount is missing from availableChips, which
        // is rejected here.
        if (index < 0 || index >= availableChips.Length)
        {
            Debug.LogError($"Invalid chip index: {index}");
            return;
        }

        selectedChipIndex = index;

        // Notify BetManager of chip selection
        if (betManager != null)
        {
            betManager.SelectChip(availableChips[index], isUserClick);
        }

        // Update visual selection
        UpdateChipVisuals();

    }

    /// <summary>
    /// Updates visual appearance of chips (highlights selected chip).
    /// </summary>
    private void UpdateChipVisuals()
    {
        if (chipImages == null)
        {
            return;
        }

        // Image i is treated as showing chip i, so chipImages must follow the order of
        // availableChips.
        for (int i = 0; i < chipImages.Length; i++)
        {
            if (chipImages[i] != null)
            {
                if (i == selectedChipIndex)
                {
                    // Use selected sprite
                    if (selectedChipSprites != null && i < selectedChipSprites.Length && selectedChipSprites[i] != null)
                    {
                        chipImages[i].sprite = selectedChipSprites[i];
                    }
                }
                else
                {
                    // Use original sprite
                    if (originalSprites != null && i < originalSprites.Length && originalSprites[i] != null)
                    {
                        chipImages[i].sprite = originalSprites[i];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Selects chip 1 (index 0).
    /// </summary>
    public void SelectChip1()
    {
        int index = FindChipIndex(1f);
        SelectChip(index, true);
    }

    /// <summary>
    /// Selects chip 5 (index 1).
    /// </summary>
    public void SelectChip5()
    {
        int index = FindChipIndex(5f);
        SelectChip(index, true);
    }

    /// <summary>
    /// Selects chip 10 (index 2).
    /// </summary>
    public void SelectChip10()
    {
        int index = FindChipIndex(10f);
        SelectChip(index, true);
    }

    /// <summary>
    /// Selects chip 50 (index 3).
    /// </summary>
    public void SelectChip50()
    {
        int index = FindChipIndex(50f);
        SelectChip(index, true);
    }

    /// <summary>
    /// Selects chip 100 (index 4).
    /// </summary>
    public void SelectChip100()
    {
        int index = FindChipIndex(100f);
        SelectChip(index, true);
    }

    /// <summary>
    /// Selects chip 500 (index 5).
    /// </summary>
    public void SelectChip500()
    {
        int index = FindChipIndex(500f);
        SelectChip(index, true);
    }

    /// <summary>
    /// Selects chip 1000 (index 6).
    /// </summary>
    public void SelectChip1000()
    {
        int index = FindChipIndex(1000f);
        SelectChip(index, true);
    }

    /// <summary>
    /// Selects chip 5000 (index 7).
    /// </summary>
    public void SelectChip5000()
    {
        int index = FindChipIndex(5000f);
        SelectChip(index, true);
    }

    /// <summary>
    /// Find index of chip amount in availableChips array.
    /// </summary>
    /// <param name="chipAmount">Chip amount to find.</param>
    /// <returns>Index in availableChips array, or -1 if not found.</returns>
    private int FindChipIndex(float chipAmount)
    {
        for (int i = 0; i < availableChips.Length; i++)
        {
            // Approximate comparison because the amounts are floats edited in the inspector.
            if (Mathf.Approximately(availableChips[i], chipAmount))
            {
                return i;
            }
        }
        return -1;
    }
}
