/*
 * Each ServerRpc runs on the server for this object's owner and answers that owner through a
 * TargetRpc, which calls the matching HomeOnMn method in the lobby. roomId records the room the
 * server placed this player in, and LeaveRoomServerRpc clears it.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

/// <summary>
/// The player's own network object: carries the lobby's room requests to the server and its
/// answers back to the lobby.
/// </summary>
public class PlayerNetwork : NetworkBehaviour
{
    public string roomId;

    [ServerRpc]
    public void SetRoomIdServerRpc(string roomId)
    {
        // A duplicate id makes no room and answers RoomExist.
        if (RoomManager.Instance.CheckRoomExists(roomId))
        {
            TargetRoomExist(Owner);
            return;
        }
        RoomManager.Instance.CreateRoom(roomId, Owner);
        this.roomId = roomId;
        TargetCreateRoomComplete(Owner);
    }

    [ServerRpc]
    public void JoinRoomServerRpc(string roomId)
    {
        // Success sends no answer here; only a failed join answers RoomNotExist.
        if (RoomManager.Instance.JoinRoom(roomId, Owner))
        {
            this.roomId = roomId;
        }
        else
        {
            TargetRoomNotExist(Owner);
        }
    }

    /// <summary>
    /// With backToLobby (the match's Quit) the player is also sent back to the lobby.
    /// </summary>
    [ServerRpc]
    public void LeaveRoomServerRpc(bool backToLobby = false)
    {
        // Removal uses the stored roomId before it is cleared.
        RoomManager.Instance.RemovePlayerFromRoom(roomId, Owner);
        roomId = "";
        if (backToLobby)
        {
            TargetSetActiveCanvas(Owner, true);
        }
    }

    [TargetRpc]
    public void TargetSetActiveCanvas(NetworkConnection conn, bool active)
    {
        // Only the owning client's copy acts; any other copy, or a call addressed to another
        // connection, returns at once.
        if (!IsOwner || conn != Owner)
            return;
        if (active)
        {
            FindFirstObjectByType<HomeOnMn>().LoadLobbyScene();
        }
        else
        {
            FindFirstObjectByType<HomeOnMn>().LoadGameScene();
        }
    }

    [TargetRpc]
    private void TargetCreateRoomComplete(NetworkConnection conn)
    {
        if (!IsOwner || conn != Owner)
            return;
        FindFirstObjectByType<HomeOnMn>().CreateRoomComplete();
    }

    [TargetRpc]
    private void TargetRoomExist(NetworkConnection conn)
    {
        if (!IsOwner || conn != Owner)
            return;
        FindFirstObjectByType<HomeOnMn>().RoomExist();
    }

    [TargetRpc]
    private void TargetRoomNotExist(NetworkConnection conn)
    {
        if (!IsOwner || conn != Owner)
            return;
        FindFirstObjectByType<HomeOnMn>().RoomNotExist();
    }
}
