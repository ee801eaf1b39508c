/*
 * Shows frame time and frame rate on this object's TextMeshPro text, refreshed every
 * updateInterval seconds from the single latest frame rather than an average, and tints the text
 * by frame rate.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    public float updateInterval = 0.25f;
    public Color high,
        medium,
        low;

    TextMeshProUGUI text;
    float currentFPS;

    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();

        StartCoroutine(UpdateReadings());
    }

    private IEnumerator UpdateReadings()
    {
        while (true)
        {
            currentFPS = 1 / Time.unscaledDeltaTime;

            text.text = string.Format(
                "{0:F1}ms\n{1:F0}FPS",
                Time.unscaledDeltaTime * 1000,
                (int)currentFPS
            );

            // Above 55 FPS uses high, above 25 medium, otherwise low; e.g. a 0.02 s frame shows
            // 20.0ms and 50FPS in the medium colour.
            text.color = currentFPS > 55 ? high
                : currentFPS > 25 ? medium
                : low;

            yield return new WaitForSeconds(updateInterval);
        }
    }
}
