// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform) with its hierarchy and life cycle, the scene-side
// components that render nothing (Camera, TextMesh, Material), Physics that hits nothing, and the
// script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and converts
    /// to false, as in Unity.
    /// </summary>
    public class Object
    {
        private string _name;

        internal bool Destroyed { get; set; }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists.Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = x;
            bool yAlive = y;
            return xAlive && yAlive ? ReferenceEquals(x, y) : xAlive == yAlive;
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Returns the name alone, where Unity's ToString appends the type in parentheses, as in
        /// "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        /// <summary>
        /// Destroys a GameObject (with its children) or a component at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                // A Transform passed here is later destroyed together with its whole GameObject by
                // EngineHost.DestroyNow. Unity refuses to destroy a Transform and logs an error
                // instead.
                EngineHost.QueueDestroy(obj);
            }
        }

        /// <summary>
        /// Keeps the root GameObject of target (and all under it) through scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                // A child GameObject, or a component on one, marks its root as kept. Unity applies
                // DontDestroyOnLoad only to root GameObjects or components on them, and logs a
                // warning for any other.
                go.transform.root.gameObject.KeptOnLoad = true;
            }
        }

        /// <summary>
        /// The first component of type T on an active GameObject, or null.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineHost.LiveObjects())
            {
                if (go.activeInHierarchy)
                {
                    if (go is T found)
                    {
                        return found;
                    }
                    T component = go.GetComponent<T>();
                    if (component)
                    {
                        return component;
                    }
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (GameObject go in EngineHost.LiveObjects())
            {
                if (go.activeInHierarchy)
                {
                    // GetComponents yields components only, so when T is GameObject the result is
                    // empty. Unity's FindObjectsOfType<GameObject> returns the active GameObjects.
                    result.AddRange(go.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Copies a GameObject, or the GameObject of a component, with all its children and
        /// components. Fields of the copied components that point into the original hierarchy
        /// point to the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (!source)
            {
                throw new ArgumentException("The Object to instantiate is null.");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            // CloneFor copies components memberwise, so private and non-serialized fields carry
            // over to the copy too. Unity's Instantiate copies only serialized fields.
            GameObject copy = source.CloneInto(map, parent);
            copy.name = source.name + "(Clone)";
            foreach (Object clone in map.Values)
            {
                if (clone is Component component && !(clone is Transform))
                {
                    RemapFields(component, map);
                }
            }
            EngineHost.ActivateHierarchy(copy);
            return (T)map[original];
        }

        private static void RemapFields(Component component, Dictionary<Object, Object> map)
        {
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only a field that holds an Object itself is remapped. An array or list field
                    // stays shared with the original through the memberwise copy, while Unity
                    // gives the copy its own arrays and lists with remapped references.
                    if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object clone))
                    {
                        field.SetValue(component, clone);
                    }
                }
            }
        }

        /// <summary>
        /// A shallow copy, used by Instantiate.
        /// </summary>
        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    /// <summary>
    /// A named object in the scene, holding a Transform and other components.
    /// </summary>
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            activeSelf = true;
            Attach(new Transform());
            EngineHost.Register(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>
        /// A GameObject without components, not yet registered: the start of a copy.
        /// </summary>
        private GameObject(string name, bool active)
        {
            this.name = name;
            activeSelf = active;
        }

        internal bool KeptOnLoad { get; set; }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal List<Component> Components => _components;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds a component (and those it requires). Its Awake and OnEnable run at once, unless a
        /// scene is being built, or the GameObject is inactive.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (!(transform is RectTransform) && componentType == typeof(RectTransform))
                {
                    Transform old = transform;
                    RectTransform rect = new RectTransform();
                    rect.CopyFrom(old);
                    _components[0] = rect;
                    rect.gameObject = this;
                    transform = rect;
                }
                return transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineHost.Activate(behaviour);
            }
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            if (component is Transform t)
            {
                transform = t;
            }
            _components.Add(component);
        }

        internal void Detach(Component component)
        {
            _components.Remove(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component component in _components)
            {
                if (type.IsInstanceOfType(component) && !component.Destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component component in _components)
            {
                if (component is T match && !component.Destroyed)
                {
                    result.Add(match);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>
        /// The components of type T on this GameObject and all below it, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (includeInactive || go.activeInHierarchy)
            {
                result.AddRange(go.GetComponents<T>());
                foreach (Transform child in go.transform)
                {
                    Collect(child.gameObject, includeInactive, result);
                }
            }
        }

        /// <summary>
        /// Activates or deactivates the GameObject; components below it get Awake/OnEnable or
        /// OnDisable as their active state in the hierarchy changes.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                activeSelf = value;
                EngineHost.ActivateHierarchy(this);
            }
        }

        internal GameObject CloneInto(Dictionary<Object, Object> map, Transform parent)
        {
            GameObject copy = new GameObject(name, activeSelf);
            map[this] = copy;
            foreach (Component component in _components)
            {
                Component clone = component.CloneFor(copy);
                map[component] = clone;
                copy.Attach(clone);
            }
            EngineHost.Register(copy);
            copy.transform.Reparent(parent);
            foreach (Transform child in transform)
            {
                child.gameObject.CloneInto(map, copy.transform);
            }
            return copy;
        }
    }

    /// <summary>
    /// A part of a GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>
        /// A memberwise copy of this component for the copy of its GameObject.
        /// </summary>
        internal virtual Component CloneFor(GameObject owner)
        {
            Component clone = (Component)ShallowCopy();
            clone.gameObject = owner;
            return clone;
        }
    }

    /// <summary>
    /// A component that can be enabled and disabled.
    /// </summary>
    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    if (this is MonoBehaviour behaviour)
                    {
                        EngineHost.Activate(behaviour);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Base class of scripts. The player loop finds their messages (Awake, OnEnable, Start,
    /// Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit) by name, at any access level.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool On;
        internal bool Started;

        /// <summary>
        /// The coroutine is started even when the GameObject is inactive. Unity logs an error in
        /// that case and does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

        public void StopAllCoroutines() => EngineHost.StopCoroutines(this, null);

        internal override Component CloneFor(GameObject owner)
        {
            MonoBehaviour clone = (MonoBehaviour)base.CloneFor(owner);
            clone.Awoken = clone.On = clone.Started = false;
            return clone;
        }
    }

    public enum Space
    {
        World,
        Self
    }

    /// <summary>
    /// Position, rotation and scale relative to the parent, and the parent/child hierarchy.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => _parent == null ? this : _parent.root;

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// Moves this transform under parent (null: the scene root), keeping its world position,
        /// rotation and scale when worldPositionStays.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            Reparent(parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent != null ? parent.lossyScale : Vector3.one;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            if (gameObject != null)
            {
                EngineHost.ActivateHierarchy(gameObject);
            }
        }

        internal void Reparent(Transform parent)
        {
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 up => rotation * Vector3.up;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
            Vector3 p = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        /// <summary>
        /// The child with that name, or the descendant at a path such as "a/b".
        /// </summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        }

        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            _parent = other._parent;
            _children = other._children;
            foreach (Transform child in _children)
            {
                child._parent = this;
            }
            if (_parent != null)
            {
                _parent._children[_parent._children.IndexOf(other)] = this;
            }
        }

        internal override Component CloneFor(GameObject owner)
        {
            Transform clone = (Transform)base.CloneFor(owner);
            clone._children = new List<Transform>();
            clone._parent = null;
            return clone;
        }
    }

    /// <summary>
    /// The Transform of a UI element, placed by anchors in its parent's rectangle.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }

    /// <summary>
    /// A camera; nothing is rendered, so its target texture stays black.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
    }

    /// <summary>
    /// A shader, known by name only.
    /// </summary>
    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader carrying that name, a distinct object on each call. Unity
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            name = shader?.name;
        }

        public Texture mainTexture { get; set; }
    }

    /// <summary>
    /// A 3D text in the scene.
    /// </summary>
    public sealed class TextMesh : Component
    {
        public string text { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
    }

    /// <summary>
    /// There are no colliders in the stand-in: a ray hits nothing.
    /// </summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    /// <summary>
    /// AddComponent adds the required components first when the GameObject lacks them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent)
        {
            m_Type1 = requiredComponent2;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2)
        {
            m_Type2 = requiredComponent3;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
