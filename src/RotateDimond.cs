using UnityEngine;
using UnityEngine.UI;

public class RotateDimond : MonoBehaviour
{
    [Header("Shine Images (Children of Diamond)")]
    public Image shine1;
    public Image shine2;
    public Image shine3;
    
    [Header("Flash Settings")]
    [Tooltip("Time each shine stays ON")]
    public float flashDelay = 0.15f;
    public bool playOnStart = true;

    /// <summary>
    /// Cycles 0, 1, 2 and selects which shine shows next.
    /// </summary>
    private int currentIndex = 0;
    private float timer = 0f;
    private bool play;

    void Start()
    {
        play = playOnStart;
        TurnAllOff();
    }

    void Update()
    {
        // If we are not running, do nothing
        if (!play) return;

        timer += Time.deltaTime;

        // The timer is reset to zero rather than reduced by flashDelay, so any overshoot is
        // dropped. A flashDelay of zero or less flashes on every frame.
        if (timer >= flashDelay) 
        {
            timer = 0f;
            FlashNext();
        }
    }

    void FlashNext()
    {
        // 1. First, clear any shine currently showing
        TurnAllOff();

        // 2. Decide which shine to show right now
        if (currentIndex == 0) shine1.enabled = true;
        else if (currentIndex == 1) shine2.enabled = true;
        else if (currentIndex == 2) shine3.enabled = true;

        // 3. Move to next index for the next loop
        currentIndex++;
        if (currentIndex > 2) currentIndex = 0; // Loop 0 -> 1 -> 2 -> 0
    }

    void TurnAllOff()
    {
        if (shine1) shine1.enabled = false;
        if (shine2) shine2.enabled = false;
        if (shine3) shine3.enabled = false;
    }

    public void StartShine()
    {
        // Resumes from the current index and the current timer value; nothing is reset.
        play = true;
    }

    public void StopShine()
    {
        play = false;
        TurnAllOff(); // Clear screen so no shine is left
    }
}
