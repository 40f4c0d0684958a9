using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Utils
{
    public static string FirstCharToUpper(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;
        return char.ToUpper(input[0]) + input.Substring(1);
    }

    /// <summary>
    /// Puts a space before each capital that follows a lower-case letter, e.g. "MeatRabbit" gives
    /// "Meat Rabbit".
    /// </summary>
    public static string AddSpacesToSentence(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        StringBuilder newText = new StringBuilder(text.Length * 2);
        newText.Append(text[0]);
        for (int i = 1; i < text.Length; i++)
        {
            if (char.IsUpper(text[i]) && text[i - 1] != ' ' && !char.IsUpper(text[i - 1]))
                newText.Append(' ');
            newText.Append(text[i]);
        }
        return newText.ToString();
    }

    public static IEnumerator OneFrameDelay(Action action)
    {
        yield return null;
        action();
    }

    /// <summary>
    /// With the loading screen the active scene is reloaded through LoadingManager, so the boot
    /// scene stays; without it the scene is loaded on its own.
    /// </summary>
    public static void ReloadCurrentScene(bool useLoadingScreen)
    {
        int buildIndex = SceneManager.GetActiveScene().buildIndex;
        if (useLoadingScreen && LoadingManager.Instance != null)
            LoadingManager.Instance.LoadGame(buildIndex);
        else
            SceneManager.LoadScene(buildIndex);
    }
}
