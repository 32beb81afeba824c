/*
 * Server-side grouping of client connections into rooms, each played in its own instance of the
 * OnlineMode scene. CreateRoom adds the owner, and JoinRoom adds more players and either loads a
 * fresh scene instance for the whole room or, when the room already has one, loads the new player
 * into it by handle and spawns their hole at once. A fresh load first puts the room in
 * pendingRooms; when the load ends, SceneManager_OnSceneLoaded matches the scene to that room,
 * spawns one owned hole per player plus an unowned game controller, and records the scene in
 * roomScenes. Disconnects and RemovePlayerFromRoom despawn the leaver's hole, then either unload
 * the scene of an emptied room or send the remaining player back to waiting. Both event handlers
 * are attached in OnStartServer and detached in OnStopServer.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Object;
using FishNet.Managing.Scened;
using FishNet.Object;
using FishNet.Transporting;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoomManager : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently woken instance is the one other code reaches.
    /// </summary>
    public static RoomManager Instance;
    /// <summary>
    /// Lookups are linear searches by RoomId; the first room with a matching id wins.
    /// </summary>
    private List<Room> rooms = new List<Room>();
    /// <summary>
    /// Rooms whose OnlineMode load has been requested but not yet assigned a scene. Entries are
    /// removed in SceneManager_OnSceneLoaded once holes and the game controller are spawned, or
    /// when the room empties first.
    /// </summary>
    private Dictionary<string, Room> pendingRooms = new Dictionary<string, Room>();
    /// <summary>
    /// Whether a room id is present here decides if JoinRoom reuses that room's scene or asks for a
    /// new one.
    /// </summary>
    private Dictionary<string, Scene> roomScenes = new Dictionary<string, Scene>();

    /// <summary>
    /// Prefab instantiated once per player and spawned with that player as owner.
    /// </summary>
    [SerializeField] private GameObject holeObject;
    /// <summary>
    /// Prefab spawned once per room scene with no owner; its GameControllerOn is kept on the room.
    /// </summary>
    [SerializeField] private GameObject gameCTL;

    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        ServerManager.OnRemoteConnectionState += ServerManager_OnRemoteConnectionState;
        // OnStopServer removes both handlers, so a server that is stopped and started again does
        // not run them twice.
        NetworkManager.SceneManager.OnLoadEnd += SceneManager_OnSceneLoaded;
        SceneManager.SetMoveClientObjects(true);
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        ServerManager.OnRemoteConnectionState -= ServerManager_OnRemoteConnectionState;
        NetworkManager.SceneManager.OnLoadEnd -= SceneManager_OnSceneLoaded;
    }

    private void SceneManager_OnSceneLoaded(SceneLoadEndEventArgs args)
    {
        foreach (Scene scene in args.LoadedScenes)
        {
            if (scene.name == "OnlineMode")
            {
                // Iterates a copy because pendingRooms.Remove runs inside the loop; changing the
                // dictionary while enumerating it directly would throw.
                foreach (var pendingRoom in pendingRooms.ToList())
                {
                    string roomId = pendingRoom.Key;
                    Room room = pendingRoom.Value;
                    // The scene goes to the room whose players it was loaded for. A room that already
                    // has a scene is skipped, so a later OnlineMode load never reassigns it.
                    if (!roomScenes.ContainsKey(roomId) && room.Players.Any(args.QueueData.Connections.Contains))
                    {
                        roomScenes[roomId] = scene;
                        Debug.Log($"Assigned scene {scene.name} (handle: {scene.handle}) to room {roomId}");
                        // Counts only players that have a FirstObject, so the spawn positions stay
                        // consecutive: the first such player gets (0,0,0), the second (5,0,5).
                        int i = 0;
                        foreach (var player in room.Players)
                        {
                            if (player.FirstObject != null)
                            {
                                Vector3 holeSpawnPos = 5f * new Vector3(i, 0, i);
                                GameObject hole = Instantiate(holeObject, holeSpawnPos, Quaternion.identity);
                                Spawn(hole, player, scene);
                                HoleControllerOn holeController = hole.GetComponent<HoleControllerOn>();
                                // When the prefab has no HoleControllerOn, the player gets no
                                // entry in holeObjects, and later lookups by that player find
                                // nothing.
                                if (holeController)
                                {
                                    holeController.ClientStartGame(player);
                                    holeController.roomId = roomId;
                                    holeController.ClientUpdateRoomID(player, roomId);
                                    room.holeObjects.Add(player, holeController);
                                    Debug.Log($"Spawned Hole for player {player.ClientId} in room {roomId} on scene {scene.handle}, object scene handle: {hole.scene.handle}");
                                }
                                PlayerNetwork pnw = player.FirstObject.GetComponent<PlayerNetwork>();
                                if (pnw != null)
                                {
                                    // Hides the canvas on that one client now that its hole
                                    // exists.
                                    pnw.TargetSetActiveCanvas(player, false);
                                }
                                i++;
                            }
                        }
                        GameObject gameCTLIns = Instantiate(gameCTL, Vector3.zero, Quaternion.identity);
                        Spawn(gameCTLIns, null, scene);
                        room.GameController = gameCTLIns.GetComponent<GameControllerOn>();
                        // With a single player the game is not started here; it starts when
                        // JoinRoom brings the count to 2.
                        if (room.GameController && room.Players.Count == 2)
                        {
                            room.GameController.InitializeGameForRoom(roomId);
                        }
                        // Removing the entry stops later OnlineMode loads from matching this room
                        // again.
                        pendingRooms.Remove(roomId);
                    }
                }
            }
        }
    }

    [Server]
    private void ServerManager_OnRemoteConnectionState(NetworkConnection conn, RemoteConnectionStateArgs args)
    {
        // Only a fully stopped connection counts as a departure; other state changes are ignored.
        if (args.ConnectionState != RemoteConnectionState.Stopped)
        {
            return;
        }

        try
        {
            Debug.Log($"Client {conn.ClientId} disconnected from server at {DateTime.Now}");
            var roomsToRemove = new List<Room>();
            foreach (var room in rooms.ToList())
            {
                if (room.Players.Contains(conn))
                {
                    if (room.holeObjects.TryGetValue(conn, out HoleControllerOn hole) && hole != null)
                    {
                        // The hole is despawned before its entry and the player are removed, so
                        // the owner's object does not outlive its membership.
                        hole.NetworkObject.Despawn();
                        room.holeObjects.Remove(conn);
                        Debug.Log($"Despawned HoleControllerOn for player {conn.ClientId} in room {room.RoomId}");
                    }
                    room.Players.Remove(conn);
                    Debug.Log($"Removed player {conn.ClientId} from room {room.RoomId}");
                    if (room.Players.Count == 0)
                    {
                        roomsToRemove.Add(room);
                        pendingRooms.Remove(room.RoomId);
                        if (roomScenes.ContainsKey(room.RoomId))
                        {
                            // The handle is logged before the entry is removed because the log
                            // reads it from roomScenes.
                            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(roomScenes[room.RoomId]);
                            Debug.Log($"Unloaded scene for room {room.RoomId} (handle: {roomScenes[room.RoomId].handle})");
                            roomScenes.Remove(room.RoomId);
                        }
                    }
                    else if (room.Players.Count > 0)
                    {
                        // Items are cleared only when someone stays behind; an emptied room just
                        // has its scene unloaded.
                        if (room.GameController != null)
                        {
                            room.GameController.DespawnAllItems();
                            Debug.Log($"Despawned all items in room {room.RoomId} due to player leave.");
                        }
                        // The remaining player is now Players[0] and goes back to waiting. If it
                        // has no hole yet, its scene is still loading and there is nothing to stop.
                        room.holeObjects.GetValueOrDefault(room.Players[0])?.ClientWaitGame(room.Players[0]);
                    }
                }
            }
            // Empty rooms are collected during the loop and removed afterwards.
            foreach (var room in roomsToRemove)
            {
                rooms.Remove(room);
                Debug.Log($"Room {room.RoomId} is empty and removed.");
            }
        }
        catch (Exception ex)
        {
            // The error is logged and swallowed, so any rooms after the failing one in that pass
            // are left unprocessed for this disconnect.
            Debug.LogError($"Error in ServerManager_OnRemoteConnectionState for client {conn.ClientId}: {ex.Message}\n{ex.StackTrace}");
        }
    }

    [Server]
    public bool CheckRoomExists(string roomId)
    {
        return rooms.FirstOrDefault(item => item.RoomId == roomId) != null;
    }

    [Server]
    public Room GetRoomById(string roomId)
    {
        return rooms.FirstOrDefault(item => item.RoomId == roomId);
    }

    [Server]
    public void CreateRoom(string roomId, NetworkConnection owner)
    {
        // A duplicate id is ignored without notice: the caller is not told, and the owner is not
        // added to the existing room.
        if (!CheckRoomExists(roomId))
        {
            Room newRoom = new Room(roomId);
            newRoom.Players.Add(owner);
            rooms.Add(newRoom);
            Debug.Log($"Room {newRoom.RoomId} created by {owner.ClientId}");
        }
    }

    [Server]
    public bool JoinRoom(string roomId, NetworkConnection player)
    {
        // Returns false for an unknown id or a room reporting IsFull; otherwise the player is
        // added before any scene work starts.
        if (!CheckRoomExists(roomId))
        {
            return false;
        }

        Room room = GetRoomById(roomId);
        if (room.IsFull)
        {
            return false;
        }

        room.Players.Add(player);
        Debug.Log($"Player {player.ClientId} joined room {roomId}");

        if (roomScenes.ContainsKey(roomId))
        {
            Scene scene = roomScenes[roomId];
            // Looking up by the stored handle puts the player into this room's existing instance
            // instead of loading another one by name.
            SceneLoadData sceneLoad = new SceneLoadData(new SceneLookupData(scene.handle, "")) // Use handle
            {
                ReplaceScenes = ReplaceOption.None,
                Options = new LoadOptions() { LocalPhysics = LocalPhysicsMode.Physics3D, AllowStacking = true, AutomaticallyUnload = true }
            };
            base.SceneManager.LoadConnectionScenes(player, sceneLoad);
            Debug.Log($"Loading player {player.ClientId} into existing OnlineMode scene (handle: {roomScenes[roomId].handle}) for room {roomId}");

            // Uses the count after the player was added, so a second player lands at (5,0,5),
            // matching the position the scene-load path gives the second player.
            Vector3 holeSpawnPos = 5f * new Vector3(room.Players.Count - 1, 0, room.Players.Count - 1);
            GameObject hole = Instantiate(holeObject, holeSpawnPos, Quaternion.identity);
            Spawn(hole, player, scene);
            HoleControllerOn holeController = hole.GetComponent<HoleControllerOn>();
            if (holeController)
            {
                holeController.ClientStartGame(player);
                holeController.roomId = roomId;
                holeController.ClientUpdateRoomID(player, roomId);
                room.holeObjects.Add(player, holeController);
                Debug.Log($"Spawned Hole for player {player.ClientId} in room {roomId} on scene {roomScenes[roomId].handle}, object scene handle: {hole.scene.handle}");
            }
            PlayerNetwork pnw = player.FirstObject.GetComponent<PlayerNetwork>();
            if (pnw != null)
            {
                pnw.TargetSetActiveCanvas(player, false);
            }

            // When the second player arrives, the game controller is initialized and every
            // player's hole is told to start.
            if (room.Players.Count == 2)
            {
                if (room.GameController)
                {
                    room.GameController.InitializeGameForRoom(roomId);
                }
                foreach (var p in room.Players)
                {
                    room.holeObjects[p].ClientStartGame(p);
                }
            }
        }
        else
        {
            // No scene yet, so a load is requested for every player in the room, not just the
            // newcomer.
            LoadOnlineModeSceneForRoom(roomId);
        }

        // True means the player was added; the scene and hole may still be on their way.
        return true;
    }

    [Server]
    public void RemovePlayerFromRoom(string roomId, NetworkConnection player)
    {
        if (!CheckRoomExists(roomId))
        {
            return;
        }

        Room room = GetRoomById(roomId);
        if (room.holeObjects.TryGetValue(player, out HoleControllerOn hole) && hole != null)
        {
            hole.NetworkObject.Despawn();
            room.holeObjects.Remove(player);
            Debug.Log($"Despawned HoleControllerOn for player {player.ClientId} in room {roomId}");
        }
        room.Players.Remove(player);
        // Unlike the disconnect handler, items are cleared even when the room ends up empty.
        room.GameController?.DespawnAllItems();
        Debug.Log($"Player {player.ClientId} left room {roomId}");

        if (room.Players.Count == 0)
        {
            rooms.Remove(room);
            pendingRooms.Remove(roomId);
            if (roomScenes.ContainsKey(roomId))
            {
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(roomScenes[roomId]);
                Debug.Log($"Unloaded scene for room {roomId} (handle: {roomScenes[roomId].handle})");
                roomScenes.Remove(roomId);
            }
            Debug.Log($"Room {roomId} removed (empty)");
            return;
        }

        // Always true after the early return above; the player now at index 0 is switched to
        // waiting if it already has a hole.
        if (room.Players.Count > 0)
        {
            room.holeObjects.GetValueOrDefault(room.Players[0])?.ClientWaitGame(room.Players[0]);
        }
    }

    [Server]
    private void LoadOnlineModeSceneForRoom(string roomId)
    {
        if (!CheckRoomExists(roomId))
        {
            return;
        }

        Room room = GetRoomById(roomId);
        // Registered before the load is requested so that SceneManager_OnSceneLoaded can find the
        // room when the load ends; an existing entry for the id is overwritten.
        pendingRooms[roomId] = room;

        // A lookup by name with AllowStacking set lets each room get its own copy of OnlineMode,
        // and LocalPhysicsMode.Physics3D gives each copy its own 3D physics scene.
        SceneLoadData sceneLoad = new SceneLoadData(new SceneLookupData(0, "OnlineMode"))
        {
            ReplaceScenes = ReplaceOption.None,
            Options = new LoadOptions() { LocalPhysics = LocalPhysicsMode.Physics3D, AllowStacking = true, AutomaticallyUnload = true }
        };

        // One load for all players together means their connections arrive in the same load event,
        // which is how SceneManager_OnSceneLoaded ties the scene to this room.
        base.SceneManager.LoadConnectionScenes(room.Players.ToArray(), sceneLoad);
        foreach (var player in room.Players)
        {
            player.FirstObject.GetComponent<PlayerNetwork>().TargetSetActiveCanvas(player, false);
            Debug.Log($"Loading new OnlineMode instance for player {player.ClientId} in room {roomId}");
        }
        base.SceneManager.SetMoveClientObjects(true);
    }

    [Server]
    public void CheckRoomPlayerCount(string roomId)
    {
        // Acts only at exactly two players; InitializeGameForRoom runs only if a controller is
        // already attached, and a new scene load is then requested for the room.
        if (CheckRoomExists(roomId) && GetRoomById(roomId).Players.Count == 2)
        {
            Debug.Log($"Room {roomId} has 2 players, initializing game.");
            Room room = GetRoomById(roomId);
            if (room.GameController)
            {
                room.GameController.InitializeGameForRoom(roomId);
            }
            LoadOnlineModeSceneForRoom(roomId);
        }
    }
}
