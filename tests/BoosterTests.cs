/*
 * Each test starts a two-player match from the RoomTests.Match script, calls one booster or effect
 * method of the locally owned hole directly, and steps simulated time with World.Wait. It then
 * checks the hole's flags, the gameplay popup's progress bars and the named effect objects.
 * Instead of waiting out a booster, a test calls ReturnTimeBooster with a negative number or moves
 * a private start time back, then expects the booster to be over after a short wait. Private
 * fields are read and written by name through World.Get and World.Set.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MatchTests;
using static RoomTests;
using static StartTests;

/// <summary>The boosters, stun, add-time and end of game on the local hole, and the match screen's result, retry and notices.</summary>
public class BoosterTests
{
    /// <summary>
    /// The indexes used below are 0 for up-size, 1 for indicator, 2 for magnet and 3 for freeze.
    /// </summary>
    static Slider Bar(int index) => Singleton<MainCanvas>.Instance.popupGameplay.ListProgressBooster[index];
    /// <summary>
    /// Reads the named private field as a Component and reports the object's own active flag,
    /// whatever its parents' state.
    /// </summary>
    static bool Active(HoleControllerOn hole, string field) => World.Get<Component>(hole, field).gameObject.activeSelf;

    [Fact]
    public void UpSizeGrowsTheHoleUntilItEnds()
    {
        World world = Play(Match());
        HoleControllerOn hole = Local();
        hole.Booster_UpSize();
        world.Wait(2);
        Assert.Equal(1.5f, hole.transform.localScale.x, 3);
        // After the two-second wait the bar must lie above 7 and at most 10, so it has moved by
        // less than three from 10.
        Assert.True(Bar(0).gameObject.activeSelf && Bar(0).value > 7 && Bar(0).value <= 10);
        hole.ReturnTimeBooster(-10);
        world.Wait(2);
        // The end must show both in the hole's flag and in the hidden bar; either one left on
        // fails the test.
        Assert.False(hole.isUpSize || Bar(0).gameObject.activeSelf);
        Assert.Equal(1f, hole.transform.localScale.x, 3);
    }

    [Fact]
    public void FreezeStopsTheClockUntilItEnds()
    {
        World world = Play(Match());
        GameController clock = Singleton<GameController>.Instance;
        Local().Booster_Freeze();
        // The first short wait lets the freeze take hold before the clock is sampled; the exact
        // equality one second later then requires the clock not to move at all.
        world.Wait(0.1f);
        float time = clock.m_time;
        world.Wait(1);
        Assert.Equal(time, clock.m_time);
        Assert.True(Bar(3).gameObject.activeSelf);
        Local().ReturnTimeBooster(-10);
        world.Wait(1);
        // Once the freeze ends the clock counts again, so its value falls below the frozen
        // reading.
        Assert.True(clock.isCountingTime && clock.m_time < time);
        Assert.All(Singleton<MainCanvas>.Instance.popupGameplay.listImgIce, ice => Assert.Equal(0, ice.alpha));
        Assert.False(Local().isFreeze || Bar(3).gameObject.activeSelf || Active(Local(), "VFX_BoosterFreeze"));
    }

    [Fact]
    public void MagnetPullsNearItemsUntilItEnds()
    {
        World world = Play(Match());
        HoleControllerOn hole = Local();
        Vector3 at = hole.transform.position;
        // Single requires exactly one item at each exact offset, 2 and 4 on x from the hole, so
        // these lines depend on the level's layout.
        ItemController near = Engine.Find<ItemController>().Single(item => item.transform.position == at + new Vector3(2, 0, 0));
        ItemController far = Engine.Find<ItemController>().Single(item => item.transform.position == at + new Vector3(4, 0, 0));
        // Out of the magnet's reach, but on the forward side within its radius of the forward axis.
        ItemController ahead = Engine.Find<ItemController>().First(item => item.transform.position.z - at.z > 2.5f && Math.Abs(item.transform.position.x - at.x) <= 2);
        Vector3 aheadAt = ahead.transform.position;
        hole.Booster_Magnet();
        world.Wait(0.2f);
        // After 0.2 seconds the near item, which started 2 away, must be 0.9 to 1.5 from the
        // hole's centre, while the one at 4 has not moved at all.
        Assert.InRange(Vector3.Distance(near.transform.position, at), 0.9f, 1.5f);
        Assert.Equal(at + new Vector3(4, 0, 0), far.transform.position);
        Assert.Equal(aheadAt, ahead.transform.position);
        Assert.True(Bar(2).gameObject.activeSelf);
        hole.ReturnTimeBooster(-8);
        world.Wait(0.1f);
        Assert.False(hole.isMagnet || Bar(2).gameObject.activeSelf || Active(hole, "VFX_BoosterMagnet"));
    }

    [Fact]
    public void IndicatorEndsWithTheIndicatorOff()
    {
        World world = Play(Match());
        Local().Booster_Indicator();
        world.Wait(0.1f);
        Assert.True(Bar(1).gameObject.activeSelf);
        Local().ReturnTimeBooster(-15);
        world.Wait(0.1f);
        Assert.False(Local().isIndicator || Bar(1).gameObject.activeSelf);
        Assert.False(World.Get<GameObject>(Singleton<MainCanvas>.Instance.popupGameplay, "indicator").activeSelf);
    }

    [Fact]
    public void FlashSpeedsUpUntilItEnds()
    {
        World world = Play(Match());
        HoleControllerOn hole = Local();
        hole.Flash();
        world.Wait(0.1f);
        Assert.Equal(0.075f, World.Get<float>(hole, "m_speed"), 4);
        // The flash keeps its start as a DateTime, so the test sets it 15 seconds before
        // DateTime.Now instead of waiting; after one short wait the speed must be back from 0.075
        // to 0.045.
        World.Set(hole, ("dateTimeStart_Flash", DateTime.Now.AddSeconds(-15)));
        world.Wait(0.1f);
        Assert.Equal(0.045f, World.Get<float>(hole, "m_speed"), 4);
        Assert.False(hole.isFlash || Active(hole, "VFX_Flash"));
    }

    [Fact]
    public void StunStopsTheHoleForFiveSeconds()
    {
        // The extra move command keeps joystick input pushing the hole, so staying put proves the
        // stun and moving again proves its end.
        World world = Play(Match().Append("move 0 1").ToArray());
        HoleControllerOn hole = Local();
        hole.StunByBomb();
        Vector3 at = hole.transform.position;
        world.Wait(1);
        Assert.Equal(at, hole.transform.position);
        // After one second the stun bar's fill must lie between 0.7 and 0.9, which brackets 0.8,
        // the share of five seconds still left.
        Assert.InRange(World.Get<Image>(hole, "imgSliderStun").fillAmount, 0.7f, 0.9f);
        Assert.Single(Engine.Find<ParticleSystem>(), vfx => vfx.gameObject.name == "VFX_Bomb");
        // Another 4.1 seconds makes 5.1 in all, just past five; the last 0.5 gives the input time
        // to move the hole again.
        world.Wait(4.1f);
        Assert.False(Active(hole, "imgSliderStun") || Active(hole, "VFX_StunByBomb"));
        world.Wait(0.5f);
        Assert.NotEqual(at, hole.transform.position);
    }

    [Fact]
    public void AddTimeAndEndGamePlayTheirEffects()
    {
        Play(Match());
        Local().AddTime();
        Local().EndGame();
        // No wait follows the two calls, so both effects must be playing as soon as the methods
        // return.
        Assert.True(World.Get<ParticleSystem>(Local(), "VFX_AddTime").isPlaying);
        Assert.True(World.Get<ParticleSystem>(Local(), "VFX_EndGame").isPlaying && Active(Local(), "VFX_EndGame"));
        // The sound manager's source must have played exactly one clip, FireWork, since the world
        // started.
        Assert.Equal("FireWork", Singleton<SoundManager>.Instance.GetComponent<AudioSource>().played.Single().name);
    }

    [Fact]
    public void MatchScreenShowsResultRetryAndNotices()
    {
        World world = Play(Match());
        // Ending the game directly on the match screen must make the shown result panel the latest
        // output line.
        UnityEngine.Object.FindFirstObjectByType<UIRender>().EndGame();
        Assert.Equal("resultPanel: shown", world.Output.Last());
        world.Command("click retry");
        // Retry hides the panel and then shows the waiting notice, in that order, as the last two
        // lines.
        Assert.Equal(new[] { "resultPanel: hidden", "notifyTxt: Waiting other..." }, world.Output.TakeLast(2));
        HoleControllerOn hole = Local();
        hole.TargetSetGameStart(hole.Owner, true);
        // RPC calls are queued for a later frame, so each short wait lets them be delivered before
        // the output is checked.
        world.Wait(0.1f);
        Assert.Equal("notifyTxt: Game Start!", world.Output.Last());
        hole.ClientShowWaitNotification(hole.Owner);
        hole.ClientUpdateScore(hole.Owner, 7, 4);
        world.Wait(0.1f);
        // Both queued calls land within one wait and are reported in call order; the score call
        // alone gives two lines, one per text.
        Assert.Equal(new[] { "notifyTxt: Waiting other...", "yourScore: Your Score: 7", "enemyScore: Enemy Score: 4" }, world.Output.TakeLast(3));
    }
}
