// Stand-in for the Unity engine: the player loop in simulated frames, scenes, messages, and the few
// host calls (what Unity's player does) that the example and the tests make.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Host
    {
        public const float DeltaTime = 0.02f;
        public const float ScreenWidth = 1920;
        public const float ScreenHeight = 1080;

        internal static double now;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static string pendingScene;
        private static bool building;
        private static GameObject hovered;

        public static string SceneName { get; private set; }

        // The builder makes the scene's objects; Awake and OnEnable run once it has returned.
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        internal static void RequestScene(string name) => pendingScene = name;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Run(float seconds) => Step((int)Math.Ceiling(seconds / DeltaTime - 1e-4));

        private static void Frame()
        {
            now += DeltaTime;
            List<MonoBehaviour> running = StartPending();
            foreach (MonoBehaviour b in running)
            {
                if (b.started && Alive(b)) Call(b, "Update");
            }
            // Unity sends OnMouseOver every frame while the mouse is over the collider; here it
            // follows only the last "enter" pointer event for that object, not
            // Input.mousePosition.
            if (hovered != null && MouseTarget(hovered)) Send(hovered, "OnMouseOver");
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.stopped && !c.done && c.Ready) c.Step();
            }
            coroutines.RemoveAll(c => c.stopped || c.done);
            List<GameObject> doomed = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (GameObject go in doomed.Where(go => !go.destroyed))
            {
                Kill(go);
                go.transform.Reparent(null);
            }
            if (pendingScene != null) LoadScene();
        }

        // Start runs before a script's first Update and before input reaches it.
        private static List<MonoBehaviour> StartPending()
        {
            List<MonoBehaviour> running = objects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in running)
            {
                if (!b.started && Alive(b))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            return running;
        }

        private static bool Alive(Behaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        private static void LoadScene()
        {
            string name = pendingScene;
            pendingScene = null;
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject go in Roots.ToList()) Kill(go);
            coroutines.Clear();
            hovered = null;
            SceneName = name;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in Roots.Where(go => go.activeSelf).ToList()) Activate(go, true);
        }

        private static IEnumerable<GameObject> Roots => objects.Where(go => go.transform.parent == null);

        // Awake and OnEnable (on) or OnDisable (off) for an object and its active children.
        internal static void Activate(GameObject go, bool on)
        {
            if (building) return;
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                if (on) Wake(b);
                else Disable(b);
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf) Activate(child.gameObject, on);
            }
        }

        internal static void Wake(Component c)
        {
            if (building || !(c is Behaviour b)) return;
            if (!b.awake)
            {
                b.awake = true;
                Call(b, "Awake");
            }
            if (!b.enableSent && Alive(b))
            {
                b.enableSent = true;
                Call(b, "OnEnable");
            }
        }

        // A deactivated object's coroutines stop; a disabled component's keep running.
        internal static void Disable(Behaviour b)
        {
            if (b.enableSent)
            {
                b.enableSent = false;
                Call(b, "OnDisable");
            }
            if (!b.gameObject.activeInHierarchy) StopCoroutines(b);
        }

        internal static void StopCoroutines(Behaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner)) c.stopped = true;
        }

        private static void Kill(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList()) Kill(child.gameObject);
            foreach (Behaviour b in go.components.OfType<Behaviour>())
            {
                Disable(b);
                StopCoroutines(b);
                if (b.awake) Call(b, "OnDestroy");
            }
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
            if (hovered == go) hovered = null;
        }

        // Calls a message method that the script declares, public or private.
        internal static void Call(Component target, string message)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                // A message method returning IEnumerator, such as a coroutine Start, is only
                // invoked here: its iterator is discarded and its body never runs, whereas Unity
                // runs it as a coroutine.
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        private static void Send(GameObject go, string message)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(Alive).ToList()) Call(b, message);
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(original, parent, map, pairs);
            foreach ((Component from, Component to) in pairs) CopyFields(from, to, map);
            root.name = original.name + "(Clone)";
            if (root.activeInHierarchy) Activate(root, true);
            return root;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(original.name, (Transform)Activator.CreateInstance(original.transform.GetType()));
            go.activeSelf = original.activeSelf;
            go.transform.Reparent(parent);
            map[original] = go;
            foreach (Component c in original.components)
            {
                Component copy = c == original.transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (copy != go.transform) go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in original.transform.children) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        // Copies what Unity serializes, pointing references inside the original at their clones.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (t.Assembly != typeof(Host).Assembly && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    object value = f.GetValue(from);
                    f.SetValue(to, value is Object o && map.TryGetValue(o, out Object clone) ? clone : value);
                }
            }
        }

        /// <summary>
        /// The object at a path of names joined by '/'; a segment that names no child may be a child index.
        /// </summary>
        public static GameObject Find(string path)
        {
            List<Transform> level = Roots.Select(go => go.transform).ToList();
            Transform found = null;
            foreach (string segment in path.Split('/'))
            {
                found = level.FirstOrDefault(t => t.gameObject.name == segment);
                if (found == null && int.TryParse(segment, out int index) && index >= 0 && index < level.Count) found = level[index];
                if (found == null) return null;
                level = found.children;
            }
            return found?.gameObject;
        }

        /// <summary>
        /// Pointer input on the object at the pointer: "enter", "exit", "click" (its IPointer* handlers,
        /// found up the parents) and "down", "drag", "up" (OnMouse* messages to an object with a
        /// Collider2D). A click on such an object also sends OnMouseDown and OnMouseUp.
        /// </summary>
        public static void Pointer(GameObject go, string kind)
        {
            StartPending();
            Collider2D collider = go.GetComponent<Collider2D>();
            if (!go.activeInHierarchy || (collider != null && !collider.enabled)) return;
            PointerEventData data = new PointerEventData();
            switch (kind)
            {
                case "enter":
                    hovered = go;
                    Handle<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
                    break;
                case "exit":
                    if (hovered == go) hovered = null;
                    Handle<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                    break;
                case "click":
                    Pointer(go, "down");
                    Pointer(go, "up");
                    Handle<IPointerClickHandler>(go, h => h.OnPointerClick(data));
                    break;
                case "down":
                case "drag":
                case "up":
                    // Unity sends OnMouseDrag every frame while the button is held after
                    // OnMouseDown; here each "drag" event sends it once.
                    if (MouseTarget(go)) Send(go, "OnMouse" + char.ToUpper(kind[0]) + kind.Substring(1));
                    break;
                default:
                    throw new ArgumentException($"unknown pointer event '{kind}'");
            }
        }

        private static bool MouseTarget(GameObject go) => go.GetComponent<Collider2D>() is Collider2D c && c.enabled && go.activeInHierarchy;

        private static void Handle<T>(GameObject go, Action<T> call)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                List<T> handlers = t.gameObject.components.OfType<Behaviour>().Where(Alive).OfType<T>().ToList();
                if (handlers.Count == 0) continue;
                foreach (T h in handlers)
                {
                    try
                    {
                        call(h);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// The screen as text: each active object by its path (a name, or the child index where
        /// siblings share it), its local position, its tilt and what its components show. Pending
        /// Starts run first, as Unity runs them before the first frame it draws.
        /// </summary>
        public static string Dump()
        {
            StartPending();
            StringBuilder text = new StringBuilder($"scene {SceneName}, time {Format(now)}\n");
            DumpLevel(Roots.Select(go => go.transform).ToList(), "", text);
            return text.ToString();
        }

        private static void DumpLevel(List<Transform> level, string prefix, StringBuilder text)
        {
            for (int i = 0; i < level.Count; i++)
            {
                GameObject go = level[i].gameObject;
                if (!go.activeSelf) continue;
                string name = level.Count(t => t.gameObject.name == go.name) > 1 ? i.ToString() : go.name;
                text.Append(prefix + name).Append(" pos=").Append(go.transform.localPosition);
                Quaternion rotation = go.transform.localRotation;
                if (rotation.z != 0) text.Append(" tilt=").Append(Format(2 * Math.Atan2(rotation.z, rotation.w) * 180 / Math.PI));
                foreach (string shown in go.components.Select(c => c.Describe()).Where(s => s != null)) text.Append(' ').Append(shown);
                text.Append('\n');
                DumpLevel(go.transform.children, prefix + name + "/", text);
            }
        }

        // A sprite line: its name, alpha, and its colour where that is not white.
        internal static string Shown(Sprite sprite, Color color)
        {
            string shown = $"sprite={sprite?.name} alpha={Format(color.a)}";
            if (color.r == 1 && color.g == 1 && color.b == 1) return shown;
            return shown + $" color=({Format(color.r)}, {Format(color.g)}, {Format(color.b)})";
        }

        internal static string Format(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public static class Time
    {
        /// <summary>
        /// Unity measures each frame's real length; here every frame lasts exactly 0.02 seconds, so
        /// time advances in fixed steps.
        /// </summary>
        public static float deltaTime => Host.DeltaTime;
        public static float time => (float)Host.now;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The current scene is replaced at the end of the frame.
        public static void LoadScene(string sceneName) => Host.RequestScene(sceneName);
    }
}
