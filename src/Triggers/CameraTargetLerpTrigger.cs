/*
 * Steers the player's camera anchor towards the trigger's nodes while the player is inside. In the
 * two flag-switch modes, an ordered list of session flags picks a node index, and the camera
 * blends from the previous node to that one either over time or by the player's position in the
 * trigger. In sequence mode, the player's position moves the camera along the node path. OnStay
 * writes the anchor, lerp strength and ignored axes every frame. OnLeave clears them unless
 * another trigger whose type name contains "CameraTarget" still holds the player.
 */
using System;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.ReflectingPool.Triggers
{
    [CustomEntity("ReflectingPool/CameraTargetLerpTrigger")]
    [Tracked]
    public class CameraTargetLerpTrigger : Trigger
    {
        /// <summary>
        /// Flag names in order; flag i maps to node i + 1.
        /// </summary>
        private string[] flags;
        public LerpBehaviors Behavior;
        public float TransitionTime;
        public PositionModes PositionMode;
        public float Strength;
        public bool XOnly;
        public bool YOnly;
        public string DeleteFlag;
        /// <summary>
        /// When set, OnEnter starts transitionPercent at 1 instead of 0.
        /// </summary>
        public bool SnapOnEnter;

        private Ease.Easer easer;
        /// <summary>
        /// One camera position per node: the node minus half of the 320×180 view, so the node sits
        /// at the screen centre. For example, a node at (400, 300) gives (240, 210).
        /// </summary>
        private List<Vector2> targets = new List<Vector2>();
        /// <summary>
        /// Node index currently targeted by the flag-switch modes; previousIndex is the node the
        /// transition starts from.
        /// </summary>
        private int activeIndex;
        private int previousIndex;
        /// <summary>
        /// Progress of the time transition from 0 to 1; at 1 the camera sits on the active node.
        /// </summary>
        private float transitionPercent = 1f;

        public CameraTargetLerpTrigger(EntityData data, Vector2 offset)
            : base(data, offset)
        {
            foreach (Vector2 item in data.Nodes)
            {
                targets.Add(item + offset - new Vector2(320f, 180f) * 0.5f);
            }

            Behavior = data.Enum("behavior", LerpBehaviors.FlagSwitch_TimeTransition);
            string flagsData = data.Attr("flags", "");
            // Splits on ';', drops empty pieces and trims each one, so "a; b;;c" becomes a, b, c.
            flags = flagsData.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < flags.Length; i++)
            {
                flags[i] = flags[i].Trim();
            }

            TransitionTime = data.Float("transitionTime", 1f);
            PositionMode = data.Enum("positionMode", PositionModes.NoEffect);
            Strength = data.Float("strength", 1f);
            XOnly = data.Bool("xOnly");
            YOnly = data.Bool("yOnly");
            DeleteFlag = data.Attr("deleteFlag", "");
            SnapOnEnter = data.Bool("snapOnEnter");

            easer = ParseEaser(data.Attr("easing", "SineInOut"));
        }

        /// <summary>
        /// Matching ignores case, and any unlisted name, "sineinout" included, falls back to
        /// SineInOut.
        /// </summary>
        private Ease.Easer ParseEaser(string easeStr)
        {
            switch (easeStr.ToLower())
            {
                case "linear": return Ease.Linear;
                case "sinein": return Ease.SineIn;
                case "sineout": return Ease.SineOut;
                case "quadin": return Ease.QuadIn;
                case "quadout": return Ease.QuadOut;
                case "quadinout": return Ease.QuadInOut;
                case "cubeinout": return Ease.CubeInOut;
                case "expoinout": return Ease.ExpoInOut;
                case "backinout": return Ease.BackInOut;
                default: return Ease.SineInOut;
            }
        }

        /// <summary>
        /// Gives 0 when no flag holds. Otherwise the last flag that holds wins, capped at the last
        /// node. For example, with 3 nodes and flags a, b, c where b and c hold, c gives min(3, 2)
        /// = 2, while only a holding gives 1.
        /// </summary>
        private int DetermineActiveIndex(Session session)
        {
            if (Behavior == LerpBehaviors.SequenceThroughNodes)
            {
                return 0;
            }

            int detectedIndex = 0;
            for (int i = 0; i < flags.Length; i++)
            {
                if (Utils.FlagHelper.FlagCheck(session, flags[i]))
                {
                    detectedIndex = Math.Min(i + 1, targets.Count - 1);
                }
            }

            return detectedIndex;
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            // previousIndex equals activeIndex on entry, so the camera starts at the active node
            // rather than blending from another one.
            activeIndex = DetermineActiveIndex(SceneAs<Level>().Session);
            previousIndex = activeIndex;

            if (SnapOnEnter)
            {
                transitionPercent = 1f;
            }
            else
            {
                transitionPercent = 0f;
            }
        }

        public override void OnStay(Player player)
        {
            Level level = SceneAs<Level>();

            // While DeleteFlag is set, nothing is written, so the player keeps whatever camera
            // fields were last set.
            if (!string.IsNullOrEmpty(DeleteFlag) && level.Session.GetFlag(DeleteFlag))
            {
                return;
            }

            // The position lerp is clamped to 0..1 and scales Strength, except in the spatial
            // mode, which resets the strength below.
            float lerp = MathHelper.Clamp(GetPositionLerp(player, PositionMode), 0f, 1f);
            float targetStrength = Strength * lerp;
            Vector2 targetAnchor = player.CameraAnchor;

            if (Behavior == LerpBehaviors.SequenceThroughNodes)
            {
                // For example, with 3 nodes and lerp 0.75, pathProgress is 1.5, so i0 = 1, i1 = 2
                // and segmentLerp = 0.5 before easing. At lerp 1, i0 and i1 are both 2.
                float pathProgress = lerp * (targets.Count - 1);
                int i0 = Calc.Clamp((int)Math.Floor(pathProgress), 0, targets.Count - 1);
                int i1 = Calc.Clamp((int)Math.Ceiling(pathProgress), 0, targets.Count - 1);
                float segmentLerp = pathProgress - i0;
                targetAnchor = Vector2.Lerp(targets[i0], targets[i1], easer(segmentLerp));
            }
            else
            {
                int detectedIndex = DetermineActiveIndex(level.Session);

                // A changed flag result starts a new transition from the node that was active
                // until now.
                if (detectedIndex != activeIndex)
                {
                    previousIndex = activeIndex;
                    activeIndex = detectedIndex;
                    transitionPercent = 0f;
                }

                if (Behavior == LerpBehaviors.FlagSwitch_TimeTransition)
                {
                    if (transitionPercent < 1f)
                    {
                        // Each frame adds DeltaTime / TransitionTime; with TransitionTime 1 and 60
                        // frames a second, the transition takes about 60 frames.
                        transitionPercent = Calc.Approach(transitionPercent, 1f, Engine.DeltaTime / TransitionTime);
                    }

                    Vector2 from = targets[previousIndex];
                    Vector2 to = targets[activeIndex];
                    targetAnchor = Vector2.Lerp(from, to, easer(transitionPercent));
                }
                else if (Behavior == LerpBehaviors.FlagSwitch_Spatial)
                {
                    Vector2 from = targets[previousIndex];
                    Vector2 to = targets[activeIndex];
                    targetAnchor = Vector2.Lerp(from, to, easer(lerp));
                    // In the spatial mode, position drives the blend between nodes, so the
                    // strength is always full Strength.
                    targetStrength = Strength;
                }
            }

            player.CameraAnchor = targetAnchor;
            player.CameraAnchorLerp = Vector2.One * targetStrength;
            // The axes are crossed: YOnly makes the camera ignore the anchor's X, and XOnly makes
            // it ignore the anchor's Y.
            player.CameraAnchorIgnoreX = YOnly;
            player.CameraAnchorIgnoreY = XOnly;
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);

            bool anyCamTargetActive = false;
            foreach (Trigger trigger in Scene.Tracker.GetEntities<Trigger>())
            {
                // The match is by type name, so any trigger class whose name contains
                // "CameraTarget" counts, this one included.
                if (trigger != this && trigger.PlayerIsInside && trigger.GetType().Name.Contains("CameraTarget"))
                {
                    anyCamTargetActive = true;
                    break;
                }
            }

            if (!anyCamTargetActive)
            {
                // With lerp zero and no ignored axes, the camera no longer follows the anchor.
                player.CameraAnchorIgnoreX = false;
                player.CameraAnchorIgnoreY = false;
                player.CameraAnchorLerp = Vector2.Zero;
            }
        }

        public enum LerpBehaviors
        {
            FlagSwitch_TimeTransition,
            FlagSwitch_Spatial,
            SequenceThroughNodes
        }
    }
}
