// Stand-in for Monocle's textures, atlases, sprites and particles. Textures are blank placeholders
// with a size; drawing one, or a sprite, records it in StandIn.Recorder, and so does a particle burst.
using StandIn;

namespace Monocle;

/// <summary>
/// Textures draw nothing, and every atlas path gives a 16 by 8 placeholder where Monocle's atlas
/// holds real images. Subtextures are not clipped to their parent as Monocle's are. Sprites accept
/// any animation id and never advance a frame. Emit records one entry instead of spawning
/// particles.
/// </summary>
public class MTexture {
    /// <summary>The size of every placeholder texture: there is no art here.</summary>
    public const int PlaceholderWidth = 16, PlaceholderHeight = 8;

    public readonly string AtlasPath;
    public readonly Rectangle ClipRect;

    public MTexture(string atlasPath, Rectangle clipRect) {
        AtlasPath = atlasPath;
        ClipRect = clipRect;
    }

    public int Width => ClipRect.Width;
    public int Height => ClipRect.Height;

    public MTexture GetSubtexture(int x, int y, int width, int height) =>
        new(AtlasPath, new Rectangle(ClipRect.X + x, ClipRect.Y + y, width, height));

    public void Draw(Vector2 position, Vector2 origin, Color color) => Draw(position, origin, color, Vector2.One, 0f);

    public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale, float rotation) =>
        Recorder.Draw($"{AtlasPath} {ClipRect}", position - origin * scale, color, scale, rotation);
}

public class Atlas {
    public MTexture this[string path] => new(path, new Rectangle(0, 0, MTexture.PlaceholderWidth, MTexture.PlaceholderHeight));

    /// <summary>The index-th frame of an animation, named by the path and its two-digit index.</summary>
    public MTexture GetAtlasSubtexturesAt(string key, int index) => this[key + index.ToString("00")];
}

public class Sprite : Component {
    public readonly string ID;
    public Vector2 Position;
    public Vector2 Scale = Vector2.One;
    public float Rotation;
    public Color Color = Color.White;

    public Sprite(string id) : base(false, true) {
        ID = id;
    }

    public string CurrentAnimationID { get; private set; } = "";
    public int CurrentAnimationFrame { get; private set; }

    public void Play(string id, bool restart = false) {
        if (CurrentAnimationID == id && !restart) return;
        CurrentAnimationID = id;
        CurrentAnimationFrame = 0;
    }

    public void SetAnimationFrame(int frame) => CurrentAnimationFrame = frame;

    public override void Render() =>
        Recorder.Draw($"{ID}:{CurrentAnimationID}:{CurrentAnimationFrame}", Entity.Position + Position, Color, Scale, Rotation);
}

public class SpriteBank {
    public Sprite Create(string id) => new(id);
}

public class ParticleType {
    public enum ColorModes { Static, Blink }

    public Color Color;
    public Color Color2;
    public ColorModes ColorMode;
    public float Size;
    public float SizeRange;
    public float SpeedMin;
    public float SpeedMax;
    public float SpeedMultiplier;
    public float LifeMin;
    public float LifeMax;
    public float DirectionRange;

    public ParticleType() { }

    public ParticleType(ParticleType copy) {
        Color = copy.Color;
        Color2 = copy.Color2;
        ColorMode = copy.ColorMode;
        Size = copy.Size;
        SizeRange = copy.SizeRange;
        SpeedMin = copy.SpeedMin;
        SpeedMax = copy.SpeedMax;
        SpeedMultiplier = copy.SpeedMultiplier;
        LifeMin = copy.LifeMin;
        LifeMax = copy.LifeMax;
        DirectionRange = copy.DirectionRange;
    }
}

public class ParticleSystem {
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction) =>
        Recorder.Hear("particles", null, amount, position, type.Color);
}
