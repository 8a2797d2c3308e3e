/*
 * On entry, adds a single BlinkEffect, unless one already exists, that closes and reopens eyelid
 * bands over the HUD. The effect plays an optional sound when added, then runs a coroutine. The
 * coroutine disables pausing, moves eyeOpenness from 1 to 0 over the close time, waits the hold
 * time, returns it to 1 over the open time, re-enables pausing and removes the entity. Render
 * draws the lids from eyeOpenness each frame.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Monocle;
using Celeste.Mod.ReflectingPool.Utils;

namespace Celeste.Mod.ReflectingPool.Triggers.MyEyesSeeYouThroughYourReflection
{
    [CustomEntity("ReflectingPool/BlinkTrigger")]
    public class BlinkTrigger : Trigger
    {
        private readonly float closeDuration;
        private readonly float holdDuration;
        private readonly float openDuration;
        private readonly Color eyelidColor;
        private readonly string sfxEvent;

        public BlinkTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            closeDuration = data.Float("closeDuration", 0.15f);
            holdDuration = data.Float("holdDuration", 0.1f);
            openDuration = data.Float("openDuration", 0.25f);
            eyelidColor = data.HexColor("eyelidColor", Color.Black);
            sfxEvent = data.Attr("sfx", "");
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);

            // The Tracker lookup works because BlinkEffect carries [Tracked]; it keeps two blinks
            // from overlapping.
            if (Scene.Tracker.GetEntity<BlinkEffect>() != null)
            {
                return;
            }

            Scene.Add(new BlinkEffect(closeDuration, holdDuration, openDuration, eyelidColor, sfxEvent));
        }
    }

    [Tracked(false)]
    public class BlinkEffect : Entity
    {
        private readonly float closeTime;
        private readonly float holdTime;
        private readonly float openTime;
        private readonly Color color;
        private readonly string sfx;
        /// <summary>
        /// 1 means fully open and 0 fully closed; Render clamps it to that range.
        /// </summary>
        private float eyeOpenness = 1.0f;

        public BlinkEffect(float closeTime, float holdTime, float openTime, Color color, string sfx)
        {
            this.closeTime = closeTime;
            this.holdTime = holdTime;
            this.openTime = openTime;
            this.color = color;
            this.sfx = sfx;
            // HUD tagging matches the 1920×1080 coordinates used in Render. Global keeps the blink
            // alive through a room transition. The very low Depth draws it after entities with
            // higher depth.
            Tag = Tags.HUD | Tags.Global;
            Depth = -1000000;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            if (!string.IsNullOrEmpty(sfx))
            {
                Audio.Play(sfx);
            }
            Add(new Coroutine(BlinkRoutine()));
        }

        private IEnumerator BlinkRoutine()
        {
            float t = 0f;

            CutsceneUtils.DisablePause();

            while (t < closeTime)
            {
                t += Engine.DeltaTime;
                // For example, with closeTime 0.15 and a 1/60 second frame, openness drops to
                // about 0.889 after one frame. It can overshoot below 0 on the last frame, which
                // is why it is set to 0 afterwards.
                eyeOpenness = 1f - (t / closeTime);
                yield return null;
            }
            eyeOpenness = 0f;

            // A Monocle Coroutine that yields a float waits that many seconds.
            yield return holdTime;

            t = 0f;
            while (t < openTime)
            {
                t += Engine.DeltaTime;
                eyeOpenness = t / openTime;
                yield return null;
            }

            // Pausing is re-enabled before removal so the game is left pausable.
            CutsceneUtils.EnablePause();

            RemoveSelf();
        }

        public override void Render()
        {
            // At openness 0, easedOpenness is 0 and both edges sit at row 540, so the lids cover the
            // screen.
            float easedOpenness = Ease.CubeInOut(Calc.Clamp(eyeOpenness, 0f, 1f));

            float xLeft = -100f;
            float xRight = 1920f + 100f;
            float width = xRight - xLeft;
            int numSegments = 500;
            // The width of 2120 split into 500 segments gives 4.24 pixels per segment.
            float segmentWidth = width / numSegments;

            // Each rectangle is drawn 1 pixel wider than its step so neighbouring segments leave
            // no gaps.
            float overlap = 1f;
            float drawWidth = segmentWidth + overlap;

            for (int i = 0; i < numSegments; i++)
            {
                float x = xLeft + i * segmentWidth;
                // t runs across the 1920-pixel screen, and the sine bulge is zero in the 100-pixel
                // margins outside it.
                float t = x / 1920f;

                float sinOffset = (t >= 0f && t <= 1f) ? (float)System.Math.Sin(t * System.Math.PI) : 0f;

                // For example, at easedOpenness 0.5 the top edge sits at 540 - 300 - 150 = 90 at
                // the centre and at 540 - 150 = 390 at the screen sides, which gives an eye-shaped
                // opening. At 1, the edges lie beyond the screen.
                float topEdge = 540f - 600f * sinOffset * easedOpenness - 600f * easedOpenness * easedOpenness;
                float bottomEdge = 540f + 600f * sinOffset * easedOpenness + 600f * easedOpenness * easedOpenness;

                // Clamping keeps the lids from crossing the centre line.
                if (topEdge > 540f) topEdge = 540f;
                if (bottomEdge < 540f) bottomEdge = 540f;

                Draw.Rect(x, -100f, drawWidth, topEdge + 100f, color);

                Draw.Rect(x, bottomEdge, drawWidth, 1200f - bottomEdge, color);
            }
        }
    }
}
