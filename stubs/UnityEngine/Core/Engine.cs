// Stand-in for the Unity engine's player loop: the host API used by the start and the tests (scenes, frames, keys, output).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        const int DontDestroyHandle = -1;

        struct SceneEntry
        {
            public string Name;
            public Action Build;
        }

        struct PendingDestroy
        {
            public Object Target;
            public double Due;
        }

        static readonly List<SceneEntry> s_scenes = new List<SceneEntry>();
        static Scene s_activeScene;
        static int s_nextSceneHandle;
        static int s_pendingLoad = -1;
        static LoadSceneMode s_pendingMode;
        static bool s_started;
        static bool s_building;
        static int s_buildingScene;
        static bool s_quitSent;
        static double s_fixedAccumulator;
        static List<Component> s_deferred = new List<Component>();
        static readonly List<PendingDestroy> s_pendingDestroys = new List<PendingDestroy>();

        // Host API

        public static TextWriter Out { get; set; } = Console.Out;

        public static string DataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin-data");

        public static bool QuitRequested { get; internal set; }

        // A development build (Debug.isDebugBuild), as Unity's build setting makes one.
        public static bool DevelopmentBuild { get; set; }

        public static event Action FrameEnded;

        public static void SetSeed(int seed)
        {
            Random.InitState(seed);
        }

        // Held from the next frame on for that many frames.
        public static void PressKey(KeyCode key, int frames = 1)
        {
            Input.Press(key, frames);
        }

        // Build index = registration order, 0 first. The builder creates the scene's objects in code.
        public static void RegisterScene(string name, Action build)
        {
            s_scenes.Add(new SceneEntry { Name = name, Build = build });
        }

        // An asset: in no scene, never awakened or updated, not found by Find; Instantiate gives a live copy.
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_isPrefabRoot = true;
            go.m_sceneHandle = 0;
            return go;
        }

        public static void Reset()
        {
            foreach (GameObject go in new List<GameObject>(s_gameObjects))
            {
                if (go.m_transform.m_parent == null && !go.m_destroyed)
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                MarkDestroyed(go);
            }
            s_gameObjects.Clear();
            s_live.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_pendingDestroys.Clear();
            s_deferred.Clear();
            s_scenes.Clear();
            s_activeScene = new Scene();
            s_pendingLoad = -1;
            s_started = false;
            s_building = false;
            s_quitSent = false;
            s_fixedAccumulator = 0;
            QuitRequested = false;
            DevelopmentBuild = false;
            FrameEnded = null;
            SceneManager.ClearHandlers();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            Physics.Reset();
        }

        // Steps frames until Application.Quit or maxFrames; returns the frames run.
        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (frames < maxFrames && !QuitRequested)
            {
                Step();
                frames++;
            }
            return frames;
        }

        // One frame.
        public static void Step()
        {
            if (!s_started)
            {
                s_started = true;
                if (!s_activeScene.IsValid())
                {
                    if (s_pendingLoad < 0 && s_scenes.Count > 0)
                    {
                        s_pendingLoad = 0;
                        s_pendingMode = LoadSceneMode.Single;
                    }
                    DoPendingLoad();
                }
            }

            Time.s_frameCount++;
            // Every frame lasts exactly FrameLength seconds, unlike Unity, where deltaTime is the
            // measured real time of the previous frame.
            Time.s_unscaledDeltaTime = (float)Time.FrameLength;
            Time.s_unscaledTime += Time.FrameLength;
            double scaled = Time.FrameLength * Time.s_timeScale;
            Time.s_deltaTime = (float)scaled;
            Time.s_time += scaled;
            Input.BeginFrame();

            // Start runs before a behaviour's first FixedUpdate, Update or LateUpdate, whichever comes first:
            // those made late in the last frame start here, those made during Update or its coroutines before LateUpdate.
            RunStarts();
            s_fixedAccumulator += scaled;
            // The number of fixed steps in one frame has no cap here, while Unity bounds it
            // through Time.maximumDeltaTime.
            while (Time.s_fixedDeltaTime > 0f && s_fixedAccumulator + 1e-7 >= Time.s_fixedDeltaTime)
            {
                s_fixedAccumulator -= Time.s_fixedDeltaTime;
                Time.s_fixedTime += Time.s_fixedDeltaTime;
                Time.s_inFixedStep = true;
                CallAll(m => m.FixedUpdate, true);
                try
                {
                    Physics.Simulate(Time.s_fixedDeltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                RunCoroutines(WaitFixed);
                Time.s_inFixedStep = false;
            }

            RunStarts();
            CallAll(m => m.Update, true);
            RunCoroutines(WaitNextFrame);
            RunInvokes();
            RunStarts();
            CallAll(m => m.LateUpdate, true);
            RunCoroutines(WaitEndOfFrame);
            // Destroy takes effect here, after the WaitForEndOfFrame coroutines have run. Unity
            // removes such objects after the Update loop and before rendering, so before those
            // coroutines resume.
            RunPendingDestroys();
            Compact();

            if (QuitRequested && !s_quitSent)
            {
                s_quitSent = true;
                CallAll(m => m.OnApplicationQuit, false);
            }

            DoPendingLoad();

            Action ended = FrameEnded;
            if (ended != null)
            {
                ended();
            }
        }

        // Scenes

        internal static Scene ActiveScene
        {
            get { return s_activeScene; }
        }

        internal static void RequestLoad(string name, int index, LoadSceneMode mode)
        {
            if (name != null)
            {
                index = s_scenes.FindIndex(s => s.Name == name);
                if (index < 0)
                {
                    Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                    return;
                }
            }
            else if (index < 0 || index >= s_scenes.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + index);
                return;
            }
            s_pendingLoad = index;
            s_pendingMode = mode;
        }

        static void DoPendingLoad()
        {
            if (s_pendingLoad < 0)
            {
                return;
            }
            int index = s_pendingLoad;
            LoadSceneMode mode = s_pendingMode;
            s_pendingLoad = -1;

            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in new List<GameObject>(s_gameObjects))
                {
                    if (go.m_transform.m_parent == null && !go.m_destroyed && !go.m_isPrefabRoot && go.m_sceneHandle != DontDestroyHandle)
                    {
                        DestroyNow(go);
                    }
                }
            }

            Scene scene = new Scene { m_handle = ++s_nextSceneHandle, m_name = s_scenes[index].Name, m_buildIndex = index };
            if (mode == LoadSceneMode.Single || !s_activeScene.IsValid())
            {
                s_activeScene = scene;
            }
            Time.s_levelLoadTime = Time.s_time;

            int previous = s_buildingScene;
            s_building = true;
            s_buildingScene = scene.m_handle;
            try
            {
                s_scenes[index].Build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_building = false;
                s_buildingScene = previous;
            }
            AwakenDeferred();

            try
            {
                SceneManager.RaiseSceneLoaded(scene, mode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void AwakenDeferred()
        {
            List<Component> list = s_deferred;
            s_deferred = new List<Component>();
            foreach (Component c in list)
            {
                c.m_deferred = false;
            }
            foreach (Component c in list)
            {
                if (!c.m_destroyed && IsLive(c.m_gameObject) && c.m_gameObject.activeInHierarchy)
                {
                    Awaken(c);
                }
            }
        }

        // Destroy at the end of the frame (or after t seconds)

        internal static void DestroyLater(Object obj, float t)
        {
            if (obj == null)
            {
                return;
            }
            s_pendingDestroys.Add(new PendingDestroy { Target = obj, Due = Time.s_time + t });
        }

        static void RunPendingDestroys()
        {
            for (int pass = 0; pass < 16 && s_pendingDestroys.Count > 0; pass++)
            {
                List<Object> due = new List<Object>();
                s_pendingDestroys.RemoveAll(p =>
                {
                    if (p.Due <= Time.s_time + 1e-6)
                    {
                        due.Add(p.Target);
                        return true;
                    }
                    return false;
                });
                if (due.Count == 0)
                {
                    break;
                }
                foreach (Object o in due)
                {
                    DestroyNow(o);
                }
            }
        }
    }
}
