// A plain stand-in for Unity's engine, written for this project: GameObject with its components,
// layer, tag and active state. It leaves out Find, SendMessage, static tag lookups and scenes as
// objects; a GameObject is either in the running scene or part of a prefab asset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool inScene;
        internal bool dontDestroyOnLoad;
        int layerValue;
        string tagValue = "Untagged";

        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, !EngineLoop.buildingAssets) { }

        internal GameObject(string name, bool addToScene)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            if (addToScene) EngineLoop.AddToScene(this);
        }

        /// <summary>
        /// This stub's layer takes any int. Unity accepts only 0 to 31 and reports an error for any
        /// other value.
        /// </summary>
        public int layer
        {
            get { return layerValue; }
            set { layerValue = value; }
        }

        public string tag
        {
            get { return tagValue; }
            set
            {
                if (!ProjectSettings.tags.Contains(value)) throw new UnityException("Tag: " + value + " is not defined.");
                tagValue = value;
            }
        }

        public bool CompareTag(string tag) { return tagValue == tag; }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (!inScene) return;
            if (!wasActive && activeInHierarchy) EngineLoop.Activate(this);
            else if (wasActive && !activeInHierarchy) EngineLoop.StopInactiveCoroutines();
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            Attach(component);
            Serialization.FillNullFields(component);
            if (inScene)
            {
                component.OnEnterScene();
                if (activeInHierarchy) EngineLoop.Activate(this);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found && !component.isDestroyed) return found;
            }
            return default;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && !component.isDestroyed) return component;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            CollectComponents(found, false);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectComponents(found, true);
            return found.ToArray();
        }

        void CollectComponents<T>(List<T> found, bool withChildren)
        {
            foreach (Component component in components)
            {
                if (component is T match && !component.isDestroyed) found.Add(match);
            }
            if (!withChildren) return;
            foreach (Transform child in transform.children)
            {
                if (child.gameObject.activeSelf) child.gameObject.CollectComponents(found, true);
            }
        }

        /// <summary>
        /// This stub also returns components on inactive GameObjects. Unity's GetComponentInParent
        /// without includeInactive searches only active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
