// Stand-in for the Unity engine: a plain object tree with only the members the plugin, the start
// and the tests call. Nothing is rendered and no physics runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj.destroyed;
        }

        /// <summary>
        /// Only names and the child hierarchy are copied here, with no components, and
        /// instantiateInWorldSpace is ignored; Unity's Instantiate copies the components as well.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            GameObject clone = CloneTree((GameObject)(Object)original, parent);
            clone.name = original.name + "(Clone)";
            return (T)(Object)clone;
        }

        private static GameObject CloneTree(GameObject original, Transform parent)
        {
            GameObject clone = new GameObject(original.name);
            clone.transform.SetParent(parent, false);
            for (int i = 0; i < original.transform.childCount; i++)
            {
                CloneTree(original.transform.GetChild(i).gameObject, clone.transform);
            }
            return clone;
        }

        /// <summary>
        /// Destruction is immediate here: the object leaves its parent or GameObject and tests
        /// false at once, and a destroyed GameObject's children and components are not marked.
        /// Unity destroys at the end of the frame and takes the children and components with the
        /// object.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                gameObject.transform.SetParent(null, false);
            if (obj is Component component)
                component.gameObject.components.Remove(component);
            obj.destroyed = true;
        }

        internal void RunAwake()
        {
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public GameObject() : this("New Game Object")
        {
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            component.RunAwake();
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// includeInactive is ignored here, because nothing is ever inactive.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            CollectInChildren(this, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject obj, List<T> found) where T : Component
        {
            found.AddRange(obj.components.OfType<T>());
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                CollectInChildren(obj.transform.GetChild(i).gameObject, found);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            return parent == null ? 0 : parent.children.IndexOf(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            instance.RunAwake();
            return instance;
        }
    }

    // Reads the placeholder bundle: one asset path a line. A listed path gives one blank asset named
    // after its file, the same object each time; an unlisted path gives null.
    public class AssetBundle : Object
    {
        private readonly HashSet<string> paths = new HashSet<string>();
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                        bundle.paths.Add(line.Trim());
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string path) where T : Object, new()
        {
            if (!paths.Contains(path))
                return null;
            if (!assets.TryGetValue(path, out Object asset))
            {
                string file = path.Split('/', '\\').Last();
                asset = new T { name = file.Substring(0, file.LastIndexOf('.')) };
                assets.Add(path, asset);
            }
            return (T)asset;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, never null; Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = Array.Empty<Transform>();
        public Mesh sharedMesh;
    }

    public class AnimationCurve
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
