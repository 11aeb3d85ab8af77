// Stand-in for UnityEngine's object model (the engine can't be had here): Object with destroyed-equals-null,
// GameObject, Transform hierarchy and components with Unity's life cycle (Awake/OnEnable when first active,
// Start before the first Update, OnDisable, OnDestroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type requiredType;
        public RequireComponent(Type requiredComponent) { requiredType = requiredComponent; }
    }

    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original);

        public static bool operator ==(Object a, Object b)
        {
            var aNull = ReferenceEquals(a, null) || a.destroyed;
            var bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().Name})";
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;
        private bool activeInHierarchyValue;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.Objects.Add(this);
            AddComponentInternal(typeof(Transform));
            activeInHierarchyValue = true;
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeInHierarchyValue && !destroyed;

        public void SetActive(bool value)
        {
            activeSelfValue = value;
            RefreshActive();
        }

        /// <summary>
        /// Recomputes activity down the hierarchy, then fires Awake, OnEnable and OnDisable where it changed,
        /// so that the whole subtree is already active when the first of them runs.
        /// </summary>
        internal void RefreshActive()
        {
            var changed = new List<GameObject>();
            UpdateActive(changed);
            foreach (var go in changed)
                foreach (var c in go.components.ToArray()) (c as Behaviour)?.RefreshEnabled();
        }

        private void UpdateActive(List<GameObject> changed)
        {
            var parent = transform.parent;
            var now = activeSelfValue && (parent == null || parent.gameObject.activeInHierarchy) && !destroyed;
            if (now != activeInHierarchyValue)
            {
                activeInHierarchyValue = now;
                changed.Add(this);
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.UpdateActive(changed);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (typeof(Component).IsAssignableFrom(req.requiredType) && !req.requiredType.IsAbstract && GetComponent(req.requiredType) == null)
                    AddComponent(req.requiredType);
            return AddComponentInternal(type);
        }

        private Component AddComponentInternal(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            components.Add(component);
            component.OnAdded();
            (component as Behaviour)?.RefreshEnabled();
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, result);
        }

        /// <summary>
        /// Only the whole name is compared, so a path such as "Parent/Child" finds nothing here,
        /// whereas Unity's Find follows such paths down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) =>
            Engine.Objects.FirstOrDefault(o => !o.destroyed && o.activeInHierarchy && o.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Every primitive type gets the cube mesh and a BoxCollider here; Unity builds the
            // matching shape, such as a sphere mesh with a SphereCollider, or a quad mesh with a
            // MeshCollider.
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateCube();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        internal GameObject owner;
        internal event Action Destroying;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        internal virtual void OnAdded() { }
        internal void RaiseDestroying() => Destroying?.Invoke();

        /// <summary>Copies the state that a prefab clone keeps.</summary>
        internal virtual void CopyFrom(Component source, Func<object, object> remap)
        {
            for (var t = GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && Serialized(f)) f.SetValue(this, remap(f.GetValue(source)));
        }

        protected virtual bool Serialized(FieldInfo f) => true;
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;
        private bool enabledNow;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get => enabledValue;
            set { enabledValue = value; RefreshEnabled(); }
        }

        public bool isActiveAndEnabled => enabledValue && !destroyed && owner.activeInHierarchy;

        internal void RefreshEnabled()
        {
            if (!owner.activeInHierarchy || destroyed)
            {
                if (enabledNow) { enabledNow = false; Engine.Invoke(this, "OnDisable"); }
                return;
            }
            if (!awoken)
            {
                awoken = true;
                Engine.Invoke(this, "Awake");
            }
            var now = enabledValue && owner.activeInHierarchy && !destroyed;
            if (now == enabledNow) return;
            enabledNow = now;
            Engine.Invoke(this, now ? "OnEnable" : "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void OnAdded() => Engine.Behaviours.Add(this);

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(routine, this);

        /// <summary>
        /// Unity also serializes List&lt;T&gt; fields and fields whose type is a [Serializable]
        /// class, and it skips readonly fields; this check rejects the first two and accepts a
        /// public readonly field of a simple type.
        /// </summary>
        protected override bool Serialized(FieldInfo f)
        {
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            var t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                   || (t.IsValueType && t.Namespace == "UnityEngine");
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentValue;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value, true); }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == this) return;
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            gameObject.RefreshActive();
        }

        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void Translate(Vector3 translation) => position += rotation * translation;

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            var s = (Transform)source;
            localPosition = s.localPosition;
            localRotation = s.localRotation;
            localScale = s.localScale;
        }
    }
}
