/*
 * Exercises the map triggers by moving the player into and out of a trigger's box and stepping
 * frames, then reads session flags, music parameter values and colour grades heard by Recorder,
 * the pause lock, blink effects and the player's light. The player starts at x = -50, left of
 * every trigger; Enter moves it to x = 8 by default and steps a frame, and Leave moves it back.
 */
using Celeste;
using Celeste.Mod.ReflectingPool.Triggers.MyEyesSeeYouThroughYourReflection;
using Monocle;
using StandIn;

namespace ReflectingPool.Tests;

public class TriggerTests {
    /// <summary>
    /// This method named Room hides the class name inside TriggerTests, which is why the class is
    /// reached as Tests.Room.
    /// </summary>
    private static Room Room() => new(new Vector2(-50f, 10f));

    private static void Enter(Room room, float x = 8f) {
        room.Player.X = x;
        room.Step();
    }

    private static void Leave(Room room) => Enter(room, -50f);

    [Fact]
    public void SetFlagTriggerSetsItsFlagsOnEnter() {
        using Room room = Room();
        room.Add<Trigger>("SetFlagTrigger", 0, 0, 16, 16, new { flag = "a, !b" });
        room.Level.Session.SetFlag("b");
        room.Step();
        Enter(room);
        Assert.Equal((true, false), (room.Flag("a"), room.Flag("b")));
    }

    [Fact]
    public void SetFlagTriggerInLeaveModeAppliesAfterTheLeaveDelay() {
        using Room room = Room();
        // In OnLeave mode entering does nothing; the flag appears once the 0.1 s leave delay runs
        // out, within six frames.
        room.Add<Trigger>("SetFlagTrigger", 0, 0, 16, 16, new { flag = "a", triggerMode = "OnLeave", leaveDelay = 0.1f });
        room.Step();
        Enter(room);
        Leave(room);
        Assert.False(room.Flag("a"));
        room.Step(6);
        Assert.True(room.Flag("a"));
    }

    [Fact]
    public void SetFlagTriggerLeavingCancelsAPendingEnterDelay() {
        using Room room = Room();
        room.Add<Trigger>("SetFlagTrigger", 0, 0, 16, 16, new { flag = "a", enterDelay = 0.1f });
        room.Step();
        Enter(room);
        Leave(room);
        // Leaving before enterDelay ends drops the pending set; a fresh stay of six frames
        // completes it.
        room.Step(10);
        Assert.False(room.Flag("a"));
        Enter(room);
        room.Step(6);
        Assert.True(room.Flag("a"));
    }

    [Fact]
    public void SetFlagTriggerLeaveResetUndoesWhatToggleSetAndOnlyOnceEndsIt() {
        using Room room = Room();
        Trigger trigger = room.Add<Trigger>("SetFlagTrigger", 0, 0, 16, 16, new { flag = "a, b", toggle = true, leaveReset = true, onlyOnce = true });
        room.Level.Session.SetFlag("a");
        room.Step();
        Enter(room);
        // toggle flips each listed flag: a was set and b clear, so entering clears a and sets b;
        // leaveReset puts both back, and onlyOnce then removes the trigger.
        Assert.Equal((false, true), (room.Flag("a"), room.Flag("b")));
        Leave(room);
        room.Step();
        Assert.Equal((true, false), (room.Flag("a"), room.Flag("b")));
        Assert.Null(trigger.Scene);
    }

    [Fact]
    public void ActivateWhenTriggerFiresItsNodesTriggersAfterItsDelay() {
        using Room room = Room();
        room.Add<Trigger>("SetFlagTrigger", 100, 0, 16, 16, new { flag = "fired" });
        // The node (104, 4) lies inside the SetFlagTrigger's box from x 100 to 116; the 0.25 s
        // delay ends between the tenth and twentieth frame after go is set.
        room.Add<Trigger>("ActivateWhenTrigger", 0, 0, 8, 8, new { flags = "go", delay = 0.25f }, new Vector2(104f, 4f));
        room.Step(3);
        room.Level.Session.SetFlag("go");
        room.Step(10);
        Assert.False(room.Flag("fired"));
        room.Step(10);
        Assert.True(room.Flag("fired"));
    }

    [Fact]
    public void ActivateWhenTriggerInvertedFiresTheNearestTriggerWhenNoneCoversTheNode() {
        using Room room = Room();
        room.Add<Trigger>("SetFlagTrigger", 100, 0, 16, 16, new { flag = "near" });
        room.Add<Trigger>("SetFlagTrigger", 300, 0, 16, 16, new { flag = "far" });
        // No trigger covers the node at x 150 (boxes 100 to 116 and 300 to 316); with invert the
        // unset "stop" lets it fire, and only the nearer trigger is activated.
        Trigger activate = room.Add<Trigger>("ActivateWhenTrigger", 0, 0, 8, 8, new { flags = "stop", invert = true, oneUse = true }, new Vector2(150f, 4f));
        room.Step(2);
        Assert.Equal((true, false), (room.Flag("near"), room.Flag("far")));
        Assert.Null(activate.Scene);
    }

    [Fact]
    public void ActivateWhenTriggerWithSessionOneUseStaysGoneAfterAReload() {
        using Room room = Room();
        object settings = new { sessionOneUse = true };
        room.Add<Trigger>("SetFlagTrigger", 100, 0, 16, 16, new { flag = "fired" });
        room.Add<Trigger>("ActivateWhenTrigger", 0, 0, 8, 8, settings, new Vector2(104f, 4f));
        room.Step(2);
        Assert.True(room.Flag("fired"));

        room.Level.Session.SetFlag("fired", false);
        // The new level shares the session and the player; the ActivateWhenTrigger is rebuilt with
        // ID 2, the ID Add gave it as the second entity, and it must not fire again.
        Level reloaded = new(room.Level.Session);
        reloaded.Add(room.Player);
        reloaded.Add(Celeste.Mod.Everest.LoadEntity(Tests.Room.Data("SetFlagTrigger", 100, 0, 16, 16, new { flag = "fired" }), Vector2.Zero));
        EntityData again = Tests.Room.Data("ActivateWhenTrigger", 0, 0, 8, 8, settings, new Vector2(104f, 4f));
        again.ID = 2;
        reloaded.Add(Celeste.Mod.Everest.LoadEntity(again, Vector2.Zero));
        reloaded.Update();
        reloaded.Update();
        Assert.False(room.Flag("fired"));
    }

    [Fact]
    public void MusicParamsEaseToEnterValuesAndBackOnLeave() {
        using Room room = Room();
        // Three parameters but two enter values: c takes the last one, 0.5; the single exit value
        // applies to all three.
        room.Add<Trigger>("AdvancedMusicParamTrigger", 0, 0, 16, 16, new { parameters = "a, b, c", enterValues = "1, 0.5", exitValues = "0", easeDuration = 0.5f, revertOnLeave = true });
        room.Step();
        Enter(room);
        room.Step(35);
        Assert.Equal((1f, 0.5f, 0.5f), (Tests.Room.Music("a")[^1], Tests.Room.Music("b")[^1], Tests.Room.Music("c")[^1]));
        Recorder.Clear();
        Leave(room);
        room.Step(35);
        Assert.Equal(0f, Tests.Room.Music("a")[^1]);
        // The sixth value after leaving lies strictly between 0 and 1, so the return is eased, not
        // set at once.
        Assert.True(Tests.Room.Music("a")[5] is > 0f and < 1f);
    }

    [Theory]
    [InlineData("ExpoIn")]
    [InlineData("ExpIn")]
    public void MusicEasingNamesGiveTheirCurvesAndUnknownGivesLinear(string easing) {
        using Room room = Room();
        room.Add<Trigger>("AdvancedMusicParamTrigger", 0, 0, 16, 16, new { parameters = "a", easing });
        room.Step();
        Enter(room);
        room.Step(40);
        // Sample 30 is expected at the middle of the ease: ExpoIn gives its curve there, while the
        // unknown name "ExpIn" falls back to linear, 0.5.
        Assert.Equal(easing == "ExpoIn" ? Ease.ExpoIn(0.5f) : 0.5f, Tests.Room.Music("a")[30], 3);
    }

    [Fact]
    public void MusicDelayAppliesOnEnterOnlyAndPositionModeSetsByPlace() {
        using Room room = Room();
        room.Add<Trigger>("AdvancedMusicParamTrigger", 0, 0, 16, 16, new { parameters = "a", delay = 0.2f, revertOnLeave = true });
        room.Add<Trigger>("AdvancedMusicParamTrigger", 0, 0, 16, 16, new { parameters = "p", positionMode = "LeftToRight", flags = "on" });
        room.Step();
        Enter(room, 4f);
        room.Step(5);
        // After five frames the 0.2 s delay has not passed and the second trigger's flag "on" is
        // unset, so neither has sent a value.
        Assert.Empty(Tests.Room.Music("a"));
        Assert.Empty(Tests.Room.Music("p"));
        Leave(room);
        // Leaving sends a's value at once; the delay holds only on enter.
        Assert.Equal(1f, Tests.Room.Music("a")[0], 3);

        room.Level.Session.SetFlag("on");
        Enter(room, 4f);
        // LeftToRight maps x = 4 across the 16 px width to 4 / 16 = 0.25.
        Assert.Equal(0.25f, Tests.Room.Music("p")[^1]);
    }

    [Fact]
    public void FlagFadeToGradeFadesWhenItsFlagTurnsTrueInside() {
        using Room room = Room();
        room.Add<Trigger>("FlagFadeToGrade", 0, 0, 16, 16, new { colorGrade = "cold", speed = 2f, flag = "dark" });
        room.Step();
        Enter(room);
        // Being inside is not enough; the grade is heard only once "dark" turns true while the
        // player stays in.
        Assert.DoesNotContain(Recorder.Heard, h => h.What == "grade");
        room.Level.Session.SetFlag("dark");
        room.Step();
        Assert.Equal(new Heard("grade", "cold", 2f), Recorder.Heard.Single(h => h.What == "grade"));
    }

    [Fact]
    public void BlinkClosesHoldsAndOpensOnceWithPauseLocked() {
        using Room room = Room();
        room.Add<Trigger>("BlinkTrigger", 0, 0, 16, 16, new { sfx = "event:/blink", eyelidColor = "102030", closeDuration = 0.1f, holdDuration = 0.1f, openDuration = 0.1f });
        room.Add<Trigger>("BlinkTrigger", 40, 0, 16, 16);
        room.Step();
        Enter(room);
        room.Step(2);
        Assert.True(room.Level.PauseLock);
        Assert.Contains(new Heard("sound", "event:/blink"), Recorder.Heard);
        Enter(room, 48f);
        room.Step(2);
        // Entering the second blink trigger while a blink runs does not start another.
        Assert.Single(room.Level.Tracker.GetEntities<BlinkEffect>());
        room.Step(3);
        Assert.All(room.Render().Where(d => d.What == "rect" && d.Position.X is > 0f and < 1900f), d => Assert.Equal(new Color(16, 32, 48), d.Color));
        Assert.Contains(Recorder.Drawn, d => d.What == "rect" && d.Position.Y == 540f);
        room.Step(20);
        Assert.Empty(room.Level.Tracker.GetEntities<BlinkEffect>());
        // Close, hold and open, 0.1 s each, are over by now: the effect is gone and the pause lock
        // released.
        Assert.False(room.Level.PauseLock);
    }

    [Fact]
    public void SpotlightTakesItsValuesByPlace() {
        using Room room = Room();
        room.Add<Trigger>("PlayerSpotlightModifierFadeTrigger", 0, 0, 100, 16, new { positionMode = "LeftToRight", colorFrom = "FF0000", colorTo = "0000FF",
            alphaTo = 0f, startFadeTo = 64, endFadeTo = 128 });
        room.Step();
        Enter(room, 25f);
        VertexLight light = room.Player.Light;
        // x = 25 in a 100 px wide trigger gives 0.25: colour a quarter of the way from red to
        // blue, alpha 1 toward 0 gives 0.75, and the radii fit starting values of 32 and 64, since
        // 32 + 0.25 × 32 = 40 and 64 + 0.25 × 64 = 80.
        Assert.Equal((Color.Lerp(Color.Red, Color.Blue, 0.25f), 0.75f, 40f, 80f), (light.Color, light.Alpha, light.StartRadius, light.EndRadius));
    }
}
