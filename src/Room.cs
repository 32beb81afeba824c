/*
 * State of one match: its id, up to two player connections, its controller, a hole per connection
 * and a list of item objects.
 */
using System.Collections.Generic;
using FishNet.Connection;
using UnityEngine;

public class Room
{
    public string RoomId;
    /// <summary>
    /// A room counts as full at two players or more.
    /// </summary>
    public bool IsFull => Players.Count >= 2;
    public List<NetworkConnection> Players = new List<NetworkConnection>();
    public GameControllerOn GameController;
    /// <summary>
    /// Each player's connection is the key to that player's hole.
    /// </summary>
    public Dictionary<NetworkConnection, HoleControllerOn> holeObjects = new Dictionary<NetworkConnection, HoleControllerOn>();
    public List<GameObject> Items = new List<GameObject>();
    
    public Room(string id, GameControllerOn ctl = null)
    {
        RoomId = id;
        GameController = ctl;
    }

    public void SetGameManager(GameControllerOn ctl)
    {
        GameController = ctl;
    }
}
