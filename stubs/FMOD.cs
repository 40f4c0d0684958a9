// Stand-in for FMOD for Unity (FMODUnity, FMOD.Studio, FMOD), the sound device: event instances
// keep what they were told (path, playing, released, parameters) so a run can see it. No sound is made.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK }

    public struct VECTOR { public float x, y, z; }

    public struct ATTRIBUTES_3D { public VECTOR position; }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT }

    public class EventInstance
    {
        public readonly string path;
        public bool playing, released;
        public int startCount;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public ATTRIBUTES_3D attributes;

        internal EventInstance(string path) { this.path = path; }

        public RESULT start() { playing = true; startCount++; return RESULT.OK; }
        public RESULT stop(STOP_MODE mode) { playing = false; return RESULT.OK; }
        /// <summary>
        /// Any name is stored and OK returned, and ignoreSeekSpeed is ignored; real FMOD returns an
        /// error result for a parameter the event does not have.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreSeekSpeed = false) { parameters[name] = value; return RESULT.OK; }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) { this.attributes = attributes; return RESULT.OK; }
        public RESULT release() { released = true; return RESULT.OK; }
    }

    public class System
    {
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public RESULT setParameterByName(string name, float value, bool ignoreSeekSpeed = false) { parameters[name] = value; return RESULT.OK; }
    }
}

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem { get; private set; } = new FMOD.Studio.System();

        /// <summary>Every instance created since the last reset, for a run to look at.</summary>
        public static readonly List<FMOD.Studio.EventInstance> Instances = new List<FMOD.Studio.EventInstance>();

        /// <summary>
        /// Any path gives a new instance here, while FMODUnity throws when the path names no event.
        /// </summary>
        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            var instance = new FMOD.Studio.EventInstance(path);
            Instances.Add(instance);
            return instance;
        }

        internal static void Reset()
        {
            Instances.Clear();
            StudioSystem = new FMOD.Studio.System();
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform)
        {
            var p = transform.position;
            return new FMOD.ATTRIBUTES_3D { position = new FMOD.VECTOR { x = p.x, y = p.y, z = p.z } };
        }
    }
}
