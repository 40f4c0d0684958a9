// Stand-ins for Sky Studio (Funly.SkyStudio, a renderer, plain), Pathological Games' constraints
// (PathologicalGames) and Rotary Heart's serializable dictionary.
using System.Collections.Generic;
using UnityEngine;

namespace Funly.SkyStudio
{
    public class ColorKeyframe
    {
        public Color color;
    }

    public class ColorKeyframeGroup
    {
        public string name;
        public List<ColorKeyframe> keyframes = new List<ColorKeyframe>();
    }

    public class SkyProfile : ScriptableObject
    {
        public readonly Dictionary<string, object> groups = new Dictionary<string, object>();
        public T GetGroup<T>(string propertyKey) where T : class => groups.TryGetValue(propertyKey, out var g) ? g as T : null;
    }

    public class TimeOfDayController : MonoBehaviour
    {
        public static TimeOfDayController instance;
        public SkyProfile skyProfile;
        public int skyUpdates;

        void Awake() { instance = this; }

        /// <summary>Rendering is not rebuilt: the update is only counted.</summary>
        public void UpdateSkyForCurrentTime() { skyUpdates++; }
    }
}

namespace PathologicalGames
{
    public class SmoothTransformConstraint : MonoBehaviour
    {
        public Transform target;
        public float positionSpeed = 5;

        void LateUpdate()
        {
            if (target == null) return;
            transform.position = Vector3.Lerp(transform.position, target.position, Time.unscaledDeltaTime * positionSpeed);
        }
    }
}

namespace RotaryHeart.Lib.SerializableDictionary
{
    [System.Serializable]
    public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>Entries are added or overwritten.</summary>
        public void CopyFrom(IDictionary<TKey, TValue> src)
        {
            foreach (var pair in src) this[pair.Key] = pair.Value;
        }
    }
}
