// Stand-in for the Unity engine (UnityEngine), which can't be had here: only the members that the
// mod calls. The scene is a list of live GameObjects; an asset bundle is a plain text file naming
// the assets that it holds, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine(message);
    }

    public class Object
    {
        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.RemoveFromScene();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        // Sends a message as Unity does: calls the method of that name, private or not, if any.
        internal void SendMessage(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> _scene = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            if (inScene)
            {
                lock (_scene) _scene.Add(this);
            }
        }

        public static GameObject Find(string name)
        {
            lock (_scene) return _scene.Find(gameObject => gameObject.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            component.SendMessage("Awake");
            return component;
        }

        internal void RemoveFromScene()
        {
            lock (_scene) _scene.Remove(this);
            _components.ForEach(component => component.SendMessage("OnDestroy"));
        }
    }

    public class AssetBundle : Object
    {
        private string[] _assetNames;

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? new AssetBundle { _assetNames = File.ReadAllLines(path) } : null;
        }

        // A prefab, not an object in the scene.
        public T LoadAsset<T>(string name) where T : Object
        {
            return Array.IndexOf(_assetNames, name) >= 0 ? new GameObject(name, false) as T : null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            _assetNames = new string[0];
        }
    }
}
