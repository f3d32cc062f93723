using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Models;

public class CenterSpriteReel : MonoBehaviour
{
    [Header("Sprites Array - Set from UI Inspector")]
    public List<Sprite> sprites = new List<Sprite>();

    [Header("Reel Image")]
    public Image centerImage; // Drag Image component here from UI

    [Header("Z-Axis Rotation Image")]
    public Image rotationImage; // Drag Image component here for Z-axis rotation

    [Header("Default Animation Settings")]
    [Tooltip("Default number of repeats for RestartSpin()")]
    public int defaultRepeats = 3;
    [Tooltip("Default duration in seconds for RestartSpin()")]
    public float defaultDuration = 2f;

    private Image imageComponent;
    private RectTransform rotationRectTransform;
    /// <summary>
    /// Holds the clamped stop index while a spin runs; -1 when idle.
    /// </summary>
    private int targetStopIndex = -1; // -1 means not set
    private float currentZRotation = 0f;
    private bool isAnimating = false;
    private Coroutine rotationCoroutine = null;

    void Awake()
    {
        // Use the assigned centerImage if available, otherwise fallback to GetComponent
        if (centerImage != null)
        {
            imageComponent = centerImage;
        }
        else
        {
            imageComponent = GetComponent<Image>();
        }

        if (imageComponent == null)
        {
            Debug.LogError("CenterSpriteReel: Image component not found!");
        }

        // Cache RectTransform for Z-axis rotation
        if (rotationImage != null)
        {
            rotationRectTransform = rotationImage.GetComponent<RectTransform>();
            if (rotationRectTransform == null)
            {
                Debug.LogError("CenterSpriteReel: RotationImage does not have a RectTransform component!");
            }
        }
        else
        {
            Debug.LogWarning("CenterSpriteReel: RotationImage not assigned. Z-axis rotation will not work.");
        }
    }


    /// <summary>
    /// Calculates Z rotation value based on target index.
    /// </summary>
    float GetZRotationValue(int n)
    {

        // Mirrors the index so that it runs the other way round the wheel: 0 stays 0, 1 becomes 9,
        // 9 becomes 1.
        n = (10 - n) % 10;
        // Calculate angle: -5 - 35*n - 5*floor((n+2)/4)
        float angle = -5f - 35f * n - 5f * Mathf.Floor((n + 2f) / 4f);

        // Normalize to 0-360 range
        angle = angle % 360f;
        if (angle < 0)
        {
            angle += 360f;
        }

        return angle;
    }

    /// <summary>
    /// Stop animation at specified index
    /// </summary>
    /// <param name="targetIndex">Index of the sprite to stop at (0-9)</param>
    public void StopAtIndex(int targetIndex, string targetImage)
    {
        if (sprites == null || sprites.Count == 0)
        {
            Debug.LogError("CenterSpriteReel: Sprites list is empty! Cannot stop at index.");
            return;
        }

        // Clamp targetIndex to valid range
        targetStopIndex = Mathf.Clamp(targetIndex, 0, sprites.Count - 1);

        // Start a new animation with stop behavior
        int repeats = 3;
        // Fixed at 7 seconds; defaultRepeats and defaultDuration are not used by this path.
        float duration = 7f;

        // Stop any existing animation
        StopAllCoroutines();

        isAnimating = true;
        StartCoroutine(PlayRoutineWithStop(sprites.ToArray(), repeats, duration, targetStopIndex, targetImage));
    }

    /// <summary>
    /// Animate Z rotation continuously throughout the spin
    /// </summary>
    private IEnumerator RotationCoroutine(float spinningTime, float totalZRotations, float targetZRotation, float smoothRotationTime, float totalDuration)
    {
        float startTime = Time.time;
        // Calculate rotation speed to complete totalZRotations during spinningTime
        float rotationSpeed = (totalZRotations * 360f) / spinningTime;

        // Continuous rotation during spinning phase
        while (Time.time - startTime < spinningTime)
        {
            currentZRotation -= rotationSpeed * Time.deltaTime; // Negative for clockwise (right to left)

            // Apply continuous Z-axis rotation
            if (rotationRectTransform != null)
            {
                rotationRectTransform.localRotation = Quaternion.Euler(0, 0, currentZRotation);
            }

            yield return null;
        }

        // Smooth transition to target rotation during final 0.5 seconds
        float currentNormalized = currentZRotation % 360f;
        if (currentNormalized < 0)
        {
            currentNormalized += 360f;
        }

        // Calculate shortest rotation path to target (for final 0.5s transition)
        float rotationDifference = Mathf.DeltaAngle(currentNormalized, targetZRotation);

        // Remaining time for smooth transition
        float remainingTime = totalDuration - (Time.time - startTime);
        // If the spin loop overran, the transition is shortened to the time that is left, and it
        // is skipped when that time is tiny.
        float transitionTime = Mathf.Min(remainingTime, smoothRotationTime);

        if (transitionTime > 0.01f && Mathf.Abs(rotationDifference) > 0.1f)
        {
            // The speed is constant, so the angle reaches the target only roughly; the main
            // routine snaps it exactly at the end.
            float transitionSpeed = rotationDifference / transitionTime;
            float transitionStartTime = Time.time;

            // Smoothly transition to target rotation during final 0.5s
            while ((Time.time - transitionStartTime) < transitionTime && (Time.time - startTime) < totalDuration)
            {
                currentZRotation += transitionSpeed * Time.deltaTime;

                // Apply smooth Z-axis rotation
                if (rotationRectTransform != null)
                {
                    rotationRectTransform.localRotation = Quaternion.Euler(0, 0, currentZRotation);
                }

                yield return null;
            }
        }
    }

    IEnumerator PlayRoutineWithStop(Sprite[] frames, int repeats, float totalDuration, int stopAtIndex, string targetImage)
    {
        if (frames == null || frames.Length == 0 || stopAtIndex < 0 || stopAtIndex >= frames.Length)
        {
            Debug.LogError("CenterSpriteReel: Invalid parameters for PlayRoutineWithStop");
            isAnimating = false;
            yield break;
        }

        // Calculate target Z rotation for the stop index
        float targetZRotation = GetZRotationValue(stopAtIndex);

        // Reserve last 0.5 seconds for smooth Z-rotation to target, exclude from spinning phase
        float smoothRotationTime = 0.5f; // Last 0.5 seconds for final Z-axis rotation
        float spinningTime = totalDuration - smoothRotationTime; // Time for sprite cycling (excluding last 0.5s)

        // Calculate sprite cycling time per frame (only during spinning phase, excluding last 0.5s)
        int totalFrames = frames.Length * repeats;
        // Ten sprites times 3 repeats gives 30 frames, so each frame lasts 6.5/30, which is about
        // 0.217 seconds.
        float frameTime = spinningTime / totalFrames;

        // Calculate Z rotation during spinning phase (5 complete rotations)
        // Reserve final 0.5s for smooth transition to target
        float totalZRotations = 5.0f;

        // Start coroutine for continuous Z-axis rotation (5 rotations during spinning phase only)
        float startTime = Time.time;
        float elapsedTime = 0f; // Initialize elapsedTime

        if (rotationRectTransform != null)
        {
            rotationCoroutine = StartCoroutine(RotationCoroutine(
                spinningTime,        // Time to spin before transition
                totalZRotations,      // Total Z rotations during spinning
                targetZRotation,      // Target Z rotation
                smoothRotationTime,   // Last 0.5s for smooth transition
                totalDuration        // Total duration
            ));
        }

        // Cycle sprites during spinning phase only (not during last 0.5s)
        int framesPlayed = 0;
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            for (int i = 0; i < frames.Length; i++)
            {
                // Check if we've finished the spinning phase
                elapsedTime = Time.time - startTime;
                if (elapsedTime >= spinningTime)
                {
                    // Exit sprite cycling early, let the final phase handle the last 0.5s
                    break;
                }

                if (imageComponent != null && frames[i] != null)
                {
                    imageComponent.sprite = frames[i];
                }
                framesPlayed++;

                // Only wait for full frame time if we have enough time remaining
                float remainingSpinTime = spinningTime - elapsedTime;
                // The last wait is trimmed so that sprite cycling does not run into the final
                // half-second.
                float waitTime = Mathf.Min(frameTime, remainingSpinTime);
                if (waitTime <= 0)
                {
                    break;
                }
                yield return new WaitForSeconds(waitTime);
            }

            // Check if spinning phase is complete after each repeat
            elapsedTime = Time.time - startTime;
            if (elapsedTime >= spinningTime)
            {
                break;
            }
        }

        // During final 0.5 seconds, stop sprite cycling and maintain current sprite
        // Only Z-axis rotation continues (handled by RotationCoroutine)
        while ((Time.time - startTime) < totalDuration)
        {
            yield return null;
        }

        // Ensure we end exactly at target position and sprite
        // Create dictionary to map image strings to indices (0=joker, 4=star, 8=diamond, 16=heart)
        Dictionary<string, int> imageToIndexMap = new Dictionary<string, int>
        {
            { "joker", 0 },
            { "star", 4 },
            { "diamond", 8 },
            { "heart", 16 }
        };

        // Check if targetImage string exists in dictionary, then get index
        if (imageComponent != null && !string.IsNullOrEmpty(targetImage) && imageToIndexMap.ContainsKey(targetImage))
        {
            int spriteIndex = imageToIndexMap[targetImage];
            // Index 16 needs at least 17 sprites; with fewer the lookup is skipped.
            if (spriteIndex >= 0 && spriteIndex < frames.Length && frames[spriteIndex] != null)
            {
                imageComponent.sprite = frames[spriteIndex];
            }
        }

        if (rotationRectTransform != null)
        {
            // Snapping here fixes any frame-step error left by the transition and sets where the
            // next spin starts.
            currentZRotation = targetZRotation;
            rotationRectTransform.localRotation = Quaternion.Euler(0, 0, targetZRotation);
        }

        // Reset state
        isAnimating = false;
        targetStopIndex = -1;
    }



}
