/*
 * Builds command scripts for the world and checks rooms through RoomManager.Instance, the latest
 * notices and counts of live components. Match connects to the local server, types and creates the
 * room, connects the peer, has it join and waits half a second for the match to start. Extra
 * clients beyond the peer are made by adding NetworkManager components to new objects, starting
 * their connections and calling JoinRoomServerRpc on their first network object. Which scene a
 * room is in is read from RoomManager's private roomScenes map and compared by handle.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet.Managing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static StartTests;

/// <summary>Create, join, leave, quit, disconnect and late join, with the peer as the other player.</summary>
public class RoomTests
{
    /// <summary>
    /// The 0.1 second wait lets the peer's connection finish before it joins; the 0.5 second one
    /// lets the match start.
    /// </summary>
    public static string[] Match(string room = "r1") =>
        Connect().Concat(new[] { $"type room {room}", "click create", "peer connect 127.0.0.1 7777", "wait 0.1", $"peer join {room}", "wait 0.5" }).ToArray();

    /// <summary>
    /// The colon is part of the prefix, so the default "notify" does not also match "notifyTxt"
    /// lines.
    /// </summary>
    static string Notice(World world, string field = "notify") => world.Output.Last(line => line.StartsWith(field + ":"));
    static int Count<T>() => Engine.Find<T>().Count();

    [Theory]
    [InlineData("", "notify: Room name cannot be empty!")]
    [InlineData("abcdefghijklmnop", "notify: Room name must be 15 characters or fewer!")]
    [InlineData("abcdefghijklmno", "notify: Room created successfully! Waiting for other players...")]
    public void CreateChecksTheName(string room, string notice)
    {
        World world = Play(Connect().Concat(new[] { $"type room {room}", "click create", "wait 0.1" }).ToArray());
        Assert.Equal(notice, Notice(world));
        // Only the accepted name, 15 characters long, moves to the room view; the empty name and
        // the 16-character one stay in the lobby.
        Assert.Equal(room.Length == 15, world.Output.Contains("leaveRoomBtn: shown") && world.Output.Contains("roomPanel: hidden"));
    }

    [Fact]
    public void CreateOfAnExistingRoomIsRefused()
    {
        // The peer creates r1, and the wait lets that land before the local client tries the same
        // name.
        World world = Play(Connect().Concat(new[] { "peer connect 127.0.0.1 7777", "wait 0.1", "peer create r1", "type room r1", "wait 0.1", "click create", "wait 0.1" }).ToArray());
        Assert.Equal("notify: Room already exists!", Notice(world));
        // The refused create adds no one, so r1 still holds just the peer.
        Assert.Single(RoomManager.Instance.GetRoomById("r1").Players);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void JoinStartsTheMatch(bool peerCreates)
    {
        // Either the peer creates r2 and the local client joins, or the local client creates r1
        // and the peer joins; both must end in the same started match.
        World world = peerCreates
            ? Play(Connect().Concat(new[] { "peer connect 127.0.0.1 7777", "wait 0.1", "peer create r2", "type room r2", "wait 0.1", "click join", "wait 0.5" }).ToArray())
            : Play(Match());
        Assert.Contains("canvasLobbyObject: hidden", world.Output);
        Assert.Equal("notifyTxt: Game Start!", Notice(world, "notifyTxt"));
        Assert.Equal(2, Count<HoleControllerOn>());
        Assert.Equal(1, Count<UIRender>());
        InOwnScene(peerCreates ? "r2" : "r1");
    }

    /// <summary>The room's holes and game controller are in the scene assigned to it.</summary>
    static void InOwnScene(string roomId)
    {
        Room room = RoomManager.Instance.GetRoomById(roomId);
        // Scenes are compared by handle, which the scene manager raises by one on every load, so
        // each room's scene has its own.
        Assert.All(room.holeObjects.Values.Select(hole => hole.gameObject).Append(room.GameController.gameObject), g => Assert.Equal(RoomScene(roomId).handle, g.scene.handle));
    }

    /// <summary>
    /// Indexing throws if the room has no scene entry.
    /// </summary>
    static Scene RoomScene(string roomId) => World.Get<Dictionary<string, Scene>>(RoomManager.Instance, "roomScenes")[roomId];

    [Fact]
    public void RoomsLoadingTogetherGetASceneEach()
    {
        // No wait separates the local create from the peer's, so both rooms' scenes load in the
        // same stretch.
        World world = Play(Connect().Concat(new[] { "type room r1", "click create", "peer connect 127.0.0.1 7777", "wait 0.1", "peer create r2" }).ToArray());
        NetworkManager[] others = { new GameObject("Third").AddComponent<NetworkManager>(), new GameObject("Fourth").AddComponent<NetworkManager>() };
        foreach (NetworkManager other in others)
            other.ClientManager.StartConnection();
        world.Wait(0.1f);
        // After the wait each extra client's first object carries its PlayerNetwork, through which
        // it joins a room directly.
        others[0].ClientManager.Connection.FirstObject.GetComponent<PlayerNetwork>().JoinRoomServerRpc("r1");
        others[1].ClientManager.Connection.FirstObject.GetComponent<PlayerNetwork>().JoinRoomServerRpc("r2");
        world.Wait(0.5f);
        // Two holes per room, four in all.
        Assert.Equal(4, Count<HoleControllerOn>());
        InOwnScene("r1");
        InOwnScene("r2");
        Assert.NotEqual(RoomScene("r1").handle, RoomScene("r2").handle);
    }

    [Fact]
    public void JoinOfAMissingOrFullRoomIsRefused()
    {
        // Joining r3 before anyone made it gives the missing-room notice.
        World world = Play(Connect().Concat(new[] { "type room r3", "click join", "wait 0.1" }).ToArray());
        Assert.Equal("notify: Room not exists!", Notice(world));
        world.Command("peer connect 127.0.0.1 7777");
        NetworkManager third = new GameObject("Third").AddComponent<NetworkManager>();
        third.ClientManager.StartConnection();
        world.Wait(0.1f);
        world.Command("peer create r3");
        world.Wait(0.1f);
        third.ClientManager.Connection.FirstObject.GetComponent<PlayerNetwork>().JoinRoomServerRpc("r3");
        world.Wait(0.5f);
        // Clearing the output ensures the notice found below comes from this second join and not
        // the first.
        world.Output.Clear();
        // The room field still holds r3, which now has the peer and the third client; the full
        // room gives the same notice as a missing one.
        world.Command("click join");
        world.Wait(0.1f);
        Assert.Equal("notify: Room not exists!", Notice(world));
        // The refused join leaves r3 at two players.
        Assert.Equal(2, RoomManager.Instance.GetRoomById("r3").Players.Count);
    }

    [Fact]
    public void LeaveFromTheLobbyRemovesTheRoom()
    {
        World world = Play(Connect().Concat(new[] { "type room r1", "click create", "wait 0.1", "click leave", "wait 0.1" }).ToArray());
        Assert.Equal("notify: Left Room!", Notice(world));
        Assert.Equal("roomPanel: shown", Notice(world, "roomPanel"));
        Assert.False(RoomManager.Instance.CheckRoomExists("r1"));
    }

    [Fact]
    public void QuitBringsTheLobbyBackAndTheLastToLeaveUnloadsTheScene()
    {
        World world = Play(Match().Concat(new[] { "click quit", "wait 0.1" }).ToArray());
        Assert.Equal("notifyTxt: Leaving room...", Notice(world, "notifyTxt"));
        Assert.Equal("canvasLobbyObject: shown", Notice(world, "canvasLobbyObject"));
        // After the local quit only the peer is left in r1; the room and its scene go only when
        // the peer leaves too.
        Assert.Single(RoomManager.Instance.GetRoomById("r1").Players);
        world.Command("peer leave");
        world.Wait(0.1f);
        Assert.False(RoomManager.Instance.CheckRoomExists("r1"));
        Assert.Empty(World.Get<Dictionary<string, Scene>>(RoomManager.Instance, "roomScenes"));
    }

    [Fact]
    public void DisconnectLeavesTheOtherWaiting()
    {
        World world = Play(Match().Concat(new[] { "peer quit", "wait 0.1" }).ToArray());
        Assert.Equal("notifyTxt: Waiting other...", Notice(world, "notifyTxt"));
        Assert.Single(RoomManager.Instance.GetRoomById("r1").Players);
        // A disconnect clears the items and the leaving player's hole, so one hole is left.
        Assert.Equal(0, Count<ItemController>());
        Assert.Equal(1, Count<HoleControllerOn>());
    }

    [Fact]
    public void LateJoinStartsTheMatchAgain()
    {
        World world = Play(Match().Concat(new[] { "peer leave", "wait 0.1" }).ToArray());
        Assert.Equal("notifyTxt: Waiting other...", Notice(world, "notifyTxt"));
        // A new join to the same room starts the match again with fresh items.
        world.Command("peer join r1");
        world.Wait(0.5f);
        Assert.Equal("notifyTxt: Game Start!", Notice(world, "notifyTxt"));
        Assert.Equal(2, Count<HoleControllerOn>());
        Assert.True(Count<ItemController>() > 0);
    }

    [Fact]
    public void CheckRoomPlayerCountStartsTheMatchForTwo()
    {
        World world = Play(Connect().Concat(new[] { "type room r1", "click create", "peer connect 127.0.0.1 7777", "wait 0.1" }).ToArray());
        // With just the creator in the room the check starts nothing.
        RoomManager.Instance.CheckRoomPlayerCount("r1");
        world.Wait(0.5f);
        Assert.Equal(0, Count<HoleControllerOn>());
        // Adding the peer's connection straight to the player list, with no join RPC, is enough
        // for the next check to spawn both holes and the items.
        RoomManager.Instance.GetRoomById("r1").Players.Add(world.Peer.ClientManager.Connection);
        RoomManager.Instance.CheckRoomPlayerCount("r1");
        world.Wait(0.5f);
        Assert.Equal(2, Count<HoleControllerOn>());
        Assert.True(Count<ItemController>() > 0);
    }
}
