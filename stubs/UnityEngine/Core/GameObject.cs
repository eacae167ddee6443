// Stand-in for UnityEngine.GameObject: components, activation, lookup by name, primitives, BroadcastMessage,
// and the hierarchy copy behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = typeof(Transform);
            foreach (Type type in components)
                if (typeof(Transform).IsAssignableFrom(type))
                    transformType = type;
            m_Transform = (Transform)Activator.CreateInstance(transformType, true);
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineHost.s_GameObjects.Add(this);
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type))
                    AddComponent(type);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a tag that is not defined
        /// in its tag manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag)
        {
            // A tag that is not defined just compares unequal here; Unity also logs an error for
            // it.
            return this.tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf)
                        return false;
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            m_ActiveSelf = value;
            EngineHost.RefreshHierarchy(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // Neither [RequireComponent] nor [DisallowMultipleComponent] is honoured here; Unity
            // adds the required components first and refuses a second copy of a disallowed
            // component. Unity also does not let a second Transform be added.
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineHost.s_Behaviours.Add(behaviour);
                EngineHost.Refresh(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c))
                    found.Add(c);
            return found.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            Collect(this, found, false, true);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            // The object it is called on is always searched, active or not; its children only when active.
            foreach (Component c in m_Components)
                if (c is T own)
                    return own;
            List<T> found = new List<T>();
            Collect(this, found, true, includeInactive);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, found, true, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (Component c in t.m_GameObject.m_Components)
                        if (c is T found)
                            return found;
            return default(T);
        }

        static void Collect<T>(GameObject go, List<T> found, bool children, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            foreach (Component c in go.m_Components)
                if (c is T t)
                    found.Add(t);
            if (children)
                foreach (Transform child in go.m_Transform.m_Children)
                    Collect(child.m_GameObject, found, true, includeInactive);
        }

        // ---- lookup, primitives, messages ----

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.s_GameObjects)
            {
                if (!go.activeInHierarchy)
                    continue;
                if (go.name == name)
                    return go;
                if (name.Contains('/') && go.m_Transform.m_Parent == null)
                {
                    string[] parts = name.TrimStart('/').Split('/', 2);
                    if (go.name == parts[0])
                    {
                        Transform t = go.m_Transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy)
                            return t.gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // The mesh is empty and carries only the type's name, unlike Unity's built-in
            // primitive meshes, which have real geometry.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            // Only spheres and cubes get a collider here; Unity also gives capsules and cylinders
            // a CapsuleCollider and planes and quads a MeshCollider.
            if (type == PrimitiveType.Sphere)
                go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Cube)
                go.AddComponent<BoxCollider>();
            return go;
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
            {
                for (Type t = behaviour.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo method = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        m => m.Name == methodName && (m.GetParameters().Length == 0
                            || (m.GetParameters().Length == 1 && (parameter == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(parameter)))));
                    if (method == null)
                        continue;
                    received = true;
                    EngineHost.Invoke(behaviour, method, method.GetParameters().Length == 0 ? null : new object[] { parameter });
                    break;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // ---- hierarchy copy for Instantiate ----

        // Copies source and its descendants with their components (without running any of their messages) and
        // returns the map from every original GameObject and Component to its copy. References held by the
        // copied components to objects inside the source hierarchy, also in arrays and lists, are pointed at
        // the copies; arrays and lists are copied so clones never share them.
        internal static Dictionary<Object, Object> CloneHierarchy(GameObject source)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> copies = new List<Component>();
            CopyObjects(source, null, map, copies);
            foreach (Component copy in copies)
            {
                if (copy is Transform)
                    continue;
                for (Type t = copy.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.FieldType.IsValueType)
                            field.SetValue(copy, Remap(field.GetValue(copy), map, 0));
            }
            return map;
        }

        static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> copies)
        {
            GameObject go = (GameObject)source.MemberwiseClone();
            go.AssignNewInstanceID();
            go.m_DontDestroyOnLoad = false;
            go.m_Components = new List<Component>();
            map[source] = go;
            EngineHost.s_GameObjects.Add(go);
            foreach (Component c in source.m_Components)
            {
                Component copy = (Component)c.CloneObject();
                copy.AssignNewInstanceID();
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
                copies.Add(copy);
                if (copy is MonoBehaviour behaviour)
                {
                    behaviour.ResetEngineState();
                    EngineHost.s_Behaviours.Add(behaviour);
                }
            }
            go.m_Transform = (Transform)map[source.m_Transform];
            go.m_Transform.m_Parent = parent;
            go.m_Transform.m_Children = new List<Transform>();
            parent?.m_Children.Add(go.m_Transform);
            foreach (Transform child in source.m_Transform.m_Children)
                CopyObjects(child.m_GameObject, go.m_Transform, map, copies);
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value is Object o)
                return map.TryGetValue(o, out Object copy) ? copy : value;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (!array.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(Remap(copy.GetValue(i), map, depth), i);
                return copy;
            }
            Type type = value?.GetType();
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type, list.Count);
                foreach (object item in list)
                    copy.Add(Remap(item, map, depth));
                return copy;
            }
            // Instances of the game's own [Serializable] classes are copied too, as the engine's serializer
            // does (to its depth limit of 10).
            if (type != null && type.IsClass && type.IsSerializable && depth < 10 && type.Assembly != typeof(object).Assembly
                && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = s_MemberwiseClone.Invoke(value, null);
                for (Type t = type; t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.FieldType.IsValueType)
                            field.SetValue(copy, Remap(field.GetValue(copy), map, depth + 1));
                return copy;
            }
            return value;
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
