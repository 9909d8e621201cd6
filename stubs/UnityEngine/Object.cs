// Stand-in for the Unity engine (not rebuilt): objects, components and the scene, with only the
// members that src/ and the start call. Engine scenes and prefabs are not written, so art that a
// scene or prefab would hold is a blank placeholder (see Resources.Load).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public string name { get; set; }

        // Unity destroys at the end of the frame; here at once, which the callers cannot tell apart.
        public static void Destroy(Object obj)
        {
            if (obj != null && !obj.m_destroyed)
            {
                obj.m_destroyed = true;
                obj.OnDestroyed();
            }
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        // The stand-in loads no other scene, so every object stays anyway.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // Only placeholder art is instantiated here: the copy is a blank placeholder in the scene.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject prefab = original as GameObject;
            return new GameObject(prefab.name + "(Clone)") { m_placeholder = prefab.m_placeholder } as T;
        }

        internal virtual void OnDestroyed()
        {
        }
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> s_scene = new List<GameObject>();

        internal readonly List<Component> m_components = new List<Component>();
        internal readonly List<GameObject> m_children = new List<GameObject>();
        internal GameObject m_parent;
        // Placeholder art: a blank object that makes any child or component asked of it.
        internal bool m_placeholder;

        public GameObject(string name) : this(name, true)
        {
        }

        // An asset (a prefab) is not in the scene until it is instantiated.
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            AddComponent<Transform>();
            if (inScene)
            {
                s_scene.Add(this);
            }
        }

        public Transform transform
        {
            get { return GetComponent<Transform>(); }
        }

        public static GameObject Find(string name)
        {
            return s_scene.Find(gameObject => gameObject.name == name);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            if (component is Transform)
            {
                // A RectTransform takes the place of the plain Transform, as in Unity.
                m_components.RemoveAll(other => other is Transform);
            }
            component.gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour)
            {
                StandIn.Add((MonoBehaviour)component);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            T component = (T)m_components.Find(other => other is T);
            if (component == null && m_placeholder)
            {
                component = AddComponent<T>();
            }
            return component;
        }

        internal override void OnDestroyed()
        {
            s_scene.Remove(this);
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            Array.ForEach(m_components.ToArray(), Destroy);
            Array.ForEach(m_children.ToArray(), Destroy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal override void OnDestroyed()
        {
            gameObject.m_components.Remove(this);
        }
    }

    public class Transform : Component
    {
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform Find(string name)
        {
            GameObject child = gameObject.m_children.Find(other => other.name == name);
            if (child == null && gameObject.m_placeholder)
            {
                child = new GameObject(name) { m_placeholder = true, m_parent = gameObject };
                gameObject.m_children.Add(child);
            }
            return child == null ? null : child.transform;
        }
    }

    public class RectTransform : Transform
    {
        // Computed from anchors in Unity (100 by 100 when new); the stand-in keeps it as set.
        public Rect rect { get; set; } = new Rect(0, 0, 100, 100);
    }

    public class MonoBehaviour : Component
    {
        internal bool m_started;

        public void StartCoroutine(System.Collections.IEnumerator routine)
        {
            StandIn.StartCoroutine(this, routine);
        }
    }

    public class Canvas : Component
    {
    }

    public class Texture2D : Object
    {
    }

    public class AssetBundle : Object
    {
    }
}
