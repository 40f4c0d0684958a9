/*
 * Scene-wide sound singleton, reached through instance. Awake creates the UI one-shots and starts
 * the ambiance, plus the music when isMusicOn is set. Each frame Update pushes musicState into the
 * music and the camera zoom ratio into the ambiance. ChangeSFXTime sets a global FMOD parameter
 * for game speed, and OnDestroy stops and releases everything.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class SoundManager : MonoBehaviour
{
    public enum SFXTime { Normal, Pause, Fast };
    public static SoundManager instance;

    public bool isMusicOn = true;
    public int musicStepPerProgress = 2;
    [EventRef]
    public string mouseClickEvent;

    [EventRef]
    public string cardDropEvent;

    [EventRef]
    public string cardPickupEvent;

    [EventRef]
    public string musicEvent;

    [EventRef]
    public string ambianceEvent;

    /// <summary>
    /// MusicProgress raises this by musicStepPerProgress, and ResetMusic sets it to 1. Example:
    /// with a step of 2, two calls after a reset give 5.
    /// </summary>
    public int musicState;

    EventInstance mouseClick;
    EventInstance cardDrop;
    EventInstance cardPickup;

    EventInstance music;
    EventInstance ambiance;


    private void Awake()
    {
        instance = this;

        mouseClick = RuntimeManager.CreateInstance(mouseClickEvent);
        cardDrop = RuntimeManager.CreateInstance(cardDropEvent);
        cardPickup = RuntimeManager.CreateInstance(cardPickupEvent);
        ambiance = RuntimeManager.CreateInstance(ambianceEvent);

        ambiance.start();

        // The music instance exists only if this flag was true here, which is why every later
        // music call checks it.
        if (isMusicOn)
        {
            music = RuntimeManager.CreateInstance(musicEvent);
            music.start();
        }
    }

    private void Update()
    {
        if (isMusicOn)
        {
            music.setParameterByName("music_state", musicState);
        }

        // Without a camera controller the ambiance keeps its last height value.
        if (CameraController.Instance != null)
        {
            ambiance.setParameterByName("height", CameraController.Instance.zoomRatioDistance);
        }
    }

    public void MusicProgress()
    {
        if (isMusicOn) musicState += musicStepPerProgress;
    }

    public void ChangeSFXTime(SFXTime time)
    {
        // The global time_speed values are Normal 0, Pause 1 and Fast 2, which matches the enum's
        // order.
        switch (time)
        {
            case SFXTime.Fast:
                RuntimeManager.StudioSystem.setParameterByName("time_speed", 2);
                break;
            case SFXTime.Normal:
                RuntimeManager.StudioSystem.setParameterByName("time_speed", 0);
                break;
            case SFXTime.Pause:
                RuntimeManager.StudioSystem.setParameterByName("time_speed", 1);
                break;
        }
    }

    public void ResetMusic()
    {
        musicState = 1;
    }

    public void Click()
    {
        mouseClick.start();
    }

    public void CardDropped()
    {
        cardDrop.start();
    }

    public void CardPicked()
    {
        cardPickup.start();
    }

    /// <summary>
    /// Music and ambiance fade out with the manager, and every instance is released.
    /// </summary>
    private void OnDestroy()
    {
        ambiance.stop(STOP_MODE.ALLOWFADEOUT);
        mouseClick.release();
        cardDrop.release();
        cardPickup.release();
        ambiance.release();
        if (isMusicOn)
        {
            music.stop(STOP_MODE.ALLOWFADEOUT);
            music.release();
        }
    }
}
