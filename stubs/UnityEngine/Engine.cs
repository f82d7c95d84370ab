// Stand-in for the Unity engine's player loop: what a host (the example, the tests) drives.
// Build the scene with Engine.Loading set, then Engine.LoadScene() calls Awake and OnEnable on the
// active objects, and Engine.Step(dt) runs one frame: Start for new behaviours, Invoke, Update,
// coroutines, LateUpdate, animations and sounds, OnGUI, and the destroys that are due.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
        }

        class PendingDestroy
        {
            public Object target;
            public float due;
        }

        internal static List<GameObject> s_objects = new List<GameObject>();
        internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static List<Invocation> s_invokes = new List<Invocation>();
        static List<PendingDestroy> s_destroys = new List<PendingDestroy>();
        static Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        /// While true (building a scene), new objects and components get no Awake or OnEnable yet.
        public static bool Loading;

        /// Destroys every object (OnDisable, OnDestroy) and forgets pending calls and the clock: a fresh
        /// start for the next scene.
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.transform.m_parent == null)
                    DestroyNow(go);
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            Errors.Clear();
            Time.Reset();
            Input.Reset();
            Loading = true;
        }

        /// Awake, then OnEnable, on every behaviour of the active objects, as a scene load does.
        public static void LoadScene()
        {
            Loading = false;
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.gameObject.active && !mb.m_awoken)
                    Awake(mb);
            }
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.gameObject.active && mb.m_enabled && mb.m_awoken)
                    Call(mb, "OnEnable", null);
            }
        }

        public static void Step(float deltaTime)
        {
            // what a host did between two frames (a tap, a drag) is part of the frame before, as the
            // input is in Unity: what it destroyed is gone before this frame starts
            DestroyDue();
            Time.Advance(deltaTime);
            Input.BeginFrame();

            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (Runs(mb) && !mb.m_started)
                {
                    mb.m_started = true;
                    object r = Call(mb, "Start", null);
                    if (r is IEnumerator routine)
                        mb.StartCoroutine(routine);
                }
            }

            foreach (Invocation inv in s_invokes.ToArray())
            {
                if (Time.time < inv.due || !s_invokes.Contains(inv))
                    continue;
                if (inv.repeat > 0)
                    inv.due += inv.repeat;
                else
                    s_invokes.Remove(inv);
                if (inv.target)
                    Call(inv.target, inv.method, null);
            }

            CallAll("Update");

            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                foreach (Coroutine c in mb.m_coroutines.ToArray())
                {
                    if (!mb || !mb.gameObject.active)
                        break;
                    if (c.Ready)
                        c.MoveNext();
                }
            }

            CallAll("LateUpdate");
            // Animations advance after LateUpdate here; in Unity the animation update comes before
            // LateUpdate, so a LateUpdate there already sees this frame's pose.
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.active)
                    continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c is Animation anim)
                        anim.Advance(deltaTime);
                    else if (c is AudioSource source)
                        source.Advance(deltaTime);
                }
            }
            GUI.BeginFrame();
            // OnGUI runs once a frame here; Unity may call it several times a frame, once per GUI
            // event such as layout and repaint.
            CallAll("OnGUI");

            DestroyDue();
            Input.EndFrame();
        }

        static void DestroyDue()
        {
            foreach (PendingDestroy pd in s_destroys.ToArray())
            {
                if (Time.time >= pd.due)
                {
                    s_destroys.Remove(pd);
                    DestroyNow(pd.target);
                }
            }
        }

        /// Steps frames of deltaTime until the given seconds have passed.
        public static void Run(float seconds, float deltaTime)
        {
            for (float t = 0; t < seconds - deltaTime * 0.5f; t += deltaTime)
                Step(deltaTime);
        }

        static bool Runs(MonoBehaviour mb)
        {
            return mb && mb.m_awoken && mb.m_enabled && mb.gameObject.active;
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (Runs(mb) && mb.m_started)
                    Call(mb, method, null);
            }
        }

        static void Awake(MonoBehaviour mb)
        {
            mb.m_awoken = true;
            Call(mb, "Awake", null);
        }

        internal static void Added(Component c)
        {
            if (Loading || !(c is MonoBehaviour mb) || !c.gameObject.active)
                return;
            Awake(mb);
            if (mb.m_enabled)
                Call(mb, "OnEnable", null);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_destroyed || go.m_active == value)
                return;
            go.m_active = value;
            if (Loading)
                return;
            foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToArray())
            {
                if (value)
                {
                    if (!mb.m_awoken)
                        Awake(mb);
                    if (mb.m_enabled && go.m_active)
                        Call(mb, "OnEnable", null);
                }
                else
                {
                    if (mb.m_enabled && mb.m_awoken)
                        Call(mb, "OnDisable", null);
                    mb.StopAllCoroutines();
                }
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.m_enabled == value)
                return;
            b.m_enabled = value;
            if (b is MonoBehaviour mb && mb.m_awoken && b.gameObject.active && !Loading)
                Call(mb, value ? "OnEnable" : "OnDisable", null);
        }

        static MethodInfo Find(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1)
                    .OrderByDescending(m => m.GetParameters().Length)
                    .FirstOrDefault();
            }
            s_methods[(type, name)] = found;
            return found;
        }

        /// What the scripts threw: as in Unity, an exception is logged and the frame goes on.
        public static List<Exception> Errors = new List<Exception>();

        internal static void Fail(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e);
        }

        /// Calls a method of a behaviour by name, with no argument or the one given. Null when it has none.
        public static object Call(MonoBehaviour target, string method, object value)
        {
            MethodInfo m = Find(target.GetType(), method);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Fail(e.InnerException);
                return null;
            }
        }

        /// SendMessage: every behaviour of an active object that has the method, disabled ones too.
        internal static bool Send(GameObject go, string method, object value)
        {
            if (!go.active)
                return false;
            bool received = false;
            foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.m_destroyed || Find(mb.GetType(), method) == null)
                    continue;
                received = true;
                Call(mb, method, value);
            }
            return received;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_destroys.Add(new PendingDestroy { target = obj, due = Time.time + t });
        }

        static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in go.transform.Hierarchy().Reverse().ToArray())
                {
                    foreach (Component c in g.m_components.ToArray())
                        DestroyComponent(c);
                    g.m_destroyed = true;
                    s_objects.Remove(g);
                }
                if (go.transform.m_parent != null)
                    go.transform.m_parent.m_children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.m_components.Remove(c);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_awoken && mb.m_enabled && mb.gameObject.active)
                    Call(mb, "OnDisable", null);
                if (mb.m_awoken)
                    Call(mb, "OnDestroy", null);
                mb.StopAllCoroutines();
                s_invokes.RemoveAll(i => i.target == mb);
                s_behaviours.Remove(mb);
            }
            c.m_destroyed = true;
        }

        /// Sends OnApplicationPause / OnApplicationQuit as the phone would.
        public static void Broadcast(string method, object value)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (Runs(mb))
                    Call(mb, method, value);
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original)
        {
            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            bool loading = Loading;
            Loading = true;
            GameObject copy = CloneObject(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            }
            Loading = loading;
            if (!Loading)
            {
                foreach (GameObject go in copy.transform.Hierarchy().ToArray())
                {
                    foreach (Component c in go.m_components.ToArray())
                        Added(c);
                }
            }
            return map[original];
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_active = source.m_active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.m_parent = parent;
                parent.m_children.Add(copy.transform);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.localRotation = source.transform.localRotation;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed)
                    continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_children)
                CloneObject(child.gameObject, copy.transform, map);
            return copy;
        }

        static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Engine).Assembly;
        }

        /// Copies what Unity serializes: public and [SerializeField] fields of scripts, and the whole
        /// state of the stand-ins' own components. References into the copied hierarchy are remapped.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour bf && to is Behaviour bt)
                bt.m_enabled = bf.m_enabled;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsEngineType(t) && !Serialized(f))
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, !IsEngineType(t)));
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral)
                return false;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializedType(f.FieldType);
        }

        static bool SerializedType(Type t)
        {
            if (t.IsArray)
                return SerializedType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return SerializedType(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsSerializable && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, bool deep)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsValueType || value is string || value is Delegate)
                return value;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, deep), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                    copy.Add(CopyValue(item, map, deep));
                return copy;
            }
            if (deep && type.IsSerializable)
            {
                object copy = Activator.CreateInstance(type, true);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (Serialized(f))
                        f.SetValue(copy, CopyValue(f.GetValue(value), map, deep));
                }
                return copy;
            }
            return value;
        }
    }
}
