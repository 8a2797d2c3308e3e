// Stand-in for Monocle's Calc helpers and Ease curves, each doing what its name says.
using System.Globalization;

namespace Monocle;

public static class Calc {
    public static Random Random = new();

    /// <summary>"RRGGBB", with or without a leading '#'.</summary>
    public static Color HexToColor(string hex) {
        uint value = ParseHex(hex);
        return new Color((int)(value >> 16 & 0xFF), (int)(value >> 8 & 0xFF), (int)(value & 0xFF));
    }

    /// <summary>"RRGGBBAA", with or without a leading '#'.</summary>
    public static Color HexToColorWithAlpha(string hex) {
        uint value = ParseHex(hex);
        return new Color((int)(value >> 24 & 0xFF), (int)(value >> 16 & 0xFF), (int)(value >> 8 & 0xFF), (int)(value & 0xFF));
    }

    private static uint ParseHex(string hex) => uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);

    public static float ClampedMap(float value, float min, float max, float newMin = 0f, float newMax = 1f) =>
        MathHelper.Clamp((value - min) / (max - min), 0f, 1f) * (newMax - newMin) + newMin;

    public static float LerpClamp(float value1, float value2, float lerp) => MathHelper.Lerp(value1, value2, MathHelper.Clamp(lerp, 0f, 1f));

    public static float Approach(float value, float target, float maxMove) =>
        value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);

    public static float NextFloat(this Random random) => (float)random.NextDouble();

    public static float NextFloat(this Random random, float max) => random.NextFloat() * max;

    public static float NextAngle(this Random random) => random.NextFloat(MathHelper.TwoPi);

    public static float Range(this Random random, float min, float max) => min + random.NextFloat(max - min);

    public static Vector2 AngleToVector(float angle, float length) => new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * length;

    public static Vector2 Perpendicular(this Vector2 vector) => new(-vector.Y, vector.X);

    public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

    public static float Clamp(float value, float min, float max) => MathHelper.Clamp(value, min, max);
}

/// <summary>Each In curve as named; Out mirrors it, InOut runs In for the first half and Out for the second.</summary>
public static class Ease {
    public delegate float Easer(float t);

    public static readonly Easer Linear = t => t;

    public static readonly Easer SineIn = t => 1f - MathF.Cos(t * MathHelper.PiOver2);
    public static readonly Easer SineOut = Invert(SineIn);
    public static readonly Easer SineInOut = Follow(SineIn, SineOut);

    public static readonly Easer QuadIn = t => t * t;
    public static readonly Easer QuadOut = Invert(QuadIn);
    public static readonly Easer QuadInOut = Follow(QuadIn, QuadOut);

    public static readonly Easer CubeIn = t => t * t * t;
    public static readonly Easer CubeOut = Invert(CubeIn);
    public static readonly Easer CubeInOut = Follow(CubeIn, CubeOut);

    public static readonly Easer QuintIn = t => t * t * t * t * t;
    public static readonly Easer QuintOut = Invert(QuintIn);
    public static readonly Easer QuintInOut = Follow(QuintIn, QuintOut);

    public static readonly Easer ExpoIn = t => t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
    public static readonly Easer ExpoOut = Invert(ExpoIn);
    public static readonly Easer ExpoInOut = Follow(ExpoIn, ExpoOut);

    public static readonly Easer BackIn = t => t * t * (2.70158f * t - 1.70158f);
    public static readonly Easer BackOut = Invert(BackIn);
    public static readonly Easer BackInOut = Follow(BackIn, BackOut);

    public static readonly Easer BounceOut = t => {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
        if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
        return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
    };
    public static readonly Easer BounceIn = Invert(BounceOut);
    public static readonly Easer BounceInOut = Follow(BounceIn, BounceOut);

    /// <summary>
    /// Private in this stub, unlike Monocle, where Invert and Follow are public for building new
    /// curves.
    /// </summary>
    private static Easer Invert(Easer easer) => t => 1f - easer(1f - t);

    private static Easer Follow(Easer first, Easer second) =>
        t => t <= 0.5f ? first(t * 2f) / 2f : second(t * 2f - 1f) / 2f + 0.5f;
}
