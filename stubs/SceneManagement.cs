// Stand-in for UnityEngine.SceneManagement: scenes registered by the host with the code that
// builds them; async loads and unloads finish on a later frame.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int framesLeft, framesTotal;
        internal Action work;
        Action<AsyncOperation> _completed;
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        /// <summary>
        /// allowSceneActivation is stored but never read in this stub, so a load always finishes
        /// once its frames run out. In Unity, false holds the operation at 0.9 progress with isDone
        /// false until the flag is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>A handler added after the end runs at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else _completed += value; }
            remove { _completed -= value; }
        }

        internal AsyncOperation(int frames, Action work)
        {
            framesLeft = framesTotal = frames;
            this.work = work;
            Engine.sceneOps.Add(this);
        }

        internal void Tick()
        {
            if (isDone) return;
            framesLeft--;
            progress = 1f - (float)framesLeft / framesTotal;
            if (framesLeft > 0) { progress = Mathf.Min(progress, 0.9f); return; }
            work();
            progress = 1;
            isDone = true;
            var handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.loaded;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded) return false;
            Engine.activeScene = scene.data;
            return true;
        }

        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(Engine.loadedScenes.LastOrDefault(s => s.buildIndex == buildIndex));

        /// <summary>Single: at the end of the frame everything but DontDestroyOnLoad goes.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            new AsyncOperation(1, () =>
            {
                foreach (var s in Engine.loadedScenes.ToList()) Engine.UnloadScene(s);
                Engine.activeScene = Engine.BuildScene(sceneBuildIndex);
            });
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return new AsyncOperation(4, () =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (var s in Engine.loadedScenes.ToList()) Engine.UnloadScene(s);
                var scene = Engine.BuildScene(sceneBuildIndex);
                if (mode == LoadSceneMode.Single) Engine.activeScene = scene;
            });
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = scene.data;
            return new AsyncOperation(2, () => { if (data != null && data.loaded) Engine.UnloadScene(data); });
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            var data = Engine.loadedScenes.LastOrDefault(s => s.buildIndex == sceneBuildIndex);
            return UnloadSceneAsync(new Scene(data));
        }
    }
}
