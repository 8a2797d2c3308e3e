/*
 * Sets session flags when the player enters or leaves, depending on the mode, optionally after a
 * delay, optionally by toggling, and optionally undone by leaveReset. The flag string is expanded
 * by FlagHelper.GetFlagsToSet. appliedFlags records the value written to each key, so ResetFlag
 * can write the inverses. hasTriggeredEnter marks that flags are currently applied. Update counts
 * the two delay timers down and fires the matching action. With onlyOnce, the trigger removes
 * itself after applying when leaveReset is off, or after resetting otherwise.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool.Utils;
using System.Collections.Generic;

namespace Celeste.Mod.ReflectingPool.Triggers
{
    [CustomEntity("ReflectingPool/SetFlagTrigger")]
    public class SetFlagTrigger : Trigger
    {
        private string flag;
        private bool state;
        private bool onlyOnce;
        private bool leaveReset;
        private float enterDelay;
        private float leaveDelay;
        private TriggerModes triggerMode;
        private bool toggle;
        /// <summary>
        /// Positive values are pending delays in seconds; zero means nothing is pending.
        /// </summary>
        private float currentEnterTimer;
        private float currentLeaveTimer;
        private bool hasTriggeredEnter = false;
        /// <summary>
        /// Key and written value of each flag from the last ApplyFlag; ResetFlag undoes these.
        /// </summary>
        private List<KeyValuePair<string, bool>> appliedFlags = new List<KeyValuePair<string, bool>>();

        public enum TriggerModes
        {
            OnEnter,
            OnLeave
        }

        public SetFlagTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            flag = data.Attr("flag", "");
            state = data.Bool("state", true);
            onlyOnce = data.Bool("onlyOnce", false);
            leaveReset = data.Bool("leaveReset", false);
            enterDelay = data.Float("enterDelay", 0f);
            leaveDelay = data.Float("leaveDelay", 0f);
            triggerMode = data.Enum("triggerMode", TriggerModes.OnEnter);
            toggle = data.Bool("toggle", false);
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);

            if (triggerMode == TriggerModes.OnEnter)
            {
                // Entering cancels a pending leave-reset, and while flags are still applied
                // nothing is reapplied.
                currentLeaveTimer = 0f;
                if (hasTriggeredEnter) return;

                if (enterDelay > 0f)
                {
                    currentEnterTimer = enterDelay;
                }
                else
                {
                    ApplyFlag();
                }
            }
            else if (triggerMode == TriggerModes.OnLeave)
            {
                currentLeaveTimer = 0f;
                // In leave mode, re-entering with applied flags and leaveReset undoes them; the
                // enter timer then leads to ResetFlag in Update.
                if (leaveReset && hasTriggeredEnter)
                {
                    if (enterDelay > 0f) currentEnterTimer = enterDelay;
                    else ResetFlag();
                }
                else if (!onlyOnce)
                {
                    // Without leaveReset and onlyOnce, the trigger re-arms, forgetting its record
                    // without changing the session.
                    hasTriggeredEnter = false;
                    appliedFlags.Clear();
                }
            }
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);

            if (triggerMode == TriggerModes.OnEnter)
            {
                // Leaving cancels a pending delayed apply.
                currentEnterTimer = 0f;

                if (leaveReset && hasTriggeredEnter)
                {
                    if (leaveDelay > 0f)
                    {
                        currentLeaveTimer = leaveDelay;
                    }
                    else
                    {
                        ResetFlag();
                    }
                }
                else if (!onlyOnce)
                {
                    hasTriggeredEnter = false;
                    appliedFlags.Clear();
                }
            }
            else if (triggerMode == TriggerModes.OnLeave)
            {
                currentEnterTimer = 0f;

                // In leave mode, flags are applied only if they are not already applied.
                if (!hasTriggeredEnter)
                {
                    if (leaveDelay > 0f) currentLeaveTimer = leaveDelay;
                    else ApplyFlag();
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (currentEnterTimer > 0f)
            {
                currentEnterTimer -= Engine.DeltaTime;
                if (currentEnterTimer <= 0f)
                {
                    // The meaning of each timer depends on the mode: the enter timer applies in
                    // enter mode and resets in leave mode, and the leave timer does the reverse.
                    if (triggerMode == TriggerModes.OnEnter) ApplyFlag();
                    else ResetFlag();
                }
            }

            if (currentLeaveTimer > 0f)
            {
                currentLeaveTimer -= Engine.DeltaTime;
                if (currentLeaveTimer <= 0f)
                {
                    if (triggerMode == TriggerModes.OnEnter) ResetFlag();
                    else ApplyFlag();
                }
            }
        }

        private void ApplyFlag()
        {
            if (!string.IsNullOrEmpty(flag))
            {
                appliedFlags.Clear();
                IEnumerable<KeyValuePair<string, bool>> flagsToSet = FlagHelper.GetFlagsToSet(flag, state);
                
                foreach (var kvp in flagsToSet)
                {
                    bool valueToApply;
                    if (toggle)
                    {
                        // With toggle, each key is set to the inverse of its current session
                        // value, and the configured state is ignored.
                        valueToApply = !SceneAs<Level>().Session.GetFlag(kvp.Key);
                    }
                    else
                    {
                        valueToApply = kvp.Value;
                    }
                    
                    SceneAs<Level>().Session.SetFlag(kvp.Key, valueToApply);
                    appliedFlags.Add(new KeyValuePair<string, bool>(kvp.Key, valueToApply));
                }
            }
            // Set even when the flag string is empty, so enter and leave logic still treat the
            // trigger as fired.
            hasTriggeredEnter = true;
            // With leaveReset on, the trigger stays in the scene so it can later reset; ResetFlag
            // removes it then.
            if (onlyOnce && !leaveReset)
            {
                RemoveSelf();
            }
        }

        private void ResetFlag()
        {
            if (!string.IsNullOrEmpty(flag))
            {
                foreach (var oldFlag in appliedFlags)
                {
                    // Writes the inverse of the recorded value, not the value before applying; for
                    // example, a flag set to true is reset to false even if it was already true.
                    SceneAs<Level>().Session.SetFlag(oldFlag.Key, !oldFlag.Value);
                }
            }
            appliedFlags.Clear();
            hasTriggeredEnter = false;

            if (onlyOnce)
            {
                RemoveSelf();
            }
        }
    }
}
