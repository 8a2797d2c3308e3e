// Stand-in for the game's trigger, decal, solid and barrier bases, the thrown and flying objects
// whose collisions the mod hooks, the chapter panel, and screen wipes. Hooked methods run the
// handlers of their On.Celeste.* events around their own body.
using Monocle;

namespace Celeste;

public class Trigger : Entity {
    public enum PositionModes { NoEffect, HorizontalCenter, VerticalCenter, TopToBottom, BottomToTop, LeftToRight, RightToLeft }

    public bool PlayerIsInside;

    public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new Hitbox(data.Width, data.Height);
        Visible = false;
    }

    public virtual void OnEnter(Player player) => PlayerIsInside = true;
    public virtual void OnStay(Player player) { }
    public virtual void OnLeave(Player player) => PlayerIsInside = false;

    /// <summary>From 0 to 1 across the trigger as the mode names it; the centre modes give 1 at the centre.</summary>
    public float GetPositionLerp(Player player, PositionModes mode) => mode switch {
        PositionModes.LeftToRight => Calc.ClampedMap(player.Center.X, Left, Left + Width),
        PositionModes.RightToLeft => Calc.ClampedMap(player.Center.X, Left + Width, Left),
        PositionModes.TopToBottom => Calc.ClampedMap(player.Center.Y, Top, Top + Height),
        PositionModes.BottomToTop => Calc.ClampedMap(player.Center.Y, Top + Height, Top),
        PositionModes.HorizontalCenter => Calc.ClampedMap(Math.Abs(player.Center.X - Center.X), Width / 2f, 0f),
        PositionModes.VerticalCenter => Calc.ClampedMap(Math.Abs(player.Center.Y - Center.Y), Height / 2f, 0f),
        _ => 1f
    };
}

public class Decal : Entity {
    public float Rotation;
    public Color Color = Color.White;
    public Vector2 Scale;
    public bool parallax;
    public Component wave;
    private readonly MTexture texture;

    public Decal(string texture, Vector2 position, Vector2 scale, int depth) : base(position) {
        this.texture = GFX.Game[texture];
        Scale = scale;
        Depth = depth;
    }

    public override void Render() {
        base.Render();
        texture.Draw(Position, new Vector2(texture.Width, texture.Height) / 2f, Color, Scale, Rotation);
    }
}

public enum DashCollisionResults { NormalCollision, Rebound }

public class Solid : Entity {
    public Func<Player, Vector2, DashCollisionResults> OnDashCollide;
    public int SurfaceSoundIndex;

    public Solid(Vector2 position, float width, float height, bool safe) : base(position) {
        Collider = new Hitbox(width, height);
    }

    public void MoveTo(Vector2 position) => Position = position;
}

public class ClimbBlocker : Component {
    public ClimbBlocker(bool edge) : base(false, false) { }
}

public class InvisibleBarrier : Solid {
    public InvisibleBarrier(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) {
        Visible = false;
        Add(new ClimbBlocker(true));
    }
}

public struct CollisionData {
    public Solid Hit;
}

/// <summary>Hitting a wall stops the glider across it.</summary>
public class Glider : Entity {
    public Vector2 Speed;

    public Glider(Vector2 position) : base(position) { }

    public void OnCollideH(CollisionData data) => On.Celeste.Glider.ChainOnCollideH((self, hit) => self.Speed.X = 0f)(this, data);
}

public class Seeker : Entity {
    public Vector2 Speed;

    public Seeker(Vector2 position) : base(position) { }

    public void SlammedIntoWall(CollisionData data) => On.Celeste.Seeker.ChainSlammedIntoWall((self, hit) => self.Speed.X = 0f)(this, data);
}

public class TheoCrystal : Entity {
    public Vector2 Speed;

    public TheoCrystal(Vector2 position) : base(position) { }

    public void OnCollideH(CollisionData data) => On.Celeste.TheoCrystal.ChainOnCollideH((self, hit) => self.Speed.X = 0f)(this, data);

    public void OnCollideV(CollisionData data) => On.Celeste.TheoCrystal.ChainOnCollideV((self, hit) => self.Speed.Y = 0f)(this, data);
}

/// <summary>The chapter panel: Reset fills its modes with A, then B and C where the area has them.</summary>
public class OuiChapterPanel {
    public class Option {
        public string ID;
        public string Label;
    }

    public AreaKey Area;
    private List<Option> modes = new();

    public void Reset() => On.Celeste.OuiChapterPanel.Chain(self =>
        self.modes = new[] { "A", "B", "C" }.Take(AreaData.Areas[self.Area.ID].Sides)
            .Select(id => new Option { ID = id, Label = id + "-Side" }).ToList())(this);
}

/// <summary>Percent runs from 0 to 1 over Duration as the scene updates; then onComplete is called.</summary>
public abstract class ScreenWipe : Renderer {
    public readonly bool WipeIn;
    public float Percent;
    public float Duration = 0.5f;
    private readonly Action onComplete;

    protected ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null) {
        WipeIn = wipeIn;
        this.onComplete = onComplete;
        scene.Add(this);
    }

    public override void Update(Scene scene) {
        Percent = Calc.Approach(Percent, 1f, Engine.DeltaTime / Duration);
        if (Percent < 1f) return;
        scene.Renderers.Remove(this);
        onComplete?.Invoke();
    }
}
