// Stand-in for UnityEngine.SceneManagement: scenes are named sets of objects. LoadScene makes a new
// copy of a named scene and raises sceneLoaded, on which the start puts the scene's objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal SceneData data;
        public string name => data?.name;
        public int handle => data?.handle ?? 0;
        public bool isLoaded => data is { loaded: true };
        public bool IsValid() => isLoaded;
    }

    internal class SceneData
    {
        internal string name;
        internal int handle;
        internal bool loaded = true;
    }

    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }

    public static class SceneManager
    {
        internal static List<Scene> scenes = new List<Scene>();
        internal static Scene active;
        static int handles;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void Reset()
        {
            scenes.Clear();
            active = default;
            sceneLoaded = null;
        }

        public static Scene GetSceneByName(string name) => scenes.FirstOrDefault(s => s.name == name);

        /// <summary>Loads a new copy of the named scene; the first scene loaded is the active one.</summary>
        public static Scene LoadScene(string name)
        {
            var scene = new Scene { data = new SceneData { name = name, handle = ++handles } };
            scenes.Add(scene);
            if (!active.IsValid())
                active = scene;
            sceneLoaded?.Invoke(scene, LoadSceneMode.Additive);
            return scene;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            bool was = go.live;
            go.ownScene = scene;
            if (was != go.live)
                Engine.Enable(go, go.live);
        }

        /// <summary>The scene's objects go with it.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            foreach (GameObject g in Engine.objects.Where(g => g.transform.parent == null && g.scene.data == scene.data).ToList())
                Engine.Destroy(g);
            scenes.RemoveAll(s => s.data == scene.data);
            scene.data.loaded = false;
            return new AsyncOperation();
        }
    }
}
