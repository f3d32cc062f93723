using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Spins the roulette wheel and ball and stops the wheel with the winning pocket at the top
/// </summary>
public class RouletteeScript : MonoBehaviour
{
    [Header("Wheel")]
    [Tooltip("Wheel image; at Z angle 0 pocket 0 is at the top")]
    public RectTransform wheel;

    [Header("Ball (optional)")]
    [Tooltip("Ball holder turning around the wheel centre; at Z angle 0 the ball is at the top")]
    public RectTransform ball;

    [Header("Spin Settings")]
    [Tooltip("Full turns of the wheel before it stops")]
    public int wheelTurns = 5;
    [Tooltip("Full turns of the ball, the other way round")]
    public int ballTurns = 8;

    /// <summary>
    /// American wheel order. A pocket's place here times 360/38 is the wheel's Z angle that brings
    /// it to the top.
    /// </summary>
    private static readonly string[] pocketOrder =
    {
        "0", "28", "9", "26", "30", "11", "7", "20", "32", "17", "5", "22", "34", "15", "3", "24", "36", "13", "1",
        "00", "27", "10", "25", "29", "12", "8", "19", "31", "18", "6", "21", "33", "16", "4", "23", "35", "14", "2"
    };

    private float wheelAngle = 0f;
    private float ballAngle = 0f;

    /// <summary>
    /// Spins for GameConstants.ROULETTE_SPIN_DURATION seconds; onNearEnd runs about a second before
    /// the stop, onComplete at the stop. A number not on the wheel spins nothing and completes at once.
    /// </summary>
    public void StartCombinedAnimation(string winningNumber, Action onComplete, Action onNearEnd)
    {
        int pocket = Array.IndexOf(pocketOrder, winningNumber);
        if (pocket < 0)
        {
            Debug.LogWarning($"RouletteeScript: {winningNumber} is not on the wheel. Nothing to spin.");
            onComplete?.Invoke();
            return;
        }

        // Stop any existing spin
        StopAllCoroutines();
        StartCoroutine(SpinRoutine(pocket * 360f / GameConstants.ROULETTE_NUMBER_COUNT, onComplete, onNearEnd));
    }

    IEnumerator SpinRoutine(float targetAngle, Action onComplete, Action onNearEnd)
    {
        float duration = GameConstants.ROULETTE_SPIN_DURATION;

        // The wheel turns forward to the target plus full turns; the ball turns back to 0 plus full turns
        float wheelFrom = wheelAngle;
        float wheelTravel = wheelTurns * 360f + Normalize(targetAngle - wheelFrom);
        float ballFrom = ballAngle;
        float ballTravel = -(ballTurns * 360f + Normalize(ballFrom));

        float startTime = Time.time;
        bool nearEndCalled = false;
        while (true)
        {
            float elapsed = Time.time - startTime;
            float t = Mathf.Clamp01(elapsed / duration);
            // Ease out: fast at first, slowing down to the stop
            float eased = 1f - (1f - t) * (1f - t) * (1f - t);
            SetAngles(wheelFrom + wheelTravel * eased, ballFrom + ballTravel * eased);

            if (!nearEndCalled && elapsed >= duration - 1f)
            {
                nearEndCalled = true;
                onNearEnd?.Invoke();
            }

            if (t >= 1f)
                break;
            yield return null;
        }

        // Snap exactly to the winning pocket and the ball to the top
        SetAngles(targetAngle, 0f);
        onComplete?.Invoke();
    }

    void SetAngles(float wheelZ, float ballZ)
    {
        wheelAngle = wheelZ;
        ballAngle = ballZ;
        if (wheel != null)
            wheel.localRotation = Quaternion.Euler(0, 0, wheelZ);
        if (ball != null)
            ball.localRotation = Quaternion.Euler(0, 0, ballZ);
    }

    // Angle in 0-360
    static float Normalize(float angle)
    {
        angle %= 360f;
        return angle < 0 ? angle + 360f : angle;
    }
}
