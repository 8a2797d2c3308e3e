/*
 * Builds decals, wind flags, invisible barriers and grouped dash switches from entity data through
 * Room, steps the level and checks what Level.Render records and how entity state changes. Decal
 * tests place the player at chosen distances; wind flag tests keep only red draws; barrier and
 * switch tests flip session flags or call collision callbacks directly, then read Collidable,
 * Position, flags and heard sounds.
 */
using Celeste;
using Celeste.Mod.ReflectingPool.Entities;
using Monocle;
using StandIn;

namespace ReflectingPool.Tests;

public class EntityTests {
    /// <summary>
    /// SingleOrDefault gives null when no rock decal was drawn, which the flag test relies on, and
    /// throws if two were drawn.
    /// </summary>
    private static Drawn Decal(Room room) => room.Render().SingleOrDefault(d => d.What.StartsWith("decals/rock"));

    [Fact]
    public void DecalFadesAndRisesWithThePlayersDistance() {
        // The camera centre is (160, 90), so parallax moves nothing; the player is 96 px away: halfway.
        using Room room = new(new Vector2(256f, 95.5f));
        room.Add<AdvancedDecal>("AdvancedDecal", 160, 90, 0, 0, new { Path = "decals/rock" });
        room.Step();
        Drawn drawn = Decal(room);
        Assert.Equal(Color.White * 0.5f, drawn.Color);
        // The 8 and 4 offsets shrink with the scale in the next test, so they scale with it; the
        // extra 16 is absent there, where EnableRise is false.
        Assert.Equal(new Vector2(160f - 8f, 90f + 16f - 4f), drawn.Position);
    }

    [Fact]
    public void DecalStepsItsAlphaAndAddsParallaxWithoutCreeping() {
        // 100 px right of the camera centre; the player 83.2 px away gives t = 0.7, stepped to 0.75.
        using Room room = new(new Vector2(343.2f, 95.5f));
        // Stepping touches only the alpha: the scale below keeps the unstepped 0.7.
        room.Add<AdvancedDecal>("AdvancedDecal", 260, 90, 0, 0, new { Path = "decals/rock", AlphaSteps = 4, EnableRise = false, EnableScale = true });
        room.Step();
        Drawn first = Decal(room);
        Assert.Equal(Color.White * 0.75f, first.Color);
        Assert.Equal(new Vector2(0.7f), first.Scale, (a, b) => Vector2.Distance(a, b) < 1e-4f);
        // X is 260 plus 10, so the 100 px offset from the camera centre adds 10 px of parallax.
        Assert.Equal(new Vector2(270f - 8f * 0.7f, 90f - 4f * 0.7f), first.Position, (a, b) => Vector2.Distance(a, b) < 1e-3f);
        // A second frame with nothing moved must draw at the same place, so parallax is not added
        // on top of the previous frame's position.
        room.Step();
        Assert.Equal(first.Position, Decal(room).Position);
    }

    [Fact]
    public void DecalIsHiddenByItsFlagAndFollowsThePlayer() {
        using Room room = new(new Vector2(50f, 50f));
        AdvancedDecal decal = room.Add<AdvancedDecal>("AdvancedDecal", 0, 0, 0, 0,
            new { Path = "decals/rock", Flag = "shown", attachToPlayer = true, attachToPlayerOffsetX = 3f, attachToPlayerOffsetY = -4f });
        room.Step();
        Assert.Null(Decal(room));
        room.Level.Session.SetFlag("shown");
        room.Step();
        Assert.NotNull(Decal(room));
        // Attached to the player, the decal sits at the player's (50, 50) plus the offset (3, -4),
        // which is (53, 46); its own map position (0, 0) plays no part.
        Assert.Equal(new Vector2(53f, 46f), decal.Position);
    }

    private static List<Drawn> Strips(Room room, Vector2 at, object attributes) {
        // Reseeding makes the flag's random parts the same on every call, so strip counts and
        // positions can be compared.
        Calc.Random = new Random(7);
        room.Add<CustomWindFlag>("CustomWindFlag", at.X, at.Y, 0, 0, attributes);
        room.Step();
        // Every caller passes tintColor "FF0000", so keeping the red draws separates the flag's
        // strips from the rest of the frame.
        return room.Render().Where(d => d.Color == Color.Red).ToList();
    }

    [Fact]
    public void WindFlagStripsBlowWithTheWindAndDroopWhenCalm() {
        using Room room = new();
        room.Level.Wind = new Vector2(-800f, 0f);
        List<Drawn> blown = Strips(room, new Vector2(100f, 0f), new { tintColor = "FF0000", index = 3 });
        // Sixteen strips; in the calm case the last one is read as column X:15 of the texture, one
        // pixel wide.
        Assert.Equal(16, blown.Count);
        Assert.All(blown, d => Assert.StartsWith("scenery/cliffside/flag03 {X:", d.What));
        // A leftward wind of 800 carries the last strip more than 8 px left of the flag's X of
        // 100.
        Assert.True(blown[^1].Position.X < 100f - 8f);

        // Removes the first flag so the next call's red draws belong only to the new one.
        room.Level.Entities.Clear();
        room.Level.Wind = Vector2.Zero;
        List<Drawn> calm = Strips(room, new Vector2(100f, 0f), new { tintColor = "FF0000", customTexture = "my/flag" });
        Assert.Equal("my/flag {X:15 Y:0 Width:1 Height:8}", calm[^1].What);
        // With no wind the free end hangs down, its Y within 2 px of 15.
        Assert.InRange(calm[^1].Position.Y, 15f - 2f, 15f + 2f);
    }

    [Fact]
    public void WindFlagHangsVerticallyAndScalesItsReach() {
        using Room room = new();
        List<Drawn> top = Strips(room, new Vector2(0f, 0f), new { tintColor = "FF0000", orientation = "VerticalTop" });
        // VerticalTop lays eight one-pixel rows downward from the anchor, Y 0 to 7, each a
        // horizontal slice of the texture; VerticalBottom lays the same rows upward, Y -7 to 0.
        Assert.Equal(Enumerable.Range(0, 8).Select(i => (float)i), top.Select(d => d.Position.Y));
        Assert.EndsWith(" {X:0 Y:7 Width:16 Height:1}", top[^1].What);

        room.Level.Entities.Clear();
        List<Drawn> bottom = Strips(room, new Vector2(0f, 0f), new { tintColor = "FF0000", orientation = "VerticalBottom" });
        Assert.Equal(Enumerable.Range(-7, 8).Select(i => (float)i), bottom.Select(d => d.Position.Y));

        // Each call clears the room and builds a fresh flag in a steady custom wind of 800,
        // returning the last strip's X; doubling distanceMultiplier must double it.
        float Reach(float distance) {
            room.Level.Entities.Clear();
            return Strips(room, Vector2.Zero, new { tintColor = "FF0000", useCustomWind = true, customWindSpeed = 800f, distanceMultiplier = distance })[^1].Position.X;
        }
        Assert.Equal(2f * Reach(1f), Reach(2f), 3);
    }

    [Fact]
    public void BarrierIsSolidWhileItsFlagEqualsFlagState() {
        using Room room = new();
        // With FlagState false the barrier is solid while "open" is unset; Climbable true leaves
        // out the ClimbBlocker.
        FlagInvisibleBarrier barrier = room.Add<FlagInvisibleBarrier>("FlagInvisibleBarrier", 0, 0, 8, 32, new { Flag = "open", FlagState = false, Climbable = true });
        FlagInvisibleBarrier plain = room.Add<FlagInvisibleBarrier>("FlagInvisibleBarrier", 0, 0, 8, 32, new { SurfaceSoundIndex = 5 });
        room.Step();
        Assert.True(barrier.Collidable);
        room.Level.Session.SetFlag("open");
        room.Step();
        Assert.False(barrier.Collidable);
        Assert.True(plain.Collidable);
        Assert.Empty(barrier.Components.OfType<ClimbBlocker>());
        Assert.Single(plain.Components.OfType<ClimbBlocker>());
        // A barrier given no SurfaceSoundIndex is expected to report 33.
        Assert.Equal((33, 5), (barrier.SurfaceSoundIndex, plain.SurfaceSoundIndex));
    }

    [Fact]
    public void DashingASwitchSetsItsFlagsAndPressesItsGroup() {
        using Room room = new(Vector2.Zero);
        // A downward dash (UnitY) presses a switch with the default side; its list "door, !alarm"
        // sets door and clears alarm.
        GroupedDashSwitch dashed = room.Add<GroupedDashSwitch>("GroupedDashSwitch", 0, 0, 16, 8, new { flag = "door, !alarm", group = "g" });
        GroupedDashSwitch member = room.Add<GroupedDashSwitch>("GroupedDashSwitch", 32, 0, 16, 8, new { group = "g", flag = "other" });
        GroupedDashSwitch otherSide = room.Add<GroupedDashSwitch>("GroupedDashSwitch", 64, 0, 16, 8, new { group = "g", side = "Down", flag = "other" });
        GroupedDashSwitch otherGroup = room.Add<GroupedDashSwitch>("GroupedDashSwitch", 96, 0, 16, 8, new { group = "h", flag = "other" });
        room.Level.Session.SetFlag("alarm");
        room.Step();

        Assert.Equal(DashCollisionResults.Rebound, dashed.OnDashCollide(room.Player, Vector2.UnitY));
        // Fifteen frames let the press finish; both pressed switches of group g sit 8 px lower and
        // stop colliding, while the Down-side one and the group h one stay.
        room.Step(15);
        Assert.Equal((true, false), (room.Flag("door"), room.Flag("alarm")));
        Assert.Equal([false, false, true, true], new[] { dashed, member, otherSide, otherGroup }.Select(s => s.Collidable));
        Assert.Equal((new Vector2(0f, 8f), new Vector2(32f, 8f)), (dashed.Position, member.Position));
        Assert.Contains(Recorder.Heard, h => h.Name == "event:/game/05_mirror_temple/button_activate");

        // A switch whose flag is already set spawns pressed: non-collidable and lowered from y 40
        // to 48.
        GroupedDashSwitch spawned = room.Add<GroupedDashSwitch>("GroupedDashSwitch", 0, 40, 16, 8, new { flag = "door" });
        room.Step();
        Assert.Equal((false, new Vector2(0f, 48f)), (spawned.Collidable, spawned.Position));
    }

    [Fact]
    public void SwitchIgnoresWrongDirectionsAndRepeatsAndTakesThrownObjects() {
        using Room room = new(Vector2.Zero);
        GroupedDashSwitch up = room.Add<GroupedDashSwitch>("GroupedDashSwitch", 0, 0, 16, 8, new { flag = "up" });
        GroupedDashSwitch right = room.Add<GroupedDashSwitch>("GroupedDashSwitch", 40, 0, 8, 16, new { flag = "right", side = "Right" });
        room.Step();

        // An upward dash, a Theo crystal moving up and a seeker moving left all fail to press
        // these switches, so no flag is set.
        up.OnDashCollide(room.Player, -Vector2.UnitY);
        new TheoCrystal(Vector2.Zero) { Speed = -Vector2.UnitY }.OnCollideV(new CollisionData { Hit = up });
        new Seeker(Vector2.Zero) { Speed = -Vector2.UnitX }.SlammedIntoWall(new CollisionData { Hit = right });
        Assert.Equal((false, false), (room.Flag("up"), room.Flag("right")));

        new Glider(Vector2.Zero) { Speed = Vector2.UnitX }.OnCollideH(new CollisionData { Hit = right });
        Assert.True(room.Flag("right"));
        // Clearing the flag by hand does not re-arm the switch: a second dash sets nothing and
        // plays no sound.
        room.Level.Session.SetFlag("right", false);
        Recorder.Clear();
        right.OnDashCollide(room.Player, Vector2.UnitX);
        Assert.False(room.Flag("right"));
        Assert.Empty(Recorder.Heard);
    }
}
