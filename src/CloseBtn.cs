using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CloseBtn : MonoBehaviour
{
    [Header("Assign Button")]
    public Button btn;                   // Button

    [Header("Images to Change")]
    public Image buttonImage;            // Main button background
    public Image symbolImage;            // X icon

    [Header("Glow Sprites")]
    public Sprite buttonGlowSprite;      // Glow for button background
    public Sprite symbolGlowSprite;      // Glow for X icon

    [Header("Settings")]
    public float glowDuration = 0.5f;

    /// <summary>
    /// Shared by the click and Esc paths so the glow-then-quit sequence starts once per instance.
    /// </summary>
    private bool isClosing = false;

    void Start()
    {
        if (btn != null)
            btn.onClick.AddListener(OnCloseClicked);
    }

    /// <summary>
    /// Handle ESC key press globally
    /// </summary>
    private void OnGUI()
    {
        // Only KeyDown is matched, so holding Esc or the later KeyUp does not trigger the close
        // again.
        Event e = Event.current;
        // Check for ESC key specifically looking for KeyDown event
        if (e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape && !isClosing)
        {
            // Use the event to prevent it from propagating further (e.g. to input fields)
            e.Use(); 
            OnCloseClicked();
        }
    }

    public void OnCloseClicked()
    {
        // Clicks or Esc presses during the glow delay return here, so only one CloseAfterDelay
        // coroutine is ever started.
        if (isClosing) return;
        isClosing = true;

        // 1) Change images to glow state
        if (buttonImage != null && buttonGlowSprite != null)
            buttonImage.sprite = buttonGlowSprite;

        if (symbolImage != null && symbolGlowSprite != null)
            symbolImage.sprite = symbolGlowSprite;

        // 2) Wait for glow → close app
        StartCoroutine(CloseAfterDelay());
    }

    private IEnumerator CloseAfterDelay()
    {
        // WaitForSeconds runs on scaled time, so with Time.timeScale at 0 the quit never arrives.
        yield return new WaitForSeconds(glowDuration);
        CloseApp();
    }

    public void CloseApp()
    {
        Debug.Log("Closing application...");
        // Application.Quit is ignored in the Editor.
        Application.Quit();
    }

    private void OnDestroy()
    {
        if (btn != null)
            btn.onClick.RemoveListener(OnCloseClicked);
    }
}
