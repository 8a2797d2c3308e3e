/*
 * Checks the dash colour and no-dust controllers through a Room by reading the shared static
 * particle types Player.P_DashA, Player.P_DashBadB and ParticleTypes.Dust after steps that add
 * controllers, set or clear session flags, remove a controller or dispose the room. The colours
 * these types had before any change are captured once for the class. Most tests end by checking
 * that disposing the room brings them back, including when several controllers overlapped, were
 * removed in either order or were gated by flags cleared one after the other.
 */
using Celeste;
using Celeste.Mod.ReflectingPool.Controllers;
using Monocle;
using StandIn;

namespace ReflectingPool.Tests;

public class ControllerTests {
    /// <summary>
    /// Captured in the static constructor, which runs before the first test of this class, so they
    /// hold the values the tests expect to be restored.
    /// </summary>
    private static readonly Color DashA, DashBadB, Dust;

    static ControllerTests() {
        (DashA, DashBadB, Dust) = (Player.P_DashA.Color2, Player.P_DashBadB.Color, ParticleTypes.Dust.Color2);
    }

    [Fact]
    public void DashColorsFollowTheFlagsKeepingAlphaAndColourTheTrail() {
        using Room room = new(Vector2.Zero);
        room.Add<DashColorController>("DashColorController", 0, 0, 0, 0, new { dashAColor = "00FF00", dashBColor = "0000FF", flags = "on" });
        room.Step();
        room.Level.Session.SetFlag("on");
        // Once on is set, the next step applies the colours: Color2 of the A type keeps the alpha
        // it had and takes only the new red, green and blue.
        room.Step();
        Assert.Equal(new Color(0, 255, 0, (int)DashA.A), Player.P_DashA.Color2);
        Assert.Equal(new Color(0, 0, 255), Player.P_DashBadB.Color);

        // Starting from two dashes, the two trails are recorded as the B colour, then the A
        // colour; the hair keeps its normal colour, so only particles and trails are recoloured.
        room.Player.Dashes = 2;
        room.Player.Dash();
        room.Player.Dash();
        Assert.Equal([new Color(0, 0, 255), new Color(0, 255, 0)], Recorder.Drawn.Where(d => d.What == "trail").Select(d => d.Color));
        Assert.Equal(Player.NormalHairColor, room.Player.Hair.Color);

        // Clearing the flag and stepping puts both colours back to the captured values without
        // disposing the room.
        room.Level.Session.SetFlag("on", false);
        room.Step();
        Assert.Equal((DashA, DashBadB), (Player.P_DashA.Color2, Player.P_DashBadB.Color));
    }

    /// <summary>
    /// Three rooms: one controller handing off to another, two disposed together, and two gated by
    /// flags cleared one at a time; each must end with the captured colours.
    /// </summary>
    [Fact]
    public void DashColorsRestoreOnRemovalAndSceneEndAfterHandingOff() {
        Room room = new();
        DashColorController first = room.Add<DashColorController>("DashColorController", 0, 0, 0, 0, new { dashAColor = "00FF00" });
        room.Add<DashColorController>("DashColorController", 0, 0, 0, 0, new { dashAColor = "FF0000" });
        room.Step();
        // Removing the first, green controller leaves the second, red one in force after the next
        // step, still with the original alpha.
        first.RemoveSelf();
        room.Step();
        Assert.Equal(new Color(255, 0, 0, (int)DashA.A), Player.P_DashA.Color2);
        room.Dispose();
        Assert.Equal(DashA, Player.P_DashA.Color2);

        room = new();
        room.Add<DashColorController>("DashColorController", 0, 0, 0, 0, new { dashAColor = "00FF00" });
        room.Add<DashColorController>("DashColorController", 0, 0, 0, 0, new { dashAColor = "FF0000" });
        room.Step();
        // Disposing with both controllers still present must also restore the captured colour, not
        // either controller's.
        room.Dispose();
        Assert.Equal(DashA, Player.P_DashA.Color2);

        room = new();
        room.Level.Session.SetFlag("a");
        room.Level.Session.SetFlag("b");
        room.Add<DashColorController>("DashColorController", 0, 0, 0, 0, new { dashAColor = "FF0000", flags = "a" });
        room.Add<DashColorController>("DashColorController", 0, 0, 0, 0, new { dashAColor = "0000FF", flags = "b" });
        room.Step();
        // Clearing b hands the colour back to a's red; here the Color field is checked, at full
        // alpha.
        room.Level.Session.SetFlag("b", false);
        room.Step();
        Assert.Equal(new Color(255, 0, 0), Player.P_DashA.Color);
        room.Level.Session.SetFlag("a", false);
        room.Step();
        room.Dispose();
        // Color is compared with a fixed hex value rather than a captured one, since the static
        // constructor captures only Color2 of this type.
        Assert.Equal((DashA, Calc.HexToColor("44B7FF")), (Player.P_DashA.Color2, Player.P_DashA.Color));
    }

    [Fact]
    public void DustIsTransparentWhileTheFlagHolds() {
        using Room room = new();
        // With the flag not yet set, the first step leaves the dust colour as captured; setting it
        // turns both dust colours transparent until it is cleared.
        room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0, new { flag = "still" });
        room.Step();
        Assert.Equal(Dust, ParticleTypes.Dust.Color2);
        room.Level.Session.SetFlag("still");
        room.Step();
        Assert.Equal((Color.Transparent, Color.Transparent), (ParticleTypes.Dust.Color, ParticleTypes.Dust.Color2));
        room.Level.Session.SetFlag("still", false);
        room.Step();
        Assert.Equal(Dust, ParticleTypes.Dust.Color2);
    }

    /// <summary>
    /// Four rooms with two dust controllers each: the first or the later one removed, both
    /// disposed, or their flags cleared one by one; the dust stays transparent while any controller
    /// still wants it and is restored on disposal.
    /// </summary>
    [Fact]
    public void DustStaysHiddenWhileAnotherControllerWantsItThenIsRestored() {
        Room room = new();
        // With no attributes these controllers have no flag to wait for, so removing one still
        // leaves the other hiding the dust.
        NoDustParticleController first = room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0);
        room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0);
        room.Step();
        first.RemoveSelf();
        room.Step();
        Assert.Equal(Color.Transparent, ParticleTypes.Dust.Color2);
        room.Dispose();
        Assert.Equal(Dust, ParticleTypes.Dust.Color2);

        room = new();
        room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0);
        NoDustParticleController later = room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0);
        room.Step();
        later.RemoveSelf();
        room.Step();
        Assert.Equal(Color.Transparent, ParticleTypes.Dust.Color2);
        room.Dispose();
        Assert.Equal(Dust, ParticleTypes.Dust.Color2);

        room = new();
        room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0);
        room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0);
        room.Step();
        room.Dispose();
        Assert.Equal(Dust, ParticleTypes.Dust.Color2);

        room = new();
        room.Level.Session.SetFlag("x");
        room.Level.Session.SetFlag("y");
        room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0, new { flag = "x" });
        room.Add<NoDustParticleController>("NoDustParticleController", 0, 0, 0, 0, new { flag = "y" });
        room.Step();
        room.Level.Session.SetFlag("x", false);
        room.Step();
        // x is cleared but y still holds, so Color stays transparent.
        Assert.Equal(Color.Transparent, ParticleTypes.Dust.Color);
        room.Level.Session.SetFlag("y", false);
        room.Step();
        room.Dispose();
        // As above, Color is checked against a fixed hex value because only Color2 was captured.
        Assert.Equal((Calc.HexToColor("DDDDDD"), Dust), (ParticleTypes.Dust.Color, ParticleTypes.Dust.Color2));
    }
}
