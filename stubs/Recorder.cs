// Stand-in: nothing is drawn or played here; the stand-in host appends what would have been drawn,
// played, rumbled or emitted to these lists, so that a run can print or read it.
using Microsoft.Xna.Framework.Graphics;

namespace StandIn;

/// <summary>One draw call: what, where, colour, scale, rotation, effects, blend state and target.</summary>
public record Drawn(string What, Vector2 Position, Color Color, Vector2 Scale, float Rotation = 0f,
    SpriteEffects Effects = SpriteEffects.None, BlendState Blend = null, string Target = null,
    VertexPositionColor[] Vertices = null);

/// <summary>One sound, music parameter, rumble, colour grade or particle burst.</summary>
public record Heard(string What, string Name, float Value = 0f, Vector2 Position = default, Color Color = default);

public static class Recorder {
    public static readonly List<Drawn> Drawn = new();
    public static readonly List<Heard> Heard = new();
    /// <summary>The blend state of the open sprite batch and the render target set, null for the screen.</summary>
    public static BlendState Blend;
    public static RenderTarget2D Target;

    public static void Draw(string what, Vector2 position, Color color, Vector2 scale, float rotation = 0f,
        SpriteEffects effects = SpriteEffects.None, VertexPositionColor[] vertices = null) =>
        Drawn.Add(new Drawn(what, position, color, scale, rotation, effects, Blend, Target?.Name, vertices));

    public static void Hear(string what, string name, float value = 0f, Vector2 position = default, Color color = default) =>
        Heard.Add(new Heard(what, name, value, position, color));

    public static void Clear() {
        Drawn.Clear();
        Heard.Clear();
        Blend = null;
        Target = null;
    }
}
