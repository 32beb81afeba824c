/*
 * Sets up and clears the networked level for one room. On the server, InitializeGameForRoom stores
 * the room id, sends it to the owning client and starts InitGrid. InitGrid reads the map JSON,
 * spawns the pooled tile objects and then chains into LoadLevel. LoadLevel does the same for the
 * items and then moves the room's two holes to their starting points. listTF and listGrid record
 * what was spawned, so DespawnAllItems and DespawnItem can remove it later. On each instance,
 * Start waits for the OnlineMode scene and then looks up the parent transforms by tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Networking;

public class GameControllerOn : NetworkBehaviour
{
    /// <summary>
    /// Parent for spawned items, found by the "ListItem" tag once the scene has loaded; while it is
    /// null, items are left unparented.
    /// </summary>
    [SerializeField] private Transform TF_ListItem;
    [SerializeField] private Transform TF_ListTileMap;

    /// <summary>
    /// Every Awake overwrites this, so it refers to the most recently awoken controller.
    /// </summary>
    public static GameControllerOn Instance { get; private set; }
    public int totalItemsSpawned = 0;
    [SerializeField] private int totalItemsEaten = 0;
    private int playersReadyToRetry = 0;
    public string roomId;
    /// <summary>
    /// listTF tracks spawned item transforms and listGrid tracks spawned tile transforms; the
    /// despawn methods walk and clear both.
    /// </summary>
    public List<Transform> listTF = new List<Transform>();
    public List<Transform> listGrid = new List<Transform>();

    /// <summary>
    /// Two start points for the holes; LoadLevel gives them to the room's first two holes in a
    /// random order.
    /// </summary>
    private static List<Vector3> beginHolePos = new List<Vector3>
    {
        Vector3.zero,
        new Vector3(5f, 0, 5f),
    };

    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    private void Start()
    {
        StartCoroutine(WaitToGameSceneLoad());
    }

    private IEnumerator WaitToGameSceneLoad()
    {
        // WaitUntil checks the predicate every frame, so the log line repeats each frame until the
        // scene is valid and loaded.
        yield return new WaitUntil(() =>
        {
            var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("OnlineMode");
            bool isSceneLoaded = scene.IsValid() && scene.isLoaded;

            if (!isSceneLoaded)
                Debug.Log($"Waiting for OnlineMode scene to load for client {Owner.ClientId}");

            return isSceneLoaded;
        });

        Singleton<GameData>.Instance.m_currentLevel = 1;

        // Needs objects tagged "ListItem" and "ListGrid" in the loaded scene, because
        // FindGameObjectWithTag returns null when it finds none.
        TF_ListItem = GameObject.FindGameObjectWithTag("ListItem").transform;
        TF_ListTileMap = GameObject.FindGameObjectWithTag("ListGrid").transform;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Counters start from zero each time the server starts this object.
        totalItemsEaten = 0;
        playersReadyToRetry = 0;
    }

    [Server]
    public void InitializeGameForRoom(string roomId)
    {
        this.roomId = roomId;
        Singleton<GameData>.Instance.m_currentLevel = 1;
        // Sends the id to the owner's client, so the client copy of roomId matches the server
        // copy.
        SetRoomId(Owner, roomId);

        // Generate map then spawn items
        StartCoroutine(InitGrid());
    }

    [TargetRpc]
    private void SetRoomId(NetworkConnection conn, string roomId)
    {
        this.roomId = roomId;
    }


    [Server]
    public void DespawnAllItems()
    {
        foreach (Transform t in listTF)
        {
            // Unity's overloaded null check also skips entries whose objects were already
            // destroyed.
            if (t != null && t.gameObject != null)
            {
                NetworkObject networkObject = t.GetComponent<NetworkObject>();
                if (networkObject != null)
                {
                    networkObject.Despawn();
                }
            }
        }

        // The list is cleared only after the loop, because changing a list during foreach throws.
        listTF.Clear();
        totalItemsSpawned = 0;

        foreach (Transform t in listGrid)
        {
            if (t != null && t.gameObject != null)
            {
                NetworkObject networkObject = t.GetComponent<NetworkObject>();
                if (networkObject != null)
                {
                    networkObject.Despawn();
                }
            }
        }

        listGrid.Clear();
        Debug.Log("Despawned all items in room " + roomId);
    }

    [Server]
    private IEnumerator InitGrid()
    {
        // The file name comes from the level table entry for m_currentLevel; for example, a URLMap
        // of "map1" gives StreamingAssets/map1.json.
        string filePath = Path.Combine(Application.streamingAssetsPath,
            Singleton<GameData>.Instance.cSVLevelData[Singleton<GameData>.Instance.m_currentLevel].URLMap + ".json");
        bool dataLoaded = false;
        MapData mapData = new MapData();

        // A path with a scheme cannot be read through File, so UnityWebRequest fetches it instead;
        // plain paths go through File.Exists and ReadAllText.
        if (filePath.Contains("://"))
        {
            using UnityWebRequest www = UnityWebRequest.Get(filePath);
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.Success)
            {
                string dataAsJson = www.downloadHandler.text;
                mapData = JsonUtility.FromJson<MapData>(dataAsJson);
                dataLoaded = true;
            }
        }
        else
        {
            if (File.Exists(filePath))
            {
                string dataAsJson = File.ReadAllText(filePath);
                mapData = JsonUtility.FromJson<MapData>(dataAsJson);
                dataLoaded = true;
            }
        }

        // If the map fails to load, no tiles spawn and LoadLevel never starts, so items and hole
        // placement are skipped as well.
        if (dataLoaded)
        {
            foreach (var item in mapData.tiles)
            {
                foreach (var itemPos in item.posObject)
                {
                    ObjectPoolingManager.Instance.GetPoolingPrefabByName(item.name);
                    ItemGridController _item = ObjectPoolingManager.Instance.SpawnPooling(item.name, itemPos.position)
                        .GetComponent<ItemGridController>();
                    // The object is network-spawned before Init and parenting run on it.
                    this.Spawn(_item.gameObject);
                    _item.Init(itemPos.scale, itemPos.rotation);
                    if (TF_ListTileMap)
                    {
                        _item.gameObject.transform.SetParent(TF_ListTileMap);
                    }

                    listGrid.Add(_item.transform);
                }
            }

            // Item loading begins only after every tile in the map has been spawned.
            StartCoroutine(LoadLevel());
        }
    }

    [Server]
    private IEnumerator LoadLevel()
    {
        // Load từ file JSON
        string filePath = Path.Combine(Application.streamingAssetsPath,
            Singleton<GameData>.Instance.cSVLevelData[Singleton<GameData>.Instance.m_currentLevel].URLLevel + ".json");
        LevelData levelData = new LevelData();

        bool dataLoaded = false;

        if (filePath.Contains("://"))
        {
            // Dùng UnityWebRequest để đọc file từ StreamingAssets
            using UnityWebRequest www = UnityWebRequest.Get(filePath);
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.Success)
            {
                string dataAsJson = www.downloadHandler.text;
                levelData = JsonUtility.FromJson<LevelData>(dataAsJson);
                dataLoaded = true;
            }
        }
        else
        {
            if (File.Exists(filePath))
            {
                string dataAsJson = File.ReadAllText(filePath);
                levelData = JsonUtility.FromJson<LevelData>(dataAsJson);
                dataLoaded = true;
            }
        }

        if (dataLoaded)
        {
            foreach (var item in levelData.objects)
            {
                int temp = -1;

                foreach (var itemPos in item.posObject)
                {
                    ItemController _item = ObjectPoolingManager.Instance.SpawnPooling(item.name, itemPos.position)
                        .GetComponent<ItemController>();
                    // Each item is spawned over the network, recorded in listTF and activated
                    // before Init receives its scale, exp, rotation and roomId.
                    this.Spawn(_item.gameObject);
                    listTF.Add(_item.transform);
                    _item.gameObject.SetActive(true);
                    if (temp != -1)
                    {
                        _item.Init(itemPos.scale, itemPos.exp, itemPos.rotation, temp, roomId);
                    }
                    else
                    {
                        _item.Init(itemPos.scale, itemPos.exp, itemPos.rotation, temp, roomId);
                    }

                    if (TF_ListItem)
                    {
                        _item.gameObject.transform.SetParent(TF_ListItem);
                    }
                }
            }

            // Needs the room to hold at least two hole objects, because the first two values are
            // indexed directly.
            var room = RoomManager.Instance.GetRoomById(roomId);
            // Random.Range on ints excludes the upper bound, so rand is 0 or 1. With 0, hole 0
            // goes to the origin and hole 1 to (5,0,5); with 1 they swap.
            var rand = UnityEngine.Random.Range(0, beginHolePos.Count);
            var holeObjs = room.holeObjects.Values.ToList();
            holeObjs[0].transform.position = beginHolePos[rand == 0 ? 0 : 1];
            holeObjs[1].transform.position = beginHolePos[rand == 0 ? 1 : 0];
            Debug.Log("ResetPos!");
        }
    }

    [Server]
    public void DespawnItem(ItemController item)
    {
        // Only items tracked in listTF are handled, so an item that was already removed is
        // ignored.
        if (item != null && listTF.Contains(item.transform))
        {
            NetworkObject networkObject = item.GetComponent<NetworkObject>();
            if (networkObject != null)
            {
                networkObject.Despawn();
                // After the network despawn, the object goes back to the pool and leaves the
                // tracking list, and the spawn count drops by one.
                ObjectPoolingManager.Instance.DespawnPool(item.gameObject);
                listTF.Remove(item.transform);
                totalItemsSpawned--;
            }
        }
    }
}
