/*
 * Most tests run the Match script and then inspect room r1's game controller, the two holes and
 * the lines that UI texts report to the world's output. Local and Other tell the holes apart by
 * IsOwner, and Local is also used by BoosterTests. Movement comes from "move x z" commands and
 * time from World.Wait.
 */
using System.Linq;
using Cinemachine;
using UnityEngine;
using Xunit;
using static RoomTests;
using static StartTests;

/// <summary>Level 1's map and items, moving, swallowing items, experience, score and size.</summary>
public class MatchTests
{
    /// <summary>
    /// Single throws unless exactly one hole is owned locally, so a match that did not spawn the
    /// holes fails here first.
    /// </summary>
    public static HoleControllerOn Local() => Engine.Find<HoleControllerOn>().Single(hole => hole.IsOwner);
    static HoleControllerOn Other() => Engine.Find<HoleControllerOn>().Single(hole => !hole.IsOwner);
    static GameControllerOn Controller() => RoomManager.Instance.GetRoomById("r1").GameController;

    [Fact]
    public void MatchStartSpawnsTheLevelAndPlacesTheHoles()
    {
        World world = Play(Match());
        Assert.Equal(20, Engine.Find<ItemController>().Count(item => item.roomId == "r1"));
        Assert.Equal(4, Engine.Find<ItemGridController>().Count());
        Assert.All(Controller().listTF.Concat(Controller().listGrid), t => Assert.True(t.GetComponent<FishNet.Object.NetworkObject>().IsSpawned));
        // The holes' x positions are sorted first, so the order Find returns them in does not
        // matter.
        Assert.Equal(new[] { 0f, 5f }, Engine.Find<HoleControllerOn>().Select(hole => hole.transform.position.x).OrderBy(x => x));
        // Except leaves nothing only if all four lines appear somewhere in the output, in any
        // order.
        Assert.Equal(new[] { "notifyTxt: Game Start!", "yourScore: Your Score: 0", "enemyScore: Enemy Score: 0", "txtSize: Size 0" }.Except(world.Output), new string[0]);
        world.Wait(3);
        // Three seconds later the last notice line has empty text, so the start notice has been
        // cleared.
        Assert.Equal("notifyTxt: ", world.Output.Last(line => line.StartsWith("notifyTxt")));
    }

    [Fact]
    public void LocalHoleMovesAndTurnsWithTheJoystick()
    {
        World world = Play(Match());
        Vector3 start = Local().transform.position, other = Other().transform.position;
        world.Command("move 1 0");
        world.Wait(2);
        Assert.True(Local().transform.position.x > start.x + 1);
        Assert.Equal(start.z, Local().transform.position.z, 3);
        // Yaw 90 turns the skin's forward from +z to +x, the direction of the move command, within
        // 10 degrees.
        Assert.True(Quaternion.Angle(World.Get<Transform>(Local(), "TF_Skin").rotation, Quaternion.Euler(0, 90, 0)) < 10);
        Assert.Equal(other, Other().transform.position);
    }

    [Fact]
    public void SwallowingGivesExpScoreAndSize()
    {
        World world = Play(Match());
        int items = Controller().listTF.Count;
        world.Command("move 1 0");
        world.Wait(3);
        HoleControllerOn hole = Local();
        Assert.True(hole.m_yourScore >= 10);
        Assert.Contains($"yourScore: Your Score: {hole.m_yourScore}", world.Output);
        Assert.Contains("TxtExp: +3", world.Output);
        // Each item gives 3, so a score of 12 means 4 items gone from both the list and the scene.
        Assert.Equal(items - hole.m_yourScore / 3, Controller().listTF.Count);
        Assert.Equal(items - hole.m_yourScore / 3, Engine.Find<ItemController>().Count());
        Assert.Contains("txtSize: Size 1", world.Output);
        // Size 1 is reached at 10 and the surplus carries over: a score of 12 leaves an experience
        // of 2.
        Assert.Equal(hole.m_yourScore - 10, hole.m_currentExp);
        // These are the size 1 values; plain float equality means they must match the literals
        // exactly.
        Assert.Equal(1.3f, hole.m_scale);
        Assert.Equal(0.05f, World.Get<float>(hole, "m_speed"));
        Assert.Equal(25, World.Get<UnityEngine.UI.Slider>(hole, "sliderLevel").maxValue);
        Assert.Equal(13f, Object.FindFirstObjectByType<CinemachineVirtualCamera>().m_Lens.OrthographicSize, 3);
        // The opponent's copy of the score must match the local one.
        Assert.Equal(hole.m_yourScore, Other().m_enemyScore);
    }

    [Fact]
    public void AnItemIsDespawnedOnce()
    {
        Play(Match());
        ItemController item = Engine.Find<ItemController>().First();
        int items = Controller().listTF.Count, total = Controller().totalItemsSpawned;
        // The second call on the same item must change nothing: both counts drop by one only.
        Controller().DespawnItem(item);
        Controller().DespawnItem(item);
        Assert.Equal(items - 1, Controller().listTF.Count);
        Assert.Equal(total - 1, Controller().totalItemsSpawned);
        Assert.False(item.gameObject.activeSelf);
    }

    [Fact]
    public void LeavingDespawnsTheItemsAndTiles()
    {
        World world = Play(Match().Append("peer leave").Append("wait 0.1").ToArray());
        Assert.Empty(Engine.Find<ItemController>());
        Assert.Empty(Engine.Find<ItemGridController>());
        Assert.Empty(Controller().listTF);
    }
}
