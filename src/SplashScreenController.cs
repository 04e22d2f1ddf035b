/*
 * The splash screen shown while the apps are installed and the windows restored: a loading text,
 * a version text and a progress text in percent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

public class SplashScreenController : MonoBehaviour
{
    public TextMeshProUGUI loadingText;
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI progressText;

    public AppInstallationStates appInstallationStates;

    private InitHttp initHttp;

    /// <summary>
    /// Shows the state's name split into words; for the install and update states the current app's
    /// name is appended with its first letter raised, so Installing with currentApp "notes" shows
    /// "Installing Notes".
    /// </summary>
    public void HandleOnAppInstallationStatesChanged(AppInstallationStates state)
    {
        appInstallationStates = state;

        string text = SplitWords(state.ToString());
        if (state == AppInstallationStates.Installing || state == AppInstallationStates.Installed || state == AppInstallationStates.Updating || state == AppInstallationStates.Updated)
        {
            // Found lazily and kept; while none exists the search repeats on each call.
            if (initHttp == null)
            {
                initHttp = FindFirstObjectByType<InitHttp>();
            }

            if (initHttp != null && !string.IsNullOrEmpty(initHttp.currentApp))
            {
                text = $"{text} {initHttp.currentApp.UppercaseFirst()}";
            }
        }

        UpdateLoadingText(text);
    }

    public void UpdateLoadingText(string text)
    {
        loadingText.text = text;
    }

    public void UpdateVersionText(string text)
    {
        versionText.text = text;
    }

    public void UpdateProgress(float progress)
    {
        // Clamped to 0–100 and rounded, so 42.6 shows 43% and 150 shows 100%.
        progressText.text = $"{Mathf.RoundToInt(Mathf.Clamp(progress, 0f, 100f))}%";
    }

    public void ResetSplashScreen()
    {
        UpdateLoadingText("");
        UpdateVersionText("");
        UpdateProgress(0f);
    }

    /// <summary>
    /// Walks the titles over titles.Count * secondsPerTitle seconds, reporting each frame the
    /// fraction of the whole and the current title, and ends with (1, last title).
    /// </summary>
    public IEnumerator TrackLoadingProgress(List<string> titles, float secondsPerTitle, Action<float, string> onProgress)
    {
        // Null or empty titles report (1, "") immediately.
        if (titles == null || titles.Count == 0)
        {
            onProgress?.Invoke(1f, "");
            yield break;
        }

        // If secondsPerTitle is 0 or less the loop never runs and only the final report is made.
        float duration = titles.Count * secondsPerTitle;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            float fraction = elapsed / duration;
            // Three titles over 6 s at elapsed 2.5 s give fraction 0.4167 and index floor(1.25) =
            // 1; Min caps the index at the last title.
            int index = Math.Min(Mathf.FloorToInt(fraction * titles.Count), titles.Count - 1);
            onProgress?.Invoke(fraction, titles[index]);

            yield return null;
            // Elapsed grows after the yield, so the first report, on the starting frame, is
            // fraction 0.
            elapsed += Time.deltaTime;
        }

        onProgress?.Invoke(1f, titles[titles.Count - 1]);
    }

    /// <summary>
    /// A space goes before each uppercase letter after the first, so "AbcDef" becomes "Abc Def" and
    /// an all-caps "ABC" becomes "A B C".
    /// </summary>
    private static string SplitWords(string name)
    {
        StringBuilder words = new StringBuilder();
        for (int i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]))
            {
                words.Append(' ');
            }
            words.Append(name[i]);
        }
        return words.ToString();
    }
}
