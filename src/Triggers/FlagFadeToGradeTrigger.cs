/*
 * Starts a colour-grade fade on the level when its flag condition, optionally inverted, becomes
 * true while the player is inside. It also fades on entry if the condition already holds. OnStay
 * watches for false-to-true edges, so the fade is requested once per edge rather than every frame,
 * and with oneUse the trigger removes itself after the first fade.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool.Utils;

namespace Celeste.Mod.ReflectingPool.Triggers
{
    [CustomEntity("ReflectingPool/FlagFadeToGrade")]
    public class FlagFadeToGradeTrigger : Trigger
    {
        private string colorGrade;
        public float speed;
        private string flag;
        private bool invertCondition;
        private bool oneUse;
        /// <summary>
        /// The condition result from the previous check; used to detect a false-to-true edge.
        /// </summary>
        private bool lastFlagState;

        public FlagFadeToGradeTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            colorGrade = data.Attr("colorGrade", "none");
            speed = data.Float("speed", 1f);
            flag = data.Attr("flag", "");
            invertCondition = data.Bool("invertCondition", false);
            oneUse = data.Bool("oneUse", false);
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            lastFlagState = CheckFlag();
            if (lastFlagState)
            {
                ApplyGrade();
            }
        }

        public override void OnStay(Player player)
        {
            base.OnStay(player);
            bool currentFlagState = CheckFlag();

            if (currentFlagState && !lastFlagState)
            {
                ApplyGrade();
            }

            lastFlagState = currentFlagState;
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);
            // Cleared on leave; OnEnter recomputes it on the next entry anyway.
            lastFlagState = false;
        }

        private void ApplyGrade()
        {
            // The value "none" becomes null in the NextColorGrade call.
            string gradeToApply = colorGrade == "none" ? null : colorGrade;
            Level level = SceneAs<Level>();
            level?.NextColorGrade(gradeToApply, speed);

            if (oneUse)
            {
                RemoveSelf();
            }
        }

        private bool CheckFlag()
        {
            Level level = SceneAs<Level>();
            if (level == null) return false;

            bool flagMet = FlagHelper.FlagCheck(level, flag);
            // invertCondition makes the trigger fire when FlagCheck fails.
            return invertCondition ? !flagMet : flagMet;
        }
    }
}
