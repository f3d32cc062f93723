using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Flashes a button's Image between two sprites on a coroutine of a host behaviour
/// Used for the Take, Bet OK and Re-apply buttons and the winning number button
/// </summary>
public static class ButtonSpriteFlasher
{
    private class FlashState
    {
        public MonoBehaviour host;
        public Coroutine coroutine;
        public Sprite originalSprite; // The sprite the button had before any flash
    }

    // One running flash per button
    private static readonly Dictionary<Button, FlashState> flashes = new Dictionary<Button, FlashState>();

    /// <summary>
    /// Alternates the button's own sprite and glowSprite every interval seconds. cycles -1 flashes
    /// until StopFlash; N stops after N on/off cycles and puts the own sprite back.
    /// </summary>
    public static void StartFlash(Button button, Sprite glowSprite, MonoBehaviour host, float interval, int cycles = -1)
    {
        Begin(button, glowSprite, null, true, host, interval, cycles);
    }

    /// <summary>
    /// Same as StartFlash, alternating sprites a and b instead of the own sprite and a glow.
    /// </summary>
    public static void StartFlashBetween(Button button, Sprite a, Sprite b, MonoBehaviour host, float interval, int cycles)
    {
        Begin(button, a, b, false, host, interval, cycles);
    }

    /// <summary>
    /// Stops a running flash and puts back the sprite from before it; a button that isn't flashing
    /// is left alone.
    /// </summary>
    public static void StopFlash(Button button)
    {
        if (button == null || !flashes.TryGetValue(button, out FlashState state))
            return;

        flashes.Remove(button);
        if (state.host != null && state.coroutine != null)
        {
            state.host.StopCoroutine(state.coroutine);
        }

        Image img = button.GetComponent<Image>();
        if (img != null)
        {
            img.sprite = state.originalSprite;
        }
    }

    public static bool IsFlashing(Button button)
    {
        return button != null && flashes.ContainsKey(button);
    }

    private static void Begin(Button button, Sprite first, Sprite second, bool secondIsOwn, MonoBehaviour host, float interval, int cycles)
    {
        if (button == null || host == null)
            return;

        Image img = button.GetComponent<Image>();
        if (img == null)
            return;

        // A second start replaces the first but keeps the sprite saved by the first, so a stop
        // always restores the look from before any flash.
        Sprite original = flashes.TryGetValue(button, out FlashState running) ? running.originalSprite : img.sprite;
        StopFlash(button);

        FlashState state = new FlashState { host = host, originalSprite = original };
        flashes[button] = state;
        state.coroutine = host.StartCoroutine(FlashRoutine(button, img, first, secondIsOwn ? original : second, interval, cycles, original));
    }

    private static IEnumerator FlashRoutine(Button button, Image img, Sprite first, Sprite second, float interval, int cycles, Sprite original)
    {
        WaitForSeconds wait = new WaitForSeconds(interval);
        for (int i = 0; cycles < 0 || i < cycles; i++)
        {
            img.sprite = first;
            yield return wait;
            img.sprite = second;
            yield return wait;
        }

        // Finished by its cycle count (a replaced or stopped flash never gets here)
        img.sprite = original;
        flashes.Remove(button);
    }
}
