// Stand-in for Celeste's player, its hair, sprite and light, and the game's shared colours and
// particle types. There is no physics: a run moves the player by setting its position. Each update
// does what the game does for triggers: enter, stay and leave from hitbox overlap.
using Monocle;
using StandIn;

namespace Celeste;

public enum Facings { Left = -1, Right = 1 }

public enum PlayerSpriteMode { Madeline, MadelineNoBackpack, Badeline, MadelineSoul, MadelineAsBadeline, Playback }

public class Player : Entity {
    public static Color NormalHairColor = Calc.HexToColor("AC3232");
    public static Color UsedHairColor = Calc.HexToColor("44B7FF");
    public static Color TwoDashesHairColor = Calc.HexToColor("FF6DEF");
    public static Color NormalBadelineHairColor = Calc.HexToColor("9B3FB5");
    public static Color UsedBadelineHairColor = Calc.HexToColor("6A2B8C");
    public static Color TwoDashesBadelineHairColor = Calc.HexToColor("D84FE0");
    public static Color FlyPowerHairColor = Calc.HexToColor("F2EB6D");
    public static Color FlashHairColor = Color.White;

    public static readonly ParticleType P_DashA = new() { Color = Calc.HexToColor("44B7FF"), Color2 = Calc.HexToColorWithAlpha("44B7FF80") };
    public static readonly ParticleType P_DashB = new() { Color = Calc.HexToColor("AC3232"), Color2 = Calc.HexToColorWithAlpha("AC323280") };
    public static readonly ParticleType P_DashBadB = new() { Color = Calc.HexToColor("9B3FB5"), Color2 = Calc.HexToColorWithAlpha("9B3FB580") };

    public readonly PlayerSprite Sprite;
    public readonly PlayerHair Hair;
    public readonly VertexLight Light = new();
    public bool Dead;
    public Facings Facing = Facings.Right;
    public int Dashes = 1;
    public Vector2 CameraAnchor;
    public Vector2 CameraAnchorLerp;
    public bool CameraAnchorIgnoreX;
    public bool CameraAnchorIgnoreY;
    private bool wasDashB;

    /// <summary>
    /// Always builds a Madeline sprite, unlike the game's Player constructor, which also takes the
    /// sprite mode.
    /// </summary>
    public Player(Vector2 position) : base(position) {
        Collider = new Hitbox(8f, 11f, -4f, -11f);
        Add(Hair = new PlayerHair(Sprite = new PlayerSprite(PlayerSpriteMode.Madeline)));
        Add(Sprite);
        Add(Light);
        Hair.Color = NormalHairColor;
        Hair.Start();
    }

    /// <summary>A dash spends one dash; a dash from two is a B dash. It leaves a trail.</summary>
    public void Dash() {
        wasDashB = Dashes == 2;
        Dashes = Math.Max(0, Dashes - 1);
        CreateTrail();
    }

    /// <summary>The trail takes the hair colour of the moment.</summary>
    public void CreateTrail() =>
        On.Celeste.Player.Chain(self => Recorder.Draw("trail", self.Position, self.Hair.Color, self.Sprite.Scale))(this);

    public override void Update() {
        base.Update();
        Hair.AfterUpdate();
        if (Dead) return;
        foreach (Trigger trigger in Scene.Tracker.GetEntities<Trigger>()) {
            if (trigger.Scene == null) continue;
            if (trigger.Collidable && CollideCheck(trigger)) {
                if (!trigger.PlayerIsInside) trigger.OnEnter(this);
                trigger.OnStay(this);
            } else if (trigger.PlayerIsInside) {
                trigger.OnLeave(this);
            }
        }
    }
}

public class PlayerSprite : Sprite {
    public readonly PlayerSpriteMode Mode;

    public PlayerSprite(PlayerSpriteMode mode) : base("player_" + mode) {
        Mode = mode;
        Play("idle");
    }
}

/// <summary>Hair nodes hang from the head away from the facing and follow it halfway each update.</summary>
public class PlayerHair : Component {
    public Color Color = Color.White;
    public Color Border = Color.Black;
    public Facings Facing = Facings.Right;
    public readonly List<Vector2> Nodes = new();
    private readonly PlayerSprite sprite;

    public PlayerHair(PlayerSprite sprite) : base(true, true) {
        this.sprite = sprite;
    }

    private Vector2 Head => Entity.Position + sprite.Position + new Vector2(0f, -8f * Math.Abs(sprite.Scale.Y));
    private Vector2 Step => new(-2f * (int)Facing, 2f);

    public void Start() {
        Nodes.Clear();
        for (int i = 0; i < 4; i++) Nodes.Add(Head + Step * i);
    }

    public void AfterUpdate() {
        Nodes[0] = Head;
        for (int i = 1; i < Nodes.Count; i++) Nodes[i] = Vector2.Lerp(Nodes[i], Nodes[i - 1] + Step, 0.5f);
    }

    /// <summary>
    /// Records each node's border and colour instead of drawing hair textures as the game does.
    /// </summary>
    public override void Render() {
        foreach (Vector2 node in Nodes) {
            Recorder.Draw("hair.border", node, Border, sprite.Scale);
            Recorder.Draw("hair", node, Color, sprite.Scale);
        }
    }
}

public class VertexLight : Component {
    public Color Color = Color.White;
    public float Alpha = 1f;
    public float StartRadius = 32f;
    public float EndRadius = 64f;

    public VertexLight() : base(false, false) { }
}

public static class BadelineOldsite {
    public static Color HairColor = Calc.HexToColor("9B3FB5");
}

public static class ParticleTypes {
    public static readonly ParticleType Dust = new() { Color = Calc.HexToColor("DDDDDD"), Color2 = Calc.HexToColorWithAlpha("AAAAAA80") };
}
