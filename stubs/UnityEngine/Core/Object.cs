// Stand-in for UnityEngine.Object: name, instance id, Instantiate, Destroy and the "destroyed equals null" rule.
// Clone hook for other stand-ins: `protected internal virtual Object CloneObject()` returns the copy that
// Instantiate hands out for an Object that is neither a GameObject nor a Component (Mesh, Material, ...) and the
// copy of each component when a GameObject is cloned; it defaults to MemberwiseClone. Override it to deep-copy
// arrays or reset state; the copy's instance id, name and "(Clone)" suffix are set by Instantiate afterwards.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID;

        int m_InstanceID;
        internal bool m_Destroyed;

        public Object()
        {
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
        }

        public virtual string name { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        protected internal virtual Object CloneObject()
        {
            return (Object)MemberwiseClone();
        }

        internal void AssignNewInstanceID()
        {
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
            m_Destroyed = false;
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, false, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component component)
                source = component.gameObject;
            if (source == null)
            {
                Object copy = original.CloneObject();
                copy.AssignNewInstanceID();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = GameObject.CloneHierarchy(source);
            GameObject root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            Transform from = source.transform, to = root.transform;
            if (parent != null && !setPose && !worldStays)
            {
                to.SetParentSilently(parent, false);
            }
            else
            {
                to.localPosition = from.position;
                to.localRotation = from.rotation;
                if (parent != null)
                    to.SetParentSilently(parent, true);
                if (setPose)
                {
                    to.position = position;
                    to.rotation = rotation;
                }
            }
            EngineHost.RefreshHierarchy(root);
            return map[original];
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
                EngineHost.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }
    }
}
