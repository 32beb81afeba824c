// Stand-in for FishNet's scene manager (FishNet.Managing.Scened): a lookup by name loads a new copy
// of the scene (scenes are stacked); a lookup by handle puts the connection into that loaded scene.
// OnLoadEnd follows on a later frame with the scenes newly loaded and the connections they were loaded for.
using System;
using System.Collections.Generic;
using FishNet.Connection;
using UnityEngine.SceneManagement;

namespace FishNet.Managing.Scened
{
    public class SceneManager
    {
        public event Action<SceneLoadEndEventArgs> OnLoadEnd;

        public void SetMoveClientObjects(bool value) { }

        public void LoadConnectionScenes(NetworkConnection conn, SceneLoadData sceneLoadData) =>
            LoadConnectionScenes(new[] { conn }, sceneLoadData);

        public void LoadConnectionScenes(NetworkConnection[] conns, SceneLoadData sceneLoadData)
        {
            SceneLookupData lookup = sceneLoadData.SceneLookupDatas[0];
            NetworkManager.Send(() =>
            {
                var loaded = new List<Scene>();
                if (lookup.Handle == 0)
                    loaded.Add(UnityEngine.SceneManagement.SceneManager.LoadScene(lookup.Name));
                OnLoadEnd?.Invoke(new SceneLoadEndEventArgs { QueueData = new LoadQueueData { Connections = conns }, LoadedScenes = loaded.ToArray() });
            });
        }
    }

    public class SceneLookupData
    {
        public int Handle;
        public string Name;
        public SceneLookupData(int handle, string name) => (Handle, Name) = (handle, name);
    }

    public enum ReplaceOption { All, OnlineOnly, None }

    public class LoadOptions
    {
        public LocalPhysicsMode LocalPhysics;
        public bool AllowStacking;
        public bool AutomaticallyUnload;
    }

    public class SceneLoadData
    {
        public SceneLookupData[] SceneLookupDatas;
        public ReplaceOption ReplaceScenes;
        public LoadOptions Options = new LoadOptions();
        public SceneLoadData(SceneLookupData lookup) => SceneLookupDatas = new[] { lookup };
    }

    public class LoadQueueData
    {
        public NetworkConnection[] Connections;
    }

    public struct SceneLoadEndEventArgs
    {
        public LoadQueueData QueueData;
        public Scene[] LoadedScenes;
    }
}
