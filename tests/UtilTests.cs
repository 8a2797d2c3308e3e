/*
 * Checks start-text labels on the chapter panel, the checkerboard wipe's geometry and completion,
 * FlagHelper's expressions and flag picking, RandomHelper's ranges and edge cases, and
 * CutsceneUtils. Several tests reseed Calc.Random so their picks repeat.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.ReflectingPool.Utils;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using StandIn;

namespace ReflectingPool.Tests;

public class UtilTests {
    [Fact]
    public void StartTextLabelsEachModeThatHasADialogKey() {
        // The SID's slash, dash and space become underscores in the keys and the C-side key adds
        // _C; the B-side, with no key, keeps its own label, and the {~} markup is stripped from
        // "Drown".
        Room.Chapter("Pool/1-Deep End", 3, "# labels\nreflectingpool_starttext_Pool_1_Deep_End= Dive\nreflectingpool_starttext_Pool_1_Deep_End_C= {~}Drown{/~}\n");
        using Room room = new();
        Assert.Equal(["Dive", "B-Side", "Drown"], Room.PanelLabels());
    }

    [Fact]
    public void CheckerboardWipeGrowsCellsFromTheCentreAndCompletes() {
        using Room room = new();
        bool done = false;
        ScreenWipe wipe = Everest.LoadWipe("Celeste.Mod.ReflectingPool.Wipes.CheckerboardWaveWipe", room.Level, false, () => done = true);
        room.Step(10);
        List<Drawn> drawn = room.Render();
        VertexPositionColor[] vertices = drawn.Single(d => d.What == "vertices").Vertices;
        // Vertices come six per cell, cells indexed col * 9 + row; a cell's width is its second
        // vertex's X minus its first's.
        float Size(int col, int row) => vertices[(col * 9 + row) * 6 + 1].Position.X - vertices[(col * 9 + row) * 6].Position.X;
        // Ten frames in, cell (7, 4) is larger than (3, 2) and the corner cell (0, 0) has not
        // appeared.
        Assert.True(Size(7, 4) > Size(3, 2) && Size(3, 2) > 0f && Size(0, 0) == 0f);
        Assert.Equal(Color.White, vertices[0].Color);
        Assert.Contains(drawn, d => d.Target == null && d.What == "wipe-target");
        Assert.Same(wipe, room.Level.Renderers.Single());
        // Near the end a rect scaled 1922 × 1082 is drawn; the next frame finishes the wipe, calls
        // the callback and removes the renderer.
        wipe.Percent = 0.995f;
        Assert.Contains(room.Render(), d => d.What == "rect" && d.Scale == new Vector2(1922f, 1082f));
        room.Step();
        Assert.True(done);
        Assert.Empty(room.Level.Renderers);

        // Wiping in draws black cells and a ReverseSubtract-blended rect, where wiping out drew
        // white.
        Everest.LoadWipe("Celeste.Mod.ReflectingPool.Wipes.CheckerboardWaveWipe", room.Level, true);
        room.Render();
        Assert.Equal(Color.Black, Recorder.Drawn.Single(d => d.What == "vertices").Vertices[0].Color);
        Assert.Contains(Recorder.Drawn, d => d.What == "rect" && d.Blend.ColorBlendFunction == BlendFunction.ReverseSubtract);
    }

    [Fact]
    public void FlagHelperChecksExpressionsAndPicksFlagsToSet() {
        Session session = new();
        session.SetFlag("a");
        Assert.Equal((true, false), (session.FlagCheck("a && !b"), session.FlagCheck("a && b")));
        Assert.Equal([new("x", true), new("y", false)], FlagHelper.GetFlagsToSet("x, !y", true));
        Dictionary<string, string> memory = new() { ["p||q"] = "q" };
        // Memory is keyed by the group with spaces removed, so " p ||q" reuses the stored pick q;
        // "&& r" adds r, both with the value false.
        Assert.Equal([new("q", false), new("r", false)], FlagHelper.ResolveFlagGroup(" p ||q && r", false, memory));
    }

    /// <summary>
    /// Operators chain left to right with no precedence: "a || b &amp;&amp; b" is (a || b)
    /// &amp;&amp; b, false, while "b &amp;&amp; a || a" is true; a trailing operator leaves the
    /// left value, and a blank string passes.
    /// </summary>
    [Theory]
    [InlineData("a || b", true)]
    [InlineData("b || c", false)]
    [InlineData("a && b", false)]
    [InlineData("a , a", true)]
    [InlineData("b !|| c", true)]
    [InlineData("a !&& b", true)]
    [InlineData("a ^ b", true)]
    [InlineData("a !^ b", false)]
    [InlineData("a ?? b", true)]
    [InlineData("a || b && b", false)]
    [InlineData("b && a || a", true)]
    [InlineData("b &&", false)]
    [InlineData("a &&", true)]
    [InlineData("!b", true)]
    [InlineData("  ", true)]
    public void FlagCheckAppliesOperatorsLeftToRight(string flags, bool expected) {
        Session session = new();
        session.SetFlag("a");
        // The session also holds a flag literally named "a ?? b", the same text as one InlineData
        // row.
        session.SetFlag("a ?? b");
        Assert.Equal(expected, session.FlagCheck(flags));
    }

    [Fact]
    public void FlagsToSetChooseOneOptionPerGroupAndKeepCommasInGroups() {
        Calc.Random = new Random(3);
        HashSet<string> picked = new();
        // Each call returns one pick from the || group; forty calls with seed 3 are expected to
        // see both p set and q cleared.
        for (int i = 0; i < 40; i++) picked.Add(Assert.Single(FlagHelper.GetFlagsToSet("p || !q", true)).ToString());
        Assert.Equal(["[p, True]", "[q, False]"], picked.Order());
        Assert.Equal([new("a,b", true)], FlagHelper.ResolveFlagGroup("a,b", true));
        Dictionary<string, string> memory = new();
        string first = FlagHelper.ResolveFlagGroup("m || n", true, memory)[0].Key;
        // The remembered pick holds for the same group written with different spacing.
        Assert.All(Enumerable.Range(0, 20), _ => Assert.Equal(first, FlagHelper.ResolveFlagGroup("m||  n", true, memory)[0].Key));
        Assert.Empty(FlagHelper.GetFlagsToSet(" ,! ", true));
    }

    [Fact]
    public void RandomHelperCallsStayInTheirRanges() {
        Calc.Random = new Random(5);
        Assert.Equal(5f, RandomHelper.RandomDir(5f).Length(), 3);
        Assert.InRange(RandomHelper.RandomDir(2f, 3f).Length(), 2f, 3f);
        Assert.InRange(RandomHelper.RandomPointInCircle(4f).Length(), 0f, 4f);
        Assert.Equal(2, RandomHelper.ChooseExcluding([1, 2, 1], 1));
        // 7 is the only item with a positive weight.
        Assert.Equal(7, RandomHelper.ChooseWeighted([5, 6, 7], [0f, -3f, 1f]));
        Assert.Contains(RandomHelper.RandomSign(), new[] { -1, 1 });
        Assert.True(RandomHelper.Chance(100f) && !RandomHelper.Chance(0f));
        List<int> list = [1, 2, 3, 4, 5];
        RandomHelper.Shuffle(list);
        Assert.Equal([1, 2, 3, 4, 5], list.Order());
    }

    [Fact]
    public void RandomHelperHandlesDegenerateInputs() {
        // When every item is excluded the excluded value comes back; an empty list gives 0, weight
        // arrays of unequal length give null, and no positive weight still returns one of the
        // items.
        Assert.Equal(4, RandomHelper.ChooseExcluding([4, 4], 4));
        Assert.Contains(RandomHelper.ChooseWeighted(["x", "y"], [0f, -1f]), new[] { "x", "y" });
        Assert.Null(RandomHelper.ChooseWeighted(["x"], [1f, 2f]));
        Assert.Null(RandomHelper.Choose(new string[0]));
        Assert.Equal(0, RandomHelper.ChooseExcluding(new List<int>(), 1));
    }

    [Fact]
    public void CutsceneUtilsActOnTheCurrentLevelOnly() {
        using Room room = new();
        room.Level.InCutscene = true;
        CutsceneUtils.MakeUnskippable();
        CutsceneUtils.DisableRetry();
        CutsceneUtils.DisablePause();
        Assert.Equal((false, false, false, true), (room.Level.InCutscene, room.Level.SkippingCutscene, room.Level.CanRetry, room.Level.PauseLock));
        CutsceneUtils.EnableRetry();
        CutsceneUtils.EnablePause();
        Assert.Equal((true, false), (room.Level.CanRetry, room.Level.PauseLock));
        // With a plain Scene as Engine.Scene the helpers leave the room's level alone, so they act
        // only on the current scene as a Level.
        Engine.Scene = new Scene();
        CutsceneUtils.DisableRetry();
        Assert.True(room.Level.CanRetry);
    }
}
