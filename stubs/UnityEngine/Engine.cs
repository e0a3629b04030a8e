// Stand-in for the Unity player's runtime: scenes, the frame loop, script messages, Instantiate and Destroy, and the
// "screen", which is printed as text lines. The host registers scenes and steps frames through this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private class Coroutine
        {
            public MonoBehaviour Owner;
            public IEnumerator Routine;
        }

        private static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        private static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();
        private static List<GameObject> objects = new List<GameObject>();
        private static List<Coroutine> coroutines = new List<Coroutine>();
        private static List<Object> pendingDestroys = new List<Object>();
        private static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly List<KeyCode> queuedKeys = new List<KeyCode>();
        private static HashSet<string> guiLastFrame = new HashSet<string>();
        private static HashSet<string> guiThisFrame = new HashSet<string>();
        private static int? pendingLevel;
        internal static bool building;
        private static float fixedTimeAccumulator;

        /// <summary>
        /// Where the screen's lines go.
        /// </summary>
        public static TextWriter Output = Console.Out;

        /// <summary>
        /// The names of the 32 layers; the host names the scenes' own layers from 8 on.
        /// </summary>
        public static readonly string[] LayerNames = new string[32];

        static Engine()
        {
            new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" }.CopyTo(LayerNames, 0);
        }

        /// <summary>
        /// While set, new GameObjects are prefabs: outside the scene, with no messages.
        /// </summary>
        public static bool CreatingPrefabs { get; set; }

        public static bool QuitRequested { get; internal set; }

        internal static int LoadedLevel { get; private set; }

        /// <summary>
        /// Run once a frame after LateUpdate, for the libraries' own per-frame work.
        /// </summary>
        internal static event Action FrameEnding;

        public static void RegisterScene(string name, Action build)
        {
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>
        /// Drops every object, scene and pending event, so the next load starts afresh.
        /// </summary>
        public static void Reset()
        {
            scenes.Clear();
            foreach (GameObject gameObject in objects)
            {
                foreach (Component component in gameObject.components)
                {
                    component.destroyed = true;
                }
                gameObject.destroyed = true;
            }
            objects = new List<GameObject>();
            coroutines = new List<Coroutine>();
            pendingDestroys = new List<Object>();
            keysDown = new HashSet<KeyCode>();
            queuedKeys.Clear();
            guiLastFrame = new HashSet<string>();
            pendingLevel = null;
            QuitRequested = false;
            CreatingPrefabs = false;
            fixedTimeAccumulator = 0;
            Time.Reset();
        }

        public static void QueueKey(KeyCode key)
        {
            lock (queuedKeys)
            {
                queuedKeys.Add(key);
            }
        }

        internal static void Print(string line)
        {
            lock (scenes)
            {
                Output.WriteLine(line);
                Output.Flush();
            }
        }

        /// <summary>
        /// Loads a scene at once, as the player does for scene 0.
        /// </summary>
        public static void LoadLevelNow(int index)
        {
            pendingLevel = index;
            Step(0);
        }

        internal static void RequestLoad(string name)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            if (index < 0)
            {
                Debug.LogError(string.Format("Level '{0}' couldn't be loaded because it is not in the build settings.", name));
                return;
            }
            pendingLevel = index;
        }

        internal static void RequestLoad(int index)
        {
            pendingLevel = index;
        }

        #region frame loop

        public static void Step(float deltaTime)
        {
            lock (queuedKeys)
            {
                keysDown = new HashSet<KeyCode>(queuedKeys);
                queuedKeys.Clear();
            }
            Time.Advance(deltaTime);

            RunStarts();
            fixedTimeAccumulator += deltaTime;
            // Unlike Unity, this loop has no maximum delta time, so a long frame runs as many
            // FixedUpdate steps as fit into it.
            while (fixedTimeAccumulator >= Time.fixedDeltaTime * 0.999f)
            {
                fixedTimeAccumulator -= Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                RunStarts();
            }
            SendToAll("Update");
            RunCoroutines();
            SendToAll("LateUpdate");
            if (FrameEnding != null)
            {
                FrameEnding();
            }
            guiThisFrame = new HashSet<string>();
            // OnGUI runs once a frame here, whereas Unity calls it at least twice a frame, for
            // layout and for repaint, and again for each input event.
            SendToAll("OnGUI");
            guiLastFrame = guiThisFrame;

            keysDown.Clear();
            do
            {
                while (pendingDestroys.Count > 0)
                {
                    List<Object> destroys = pendingDestroys;
                    pendingDestroys = new List<Object>();
                    foreach (Object obj in destroys)
                    {
                        DestroyNow(obj);
                    }
                }
            }
            while (ProcessPendingLoad());
            if (QuitRequested)
            {
                // Quitting destroys every object, persistent ones too, as the player does.
                foreach (GameObject root in SceneObjects().Where(o => o.transform.parent == null).ToList())
                {
                    DestroyNow(root);
                }
            }
        }

        internal static bool IsKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        internal static void ShowLabel(string text)
        {
            if (!guiLastFrame.Contains(text) && !guiThisFrame.Contains(text))
            {
                Print("gui: " + text);
            }
            guiThisFrame.Add(text);
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started && b.IsActiveAndEnabled).ToList())
            {
                if (!behaviour.started && behaviour.IsActiveAndEnabled)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
        }

        private static void SendToAll(string message)
        {
            foreach (MonoBehaviour behaviour in Behaviours().ToList())
            {
                if (behaviour.started && behaviour.IsActiveAndEnabled)
                {
                    Send(behaviour, message);
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.Owner.destroyed || !coroutine.Owner.gameObject.activeInHierarchy || !Advance(coroutine))
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { Owner = owner, Routine = routine };
            if (Advance(coroutine))
            {
                coroutines.Add(coroutine);
            }
        }

        private static bool Advance(Coroutine coroutine)
        {
            try
            {
                // Only MoveNext is called and the yielded value is never read, so any yield
                // instruction, WaitForSeconds included, waits exactly one frame here, unlike
                // Unity.
                return coroutine.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        #endregion
        #region messages

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(o => !o.destroyed && !o.isPrefab);
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return SceneObjects().SelectMany(o => o.components.OfType<MonoBehaviour>());
        }

        /// <summary>
        /// Calls the message by name on the most derived class that declares it, whatever its access.
        /// </summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            MethodInfo method = FindMessage(target.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                // The return value is dropped, so a Start written as an IEnumerator never runs its
                // body here, whereas Unity runs such a Start as a coroutine.
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message, int argumentCount)
        {
            string key = type.FullName + "." + message + "/" + argumentCount;
            MethodInfo method;
            if (!messageCache.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argumentCount && !m.IsGenericMethod);
                }
                messageCache[key] = method;
            }
            return method;
        }

        internal static void Register(GameObject gameObject)
        {
            objects.Add(gameObject);
        }

        private static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.IsActiveAndEnabled)
            {
                Send(behaviour, "OnEnable");
            }
        }

        /// <summary>
        /// Wakes the active behaviours of a hierarchy that came into the scene, and shows its texts.
        /// </summary>
        private static void WakeHierarchy(GameObject gameObject)
        {
            foreach (Transform t in gameObject.transform.SelfAndDescendants())
            {
                foreach (MonoBehaviour behaviour in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (behaviour.gameObject.activeInHierarchy && !behaviour.destroyed)
                    {
                        Wake(behaviour);
                    }
                }
            }
            ShowTexts(gameObject);
        }

        private static void ShowTexts(GameObject gameObject)
        {
            foreach (TextMesh textMesh in gameObject.GetComponentsInChildren<TextMesh>(true))
            {
                // A text destroyed before the frame is drawn, by an Awake say, never shows.
                if (textMesh.gameObject.activeInHierarchy
                    && !pendingDestroys.OfType<GameObject>().Any(o => o.transform.SelfAndDescendants().Contains(textMesh.transform)))
                {
                    textMesh.Show();
                }
                else
                {
                    textMesh.shown = null;
                }
            }
        }

        internal static void ComponentAdded(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && !building && component.gameObject.activeInHierarchy)
            {
                Wake(behaviour);
            }
        }

        internal static List<Behaviour> ActiveBehaviours(GameObject gameObject)
        {
            return gameObject.GetComponentsInChildren<Behaviour>(true).Where(b => b.IsActiveAndEnabled).ToList();
        }

        internal static void ActivationChanged(GameObject gameObject, List<Behaviour> before)
        {
            if (gameObject.isPrefab || building)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                bool now = behaviour.IsActiveAndEnabled;
                if (before.Contains(behaviour) && !now && behaviour.awoken)
                {
                    Send(behaviour, "OnDisable");
                }
                else if (!before.Contains(behaviour) && behaviour.gameObject.activeInHierarchy)
                {
                    Wake(behaviour);
                }
            }
            ShowTexts(gameObject);
        }

        internal static void EnabledChanged(Behaviour target, bool wasActive)
        {
            MonoBehaviour behaviour = target as MonoBehaviour;
            if (behaviour == null || building || target.gameObject.isPrefab)
            {
                return;
            }
            if (wasActive && !behaviour.IsActiveAndEnabled)
            {
                Send(behaviour, "OnDisable");
            }
            else if (!wasActive && behaviour.IsActiveAndEnabled)
            {
                Wake(behaviour);
            }
        }

        #endregion
        #region destroy, instantiate, load

        internal static void Destroy(Object obj, bool immediate)
        {
            if (obj == null)
            {
                return;
            }
            if (immediate)
            {
                DestroyNow(obj);
            }
            else if (!pendingDestroys.Contains(obj))
            {
                pendingDestroys.Add(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            GameObject gameObject = obj as GameObject;
            Component component = obj as Component;
            if (gameObject != null)
            {
                List<Transform> hierarchy = gameObject.transform.SelfAndDescendants().ToList();
                foreach (Transform t in hierarchy)
                {
                    foreach (Component c in t.gameObject.components.ToList())
                    {
                        Retire(c);
                    }
                }
                foreach (Transform t in hierarchy)
                {
                    foreach (Component c in t.gameObject.components)
                    {
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
                if (gameObject.transform.parent != null)
                {
                    gameObject.transform.parent.children.Remove(gameObject.transform);
                }
            }
            else if (component != null)
            {
                Retire(component);
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Retire(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && !behaviour.destroyed)
            {
                if (behaviour.IsActiveAndEnabled && behaviour.awoken)
                {
                    Send(behaviour, "OnDisable");
                }
                if (behaviour.awoken)
                {
                    Send(behaviour, "OnDestroy");
                }
            }
            Physics2D.Forget(component);
        }

        /// <summary>
        /// Loads the requested scene, if any; objects destroyed during the load go at once after it.
        /// </summary>
        private static bool ProcessPendingLoad()
        {
            if (pendingLevel == null)
            {
                return false;
            }
            int index = pendingLevel.Value;
            pendingLevel = null;
            foreach (GameObject root in SceneObjects().Where(o => o.transform.parent == null && !o.persistent).ToList())
            {
                DestroyNow(root);
            }
            LoadedLevel = index;
            Print("scene " + scenes[index].Key);
            int firstNew = objects.Count;
            building = true;
            try
            {
                scenes[index].Value();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject gameObject in objects.Skip(firstNew).Where(o => !o.isPrefab && o.transform.parent == null).ToList())
            {
                if (gameObject.activeInHierarchy && !gameObject.destroyed)
                {
                    WakeHierarchy(gameObject);
                }
            }
            return true;
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            Component originalComponent = original as Component;
            GameObject source = originalComponent != null ? originalComponent.gameObject : (GameObject)original;
            Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(source, clones);
            foreach (KeyValuePair<Object, Object> pair in clones.ToList())
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, clones);
                }
            }
            clone.name = source.name + "(Clone)";
            clone.transform.position = position ?? source.transform.position;
            clone.transform.rotation = rotation ?? source.transform.rotation;
            clone.transform.localScale = source.transform.localScale;
            if (clone.activeInHierarchy)
            {
                WakeHierarchy(clone);
            }
            return clones[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> clones)
        {
            GameObject clone = new GameObject(source.name, false);
            clone.layer = source.layer;
            clone.active = source.activeSelf;
            clones[source] = clone;
            foreach (Component component in source.components)
            {
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                clones[component] = copy;
            }
            objects.Add(clone);
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneHierarchy(child.gameObject, clones);
                childClone.transform.parent = clone.transform;
            }
            return clone;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> clones)
        {
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (!engineType && (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || !IsSerializable(field.FieldType)))
                    {
                        continue;
                    }
                    field.SetValue(target, CopyValue(field.GetValue(source), clones));
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            // Nested and multidimensional collections pass this test, for example List<List<int>>,
            // int[][] or int[,], although Unity's serializer skips fields of such types.
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsValueType && type.Assembly == typeof(Engine).Assembly)
                || (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> clones)
        {
            // A null field of a [Serializable] class stays null in the clone here, whereas Unity's
            // serializer gives the clone a new instance with default values.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            Object obj = value as Object;
            if (obj != null)
            {
                Object clone;
                return clones.TryGetValue(obj, out clone) ? clone : obj;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), clones), i);
                }
                return copy;
            }
            IList list = value as IList;
            if (list != null)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, clones));
                }
                return copy;
            }
            if (value.GetType().IsDefined(typeof(SerializableAttribute), false) && !value.GetType().IsValueType)
            {
                // The copy keeps the value's runtime type, so a subclass instance stays a
                // subclass, whereas Unity serializes such fields by their declared type.
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, clones);
                return copy;
            }
            return value;
        }

        #endregion
    }
}
