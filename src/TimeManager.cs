/*
 * Sets game speed through Time.timeScale in response to the four speed buttons, and highlights the
 * chosen button. Each speed change also tells SoundManager which sound time mode to use.
 * ResetLevel reloads the active scene through LoadingManager.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TimeManager : MonoBehaviour
{
    public Image outlinePause;
    public Image outlinePlay;
    public Image outlineFast;
    public Image outlineSuperFast;

    public float fastSpeed = 3;
    public float superFastSpeed = 10;
    public static TimeManager instance;

    private void Awake()
    {
        instance = this;
    }

    public void ResetLevel()
    {
        // If no LoadingManager exists, the call is skipped and nothing reloads.
        LoadingManager.Instance?.LoadGame(SceneManager.GetActiveScene().buildIndex);
    }

    //game speed
    public void PauseGame()
    {
        // A scale of 0 freezes scaled time. Tweens set to ignore the time scale, like the combiner
        // frames, still run.
        Time.timeScale = 0;
        SetOutline(outlinePause);
        SoundManager.instance.ChangeSFXTime(SoundManager.SFXTime.Pause);
    }

    public void PlayGame()
    {
        Time.timeScale = 1;
        SetOutline(outlinePlay);
        SoundManager.instance.ChangeSFXTime(SoundManager.SFXTime.Normal);
    }

    public void FastSpeed()
    {
        Time.timeScale = fastSpeed;
        SetOutline(outlineFast);
        SoundManager.instance.ChangeSFXTime(SoundManager.SFXTime.Fast);
    }

    public void SuperFastSpeed()
    {
        // Example: superFastSpeed 10 runs the game ten times faster, but the sound uses the same
        // Fast mode as fastSpeed.
        Time.timeScale = superFastSpeed;
        SetOutline(outlineSuperFast);
        SoundManager.instance.ChangeSFXTime(SoundManager.SFXTime.Fast);
    }

    void SetOutline(Image outlineToEnable)
    {
        // All four are cleared first so that exactly one outline shows.
        outlinePause.enabled = false;
        outlinePlay.enabled = false;
        outlineFast.enabled = false;
        outlineSuperFast.enabled = false;

        outlineToEnable.enabled = true;
    }
}
