// A plain stand-in for Unity's engine, written for this project: the base object with Unity's fake
// null, Instantiate, Destroy and DontDestroyOnLoad, and the script attributes. It leaves out instance
// ids, hide flags, FindObjectOfType and the other static lookups the scripts do not call.
using System;

namespace UnityEngine
{
    public class Object
    {
        internal bool isDestroyed;
        string objectName = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return objectName; }
        internal virtual void SetName(string value) { objectName = value ?? ""; }

        static bool IsNull(Object o) { return o is null || o.isDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : other is null && isDestroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Clone(SourceObject(original), position, rotation) as T;
        }

        static GameObject SourceObject(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject gameObject) return gameObject;
            throw new ArgumentException("Only GameObjects can be instantiated here: " + original.GetType().Name);
        }

        /// Destroys a GameObject with its children, or one component, at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) EngineLoop.pendingDestroys.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target is Component component ? component.gameObject : target as GameObject;
            if (gameObject != null) gameObject.transform.root.gameObject.dontDestroyOnLoad = true;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }
}
