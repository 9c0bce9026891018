// Stand-in for the game engine (UnityEngine): the frame loop, scenes, time, input, the application
// and the log. Engine holds the host-side calls that the start and the tests use to drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool building;
        internal static string activeScene = "";
        internal static string pendingScene;
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Where Debug.Log and the stand-ins print.</summary>
        public static TextWriter Out = Console.Out;

        public static bool Quit { get; internal set; }

        public static bool SceneLoadPending { get { return pendingScene != null; } }

        /// <summary>Registers the code that builds a scene; LoadScene(name) runs it.</summary>
        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>Keeps a GameObject as an asset: outside every scene, never found, updated or destroyed.</summary>
        public static GameObject Prefab(GameObject gameObject)
        {
            foreach (var part in gameObject.Tree())
            {
                part.asset = true;
                objects.Remove(part);
            }
            return gameObject;
        }

        public static void Start(string scene)
        {
            Load(scene);
        }

        /// <summary>Ends every object, kept ones too, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var gameObject in objects.ToList())
            {
                Kill(gameObject);
            }
            destroyQueue.Clear();
            pendingScene = null;
            activeScene = "";
            Quit = false;
            Application.isMobilePlatform = false;
            Time.time = Time.realtimeSinceStartup = 0;
            Input.Clear();
            Social.SignOut();
        }

        /// <summary>
        /// One frame: time advances, every started behaviour of an active object is updated (new ones
        /// start first), then pending destroys and the scene load are carried out.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Input.NextFrame();

            foreach (var component in Live().Where(c => !c.started))
            {
                if (Runs(component))
                {
                    component.started = true;
                    Call(component, "Start");
                }
            }
            foreach (var component in Live().Where(c => c.started))
            {
                if (Runs(component))
                {
                    Call(component, "Update");
                }
            }

            DestroyQueued();
            if (pendingScene != null)
            {
                var scene = pendingScene;
                pendingScene = null;
                Load(scene);
                DestroyQueued();
            }
        }

        /// <summary>A key pressed in the next frame and released in the one after.</summary>
        public static void Key(KeyCode key)
        {
            Input.Press(key);
        }

        /// <summary>
        /// Clicks the named object through the EventSystem: only while an EventSystem is enabled, the
        /// object is active and interactable, and no Canvas above it is disabled.
        /// </summary>
        public static bool Click(string name)
        {
            var target = GameObject.Find(name);
            var eventSystem = objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<EventSystem>()).FirstOrDefault(e => e != null);
            if (target == null || eventSystem == null || !eventSystem.enabled)
            {
                return false;
            }
            for (var t = target.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled) return false;
            }
            var button = target.GetComponent<Button>();
            var toggle = target.GetComponent<Toggle>();
            try
            {
                if (button != null && button.interactable)
                {
                    button.onClick.Invoke();
                    return true;
                }
                if (toggle != null && toggle.interactable)
                {
                    toggle.isOn = !toggle.isOn;
                    toggle.onValueChanged.Invoke(toggle.isOn);
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
            return false;
        }

        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = source.Copy(null);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            if (copy.activeInHierarchy && !building)
            {
                AwakeTree(copy);
            }
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }

        internal static void AwakeTree(GameObject gameObject)
        {
            foreach (var part in gameObject.Tree().ToList())
            {
                if (part.activeInHierarchy)
                {
                    part.components.ToList().ForEach(Awake);
                }
            }
        }

        internal static void Awake(Component component)
        {
            if (!component.awoken && !component.destroyed && !component.gameObject.asset)
            {
                component.awoken = true;
                Call(component, "Awake");
            }
        }

        private static void Load(string scene)
        {
            foreach (var gameObject in objects.Where(g => !g.transform.root.gameObject.kept).ToList())
            {
                Kill(gameObject);
            }
            activeScene = scene;
            var first = objects.Count;
            building = true;
            try
            {
                scenes[scene]();
            }
            finally
            {
                building = false;
            }
            objects.Skip(first).Where(g => g.transform.parent is null).ToList().ForEach(AwakeTree);
        }

        private static List<Component> Live()
        {
            return objects.SelectMany(g => g.components).ToList();
        }

        private static bool Runs(Component component)
        {
            return !component.destroyed && component.awoken && component.gameObject.activeInHierarchy && !(component is Behaviour behaviour && !behaviour.enabled);
        }

        private static void Call(Component component, string method)
        {
            var key = (component.GetType(), method);
            if (!methods.TryGetValue(key, out var info))
            {
                for (var type = key.Item1; info == null && type != null; type = type.BaseType)
                {
                    info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = info;
            }
            try
            {
                info?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException.ToString());
            }
        }

        private static void DestroyQueued()
        {
            var queued = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var obj in queued)
            {
                if (obj is GameObject gameObject && !gameObject.asset)
                {
                    Kill(gameObject);
                }
            }
        }

        private static void Kill(GameObject gameObject)
        {
            foreach (var part in gameObject.Tree().ToList())
            {
                part.destroyed = true;
                part.components.ForEach(c => c.destroyed = true);
                objects.Remove(part);
            }
            gameObject.transform.parent?.children.Remove(gameObject.transform);
        }
    }

    /// <summary>Simulated time, advanced by the host, so that runs repeat exactly.</summary>
    public static class Time
    {
        /// <summary>
        /// Advanced only by Engine.Frame, by the deltaTime passed there (one sixtieth of a second
        /// by default); in Unity it follows the measured time between frames.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        /// <summary>
        /// Moves by the same simulated deltaTime as time, unlike Unity, where it reads the real
        /// clock and keeps counting while the game is paused.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
    }

    /// <summary>A key is down in the one frame in which it was pressed, and up in the one after.</summary>
    public static class Input
    {
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        /// <summary>
        /// True for every key that was down in the frame before, so a press made with Engine.Key
        /// always reports its release one frame later; in Unity it depends on when the player lets
        /// go.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        internal static void Press(KeyCode key) { pressed.Add(key); }

        internal static void NextFrame()
        {
            up = down;
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }

        internal static void Clear()
        {
            down.Clear();
            up.Clear();
            pressed.Clear();
        }
    }

    public static class Application
    {
        private static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "grid-puzzle");

        /// <summary>The host may point it elsewhere; the folder is made when it is asked for.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }

        /// <summary>
        /// Fixed to LinuxPlayer, and isEditor below is fixed to false, whatever machine runs the
        /// code; Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        /// <summary>False unless a test sets it.</summary>
        public static bool isMobilePlatform { get; set; }

        /// <summary>
        /// Only logs the address; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Open URL: " + url); }

        /// <summary>
        /// Only logs the script; in Unity it ran in the page that hosted a web player.
        /// </summary>
        public static void ExternalEval(string script) { Debug.Log("Eval: " + script); }

        /// <summary>
        /// Only sets Engine.Quit and leaves the rest to the host; Unity shuts the player down and
        /// ignores the call in the editor.
        /// </summary>
        public static void Quit() { Engine.Quit = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Out.WriteLine(message); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }

        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
    }
}
