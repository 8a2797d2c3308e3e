/*
 * Moves one or more music parameters between exit and enter values while the player uses the
 * trigger, gated by an optional flag expression. In NoEffect position mode, entering runs a
 * coroutine that eases from the exit values to the enter values over EaseDuration after an
 * optional delay. Leaving, when RevertOnLeave is set, eases back without the delay. In any other
 * position mode, OnStay maps the player's position across the trigger to a value from 0 to 1,
 * eases it and applies it every frame, and leaving snaps back to the exit values. A single
 * Coroutine component is reused, so starting a new ease replaces one still in progress.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool.Utils;

namespace Celeste.Mod.ReflectingPool.Triggers;

[CustomEntity("ReflectingPool/AdvancedMusicParamTrigger")]
public class AdvancedMusicParamTrigger : Trigger {
    public PositionModes PositionMode;
    public Ease.Easer Easer;
    public float EaseDuration;
    public float Delay;
    public bool RevertOnLeave;
    public string Flags;

    private readonly string[] parameters;
    private readonly float[] enterValues;
    private readonly float[] exitValues;
    private Coroutine routine;

    public AdvancedMusicParamTrigger(EntityData data, Vector2 offset) : base(data, offset) {
        PositionMode = data.Enum("positionMode", PositionModes.NoEffect);
        EaseDuration = data.Float("easeDuration", 1f);
        Delay = data.Float("delay");
        RevertOnLeave = data.Bool("revertOnLeave");
        Flags = data.Attr("flags");

        string easingName = data.Attr("easing", "Linear");
        Easer = GetEaserByName(easingName);

        // Names are split on commas and trimmed. Empty entries keep their place, so indices still
        // line up with the value lists, and ApplyValues skips them.
        parameters = data.Attr("parameters").Split(',');
        for (int i = 0; i < parameters.Length; i++)
            parameters[i] = parameters[i].Trim();

        // Values are matched to parameters by index, and a shorter list repeats its last value.
        // For example, parameters "a,b,c" with enterValues "1,0.5" give a=1, b=0.5 and c=0.5. An
        // unparseable entry becomes 1 for enter values or 0 for exit values.
        enterValues = ArrayHelper.ParseFloatArray(data.Attr("enterValues", "1"), 1f);
        exitValues = ArrayHelper.ParseFloatArray(data.Attr("exitValues", "0"), 0f);

        // Created inactive; nothing runs until OnEnter or OnLeave calls Replace, which starts it.
        Add(routine = new Coroutine(false));
    }

    /// <summary>
    /// An empty flag string always counts as active.
    /// </summary>
    private bool IsActive(Level level) => string.IsNullOrEmpty(Flags) || level.FlagCheck(Flags);

    private float GetMappedValue(float[] array, int index) {
        if (array == null || array.Length == 0) return 0.0f;
        return index < array.Length ? array[index] : array[array.Length - 1];
    }

    private void ApplyValues(float lerpAmount) {
        for (int i = 0; i < parameters.Length; i++) {
            if (string.IsNullOrEmpty(parameters[i])) continue;
            float enterValue = GetMappedValue(enterValues, i);
            float exitValue = GetMappedValue(exitValues, i);

            // The lerp runs from the exit value to the enter value, so 0 gives exit values and 1
            // gives enter values. For example, exit 0, enter 1 and lerp 0.25 set 0.25.
            float calculatedValue = MathHelper.Lerp(exitValue, enterValue, lerpAmount);
            Audio.SetMusicParam(parameters[i], calculatedValue);
        }
    }
    /// <summary>
    /// Unknown or misspelled names fall back to Linear.
    /// </summary>
    private Ease.Easer GetEaserByName(string name) {
        // Matching ignores case, so "SineInOut" and "sineinout" select the same curve.
        return name.ToLower() switch {
            "cubein" => Ease.CubeIn,
            "cubeout" => Ease.CubeOut,
            "cubeinout" => Ease.CubeInOut,
            "quadin" => Ease.QuadIn,
            "quadout" => Ease.QuadOut,
            "quadinout" => Ease.QuadInOut,
            "sinein" => Ease.SineIn,
            "sineout" => Ease.SineOut,
            "sineinout" => Ease.SineInOut,
            "quintin" => Ease.QuintIn,
            "quintout" => Ease.QuintOut,
            "quintinout" => Ease.QuintInOut,
            "backin" => Ease.BackIn,
            "backout" => Ease.BackOut,
            "backinout" => Ease.BackInOut,
            "bouncein" => Ease.BounceIn,
            "bounceout" => Ease.BounceOut,
            "bounceinout" => Ease.BounceInOut,
            "expoin" => Ease.ExpoIn,
            "expoout" => Ease.ExpoOut,
            "expoinout" => Ease.ExpoInOut,
            _ => Ease.Linear,
        };
    }

    public override void OnEnter(Player player) {
        base.OnEnter(player);
        Level level = SceneAs<Level>();
        if (level == null || !IsActive(level)) return;

        // Position modes ignore OnEnter; in those modes the values follow the player in OnStay
        // instead.
        if (PositionMode is PositionModes.NoEffect)
            routine.Replace(EaseRoutine(true));
    }

    public override void OnStay(Player player) {
        base.OnStay(player);
        Level level = SceneAs<Level>();
        if (level == null || !IsActive(level)) return;

        if (PositionMode is not PositionModes.NoEffect) {
            // Clamped so the easer only ever sees values from 0 to 1.
            float posLerp = MathHelper.Clamp(GetPositionLerp(player, PositionMode), 0f, 1f);
            float finalLerp = Easer != null ? Easer(posLerp) : posLerp;
            ApplyValues(finalLerp);
        }
    }

    public override void OnLeave(Player player) {
        base.OnLeave(player);
        // Without RevertOnLeave, the last applied values stay in place after the player leaves.
        if (!RevertOnLeave) return;

        Level level = SceneAs<Level>();
        if (level == null) return;

        if (PositionMode is PositionModes.NoEffect)
            routine.Replace(EaseRoutine(false));
        else
            ApplyValues(0f);
    }

    private IEnumerator EaseRoutine(bool entering) {
        // The delay applies only when entering.
        if (Delay > 0f && entering)
            yield return Delay;

        // The duration has a floor of 0.01 seconds, so a zero or negative EaseDuration can't
        // divide by zero. In that case the ease finishes within a frame or two.
        float duration = Math.Max(0.01f, EaseDuration);
        // p grows by the fraction of the duration that passed this frame. At 60 fps with a 1
        // second ease, it rises by about 0.0167 per frame.
        for (float p = 0f; p < 1f; p += Engine.DeltaTime / duration) {
            float ease = Easer != null ? Easer(MathHelper.Clamp(p, 0f, 1f)) : p;
            // When leaving, the curve runs in reverse, so the values move from enter toward exit.
            float currentLerp = entering ? ease : 1f - ease;

            ApplyValues(currentLerp);
            yield return null;
        }

        // The loop stops before p reaches 1, so the exact end value is applied once more after it.
        ApplyValues(entering ? 1f : 0f);
    }
}
