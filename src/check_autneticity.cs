/*
 * Blinks an assigned Image by toggling its enabled flag every blinkInterval seconds, starting
 * hidden, from Start until the component is destroyed; if no image is assigned it only logs an
 * error.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class check_autneticity : MonoBehaviour
{
    [Header("Blinking Image")]
    [SerializeField] private Image blinkingImage;

    [Header("Blink Settings")]
    [SerializeField] private float blinkInterval = 1f; // seconds

    void Start()
    {
        if (blinkingImage != null)
        {
            StartCoroutine(BlinkImage());
        }
        else
        {
            Debug.LogError("Blinking Image is not assigned!");
        }
    }

    IEnumerator BlinkImage()
    {
        while (true)
        {
            blinkingImage.enabled = false;
            // With the default 1 s interval, one full off-and-on cycle takes 2 s.
            yield return new WaitForSeconds(blinkInterval);

            blinkingImage.enabled = true;
            yield return new WaitForSeconds(blinkInterval);
        }
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }
}
