/*
 * While a living player with a light is inside, sets that light's colour, alpha and start and end
 * radii. Each value is interpolated between its From and To setting by the player's position in
 * the trigger, per positionMode. There is no OnLeave, so the light keeps the values last written
 * after the player leaves.
 */
using System;
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.ReflectingPool.Triggers
{
    [CustomEntity("ReflectingPool/PlayerSpotlightModifierFadeTrigger")]
    public class PlayerSpotlightModifierFadeTrigger : Trigger
    {
        private readonly Color colorFrom;
        private readonly Color colorTo;
        private readonly float alphaFrom;
        private readonly float alphaTo;
        private readonly int startFadeFrom;
        private readonly int startFadeTo;
        private readonly int endFadeFrom;
        private readonly int endFadeTo;
        private readonly Trigger.PositionModes positionMode;

        public PlayerSpotlightModifierFadeTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            colorFrom = data.HexColor("colorFrom", Color.White);
            colorTo = data.HexColor("colorTo", Color.White);
            alphaFrom = data.Float("alphaFrom", 1f);
            alphaTo = data.Float("alphaTo", 1f);
            startFadeFrom = data.Int("startFadeFrom", 32);
            startFadeTo = data.Int("startFadeTo", 32);
            endFadeFrom = data.Int("endFadeFrom", 64);
            endFadeTo = data.Int("endFadeTo", 64);
            positionMode = data.Enum("positionMode", Trigger.PositionModes.NoEffect);
        }

        public override void OnStay(Player player)
        {
            base.OnStay(player);

            if (player != null && !player.Dead)
            {
                VertexLight light = player.Light;
                if (light != null)
                {
                    // The same lerp value drives all four properties.
                    float lerp = GetPositionLerp(player, positionMode);

                    light.Color = Color.Lerp(colorFrom, colorTo, lerp);
                    light.Alpha = Calc.LerpClamp(alphaFrom, alphaTo, lerp);
                    // The radii are rounded down to whole units; for example, 32 to 64 at lerp 0.5
                    // gives 48, and 32 to 33 at 0.5 gives 32.5, floored to 32.
                    light.StartRadius = MathF.Floor(Calc.LerpClamp(startFadeFrom, startFadeTo, lerp));
                    light.EndRadius = MathF.Floor(Calc.LerpClamp(endFadeFrom, endFadeTo, lerp));
                }
            }
        }
    }
}
