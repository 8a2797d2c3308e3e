// Stand-in for Monocle's Engine, its graphics device, Draw and render targets. There is no graphics
// device here: the device, sprite batch and Draw record their calls in StandIn.Recorder.
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;
using StandIn;

namespace Monocle;

public static class Engine {
    public static Scene Scene;
    public const float DeltaTime = 1f / 60f;
    public const int Width = 1920;
    public const int Height = 1080;
    public static Matrix ScreenMatrix = Matrix.Identity;
    public static readonly GraphicsStandIn Graphics = new();
}

public class GraphicsStandIn {
    public readonly DeviceStandIn GraphicsDevice = new();
}

public class DeviceStandIn {
    public void SetRenderTarget(RenderTarget2D target) {
        Recorder.Target = target;
        Recorder.Draw("target", Vector2.Zero, Color.Transparent, Vector2.One);
    }

    public void Clear(Color color) => Recorder.Draw("clear", Vector2.Zero, color, Vector2.One);

    public RenderTargetBinding[] GetRenderTargets() =>
        Recorder.Target == null ? [] : [new RenderTargetBinding(Recorder.Target)];

    public void SetRenderTargets(params RenderTargetBinding[] targets) =>
        SetRenderTarget(targets.Length == 0 ? null : (RenderTarget2D)targets[0].RenderTarget);
}

public static class Draw {
    public static readonly SpriteBatchStandIn SpriteBatch = new();

    public static void Rect(float x, float y, float width, float height, Color color) =>
        Recorder.Draw("rect", new Vector2(x, y), color, new Vector2(width, height));
}

public class SpriteBatchStandIn {
    public void Begin() => Recorder.Blend = BlendState.AlphaBlend;

    public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState,
        DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect, Matrix transformMatrix) =>
        Recorder.Blend = blendState ?? BlendState.AlphaBlend;

    public void Draw(Texture2D texture, Vector2 position, Color color) =>
        Draw(texture, position, null, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);

    public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
        Vector2 origin, float scale, SpriteEffects effects, float layerDepth) =>
        Recorder.Draw(texture.Name, position - origin * scale, color, Vector2.One * scale, rotation, effects);

    public void End() => Recorder.Blend = null;
}

/// <summary>A named render target of a size; it stands for a texture that no device holds.</summary>
public class VirtualRenderTarget : IDisposable {
    public readonly string Name;
    public readonly int Width;
    public readonly int Height;
    public readonly RenderTarget2D Target;

    internal VirtualRenderTarget(string name, int width, int height) {
        Name = name;
        Width = width;
        Height = height;
        // No device can be had, so the texture object is made without one: it carries only its name.
        Target = (RenderTarget2D)RuntimeHelpers.GetUninitializedObject(typeof(RenderTarget2D));
        Target.Name = name;
    }

    public static implicit operator RenderTarget2D(VirtualRenderTarget target) => target.Target;

    /// <summary>Unregisters it from VirtualContent.</summary>
    public void Dispose() => VirtualContent.Targets.Remove(this);
}

public static class VirtualContent {
    /// <summary>The render targets made and not yet disposed.</summary>
    public static readonly List<VirtualRenderTarget> Targets = new();

    public static VirtualRenderTarget CreateRenderTarget(string name, int width, int height) {
        VirtualRenderTarget target = new(name, width, height);
        Targets.Add(target);
        return target;
    }
}
