/*
 * Each frame it sets the sky's middle and upper colours to one hue that cycles through the colour
 * wheel at saturation and value 0.8, then redraws the sky.
 */
using UnityEngine;
using Funly.SkyStudio;

public class ModifySkyAtRuntime : MonoBehaviour
{
    [Range(0, 1)]
    public float speed = 0.15f;

    // Update is called once per frame
    void Update()
    {
        SkyProfile profile = TimeOfDayController.instance.skyProfile;
        var colorGroup = profile.GetGroup<ColorKeyframeGroup>("SkyMiddleColorKey");
        ColorKeyframe keyframe = colorGroup.keyframes[0];
        // The hue wraps to 0..1, so with speed 0.15 one cycle lasts about 6.7 seconds.
        float time = Time.timeSinceLevelLoad * speed % 1;
        keyframe.color = Color.HSVToRGB(time, 0.8f, 0.8f);
        profile.GetGroup<ColorKeyframeGroup>("SkyUpperColorKey").keyframes[0].color = keyframe.color;

        TimeOfDayController.instance.UpdateSkyForCurrentTime();
    }
}
