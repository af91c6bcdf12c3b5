// Stand-in for Unity's player loop (Unity is not rebuilt): the host drives frames one at a time.
// A frame: pending Starts, Update, coroutines and Invokes (game time), LateUpdate, end-of-frame
// waits, then the objects destroyed during the frame go (OnDisable/OnDestroy then).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal double until;
        internal bool done;
    }

    public static class Engine
    {
        private sealed class Invocation
        {
            public MonoBehaviour owner;
            public string name;
            public double due;
            public int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<Object> doomed = new List<Object>();

        public static float FrameTime { get; set; } = 1f / 30f;

        public static bool QuitRequested { get; set; }

        public static IEnumerable<GameObject> AllObjects
        {
            get { return objects.FindAll(o => !o.destroyed); }
        }

        public static void Frame()
        {
            // There is no FixedUpdate, physics or rendering step in this frame, unlike Unity's
            // player loop.
            Time.BeginFrame();
            Input.BeginFrame();
            RunStarts();
            Broadcast("Update");
            RunCoroutines(false);
            RunInvokes();
            Broadcast("LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            for (double passed = 0; passed < seconds - 1e-6 && !QuitRequested; passed += FrameTime)
            {
                Frame();
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentTransform == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invocations.Clear();
            doomed.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            PlayerPrefs.Reload();
            Screen.orientation = ScreenOrientation.AutoRotation;
            Social.Active = null;
            StandIn.Clear();
        }

        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.active && !mb.destroyed)
                {
                    Messages.Call(mb, "OnApplicationPause", paused);
                }
            }
        }

        internal static void ApplicationQuit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.active && !mb.destroyed)
                {
                    Messages.Call(mb, "OnApplicationQuit");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.active && !mb.destroyed)
                {
                    Messages.Call(mb, message);
                }
            }
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (!mb.started && mb.active && !mb.destroyed && !mb.pendingDestroy)
                    {
                        mb.started = any = true;
                        Messages.Call(mb, "Start");
                    }
                }
            }
        }

        // Brings Awake/OnEnable/OnDisable in line with the script's enabled flag and its object's state.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.destroyed)
            {
                return;
            }
            if (!mb.awoken && mb.gameObject.activeInHierarchy)
            {
                mb.awoken = true;
                Messages.Call(mb, "Awake");
            }
            bool should = mb.enabledFlag && mb.gameObject.activeInHierarchy && !mb.destroyed;
            if (should && !mb.active)
            {
                mb.active = true;
                Messages.Call(mb, "OnEnable");
            }
            else if (!should && mb.active)
            {
                mb.active = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (go.activeInHierarchy == was)
            {
                return;
            }
            if (was)
            {
                Deactivate(go);
            }
            else
            {
                Activate(go);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Refresh(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Activate(child.gameObject);
            }
        }

        // Deactivated scripts get OnDisable and lose their coroutines.
        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Refresh(mb);
                    StopCoroutines(mb, r => true);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        internal static void Send(MonoBehaviour mb, string name, object value)
        {
            Type type = mb.GetType();
            MethodInfo one = Messages.Find(type, name, 1), none = Messages.Find(type, name, 0);
            if (one != null && (value != null || none == null))
            {
                Messages.Invoke(mb, one, new[] { value });
            }
            else if (none != null)
            {
                Messages.Invoke(mb, none, new object[0]);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner) && which(c))
                {
                    c.done = true;
                }
            }
        }

        // Runs the coroutine up to its next wait; a yielded IEnumerator runs nested inside it.
        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = top.Current;
                c.frame = Time.frameCount;
                c.until = Time.now + (c.wait is WaitForSeconds w ? w.seconds : 0);
                return;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || (c.wait is WaitForEndOfFrame) != endOfFrame)
                {
                    continue;
                }
                if (c.owner.destroyed)
                {
                    c.done = true;
                }
                else if (endOfFrame || (c.frame < Time.frameCount && Time.now >= c.until - 1e-6 && (!(c.wait is Coroutine k) || k.done)))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Invoke(MonoBehaviour owner, string name, float delay)
        {
            invocations.Add(new Invocation { owner = owner, name = name, due = Time.now + delay, frame = Time.frameCount });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            invocations.RemoveAll(i => ReferenceEquals(i.owner, owner) && (name == null || i.name == name));
        }

        private static void RunInvokes()
        {
            invocations.RemoveAll(i => i.owner.destroyed);
            foreach (Invocation i in invocations.OrderBy(i => i.due).ToArray())
            {
                if (i.frame < Time.frameCount && Time.now >= i.due - 1e-6 && invocations.Remove(i) && !i.owner.destroyed)
                {
                    Messages.Call(i.owner, i.name);
                }
            }
        }

        internal static void MarkDestroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed && !obj.pendingDestroy)
            {
                obj.pendingDestroy = true;
                doomed.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            while (doomed.Count > 0)
            {
                Object[] batch = doomed.ToArray();
                doomed.Clear();
                Array.ForEach(batch, DestroyNow);
            }
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            // A Transform is skipped silently here; Unity also refuses to destroy a Transform, but
            // it logs an error when asked to.
            if (ReferenceEquals(obj, null) || obj.destroyed || obj is Transform)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<Component> all = new List<Component>();
                CollectComponents(go, all);
                all.ForEach(c => Retire(c, true, false));
                all.ForEach(c => Retire(c, false, true));
                go.transform.Attach(null);
                all.ForEach(c => c.destroyed = c.gameObject.destroyed = true);
            }
            else if (obj is Component c)
            {
                Retire(c, true, true);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void CollectComponents(GameObject go, List<Component> all)
        {
            all.AddRange(go.components);
            foreach (Transform child in go.transform.children)
            {
                CollectComponents(child.gameObject, all);
            }
        }

        private static void Retire(Component c, bool disable, bool destroy)
        {
            if (!(c is MonoBehaviour mb))
            {
                return;
            }
            if (disable && mb.active)
            {
                mb.active = false;
                Messages.Call(mb, "OnDisable");
            }
            if (destroy)
            {
                StopCoroutines(mb, r => true);
                CancelInvoke(mb, null);
                if (mb.awoken)
                {
                    Messages.Call(mb, "OnDestroy");
                }
            }
        }
    }
}
