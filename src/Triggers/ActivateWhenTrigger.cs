/*
 * Waits until a flag expression turns true, or false when invert is set, then waits an optional
 * delay and fires enter events on other triggers chosen by its nodes. Awake resolves the targets
 * once. For each node it takes every trigger covering that node, or the nearest trigger if none
 * covers it, skipping itself and duplicates. A coroutine polls the flags each frame through
 * FlagHelper and then calls ActivateTriggers, which re-enters each target for the current player.
 * A session flag keyed by the entity ID makes sessionOneUse last across room reloads.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool.Utils;

namespace Celeste.Mod.ReflectingPool.Triggers;

[CustomEntity("ReflectingPool/ActivateWhenTrigger")]
public class ActivateWhenTrigger : Trigger {
    // Trigger nodes
    private readonly Vector2[] nodes;
    // Settings
    private readonly string flags;
    private readonly float delay;
    private readonly bool invert;
    private readonly bool oneUse;
    private readonly bool sessionOneUse;
    // Storage
    private readonly EntityID id;
    private List<Trigger> targetTriggers;
    private bool activated;

    public ActivateWhenTrigger(EntityData data, Vector2 offset) : base(data, offset) {
        nodes = data.NodesOffset(offset);

        flags = data.Attr("flags");
        delay = data.Float("delay");
        invert = data.Bool("invert");
        oneUse = data.Bool("oneUse");
        sessionOneUse = data.Bool("sessionOneUse");

        id = new EntityID(data.Level.Name, data.ID);
    }

    // Initial Processing
    public override void Awake(Scene scene) {
        base.Awake(scene);

        // A session-one-use trigger that has already fired is removed here, before any targets are
        // resolved, so its coroutine never starts.
        if (sessionOneUse && SceneAs<Level>().Session.GetFlag("ActivateWhenTrigger_" + id.Key)) {
            RemoveSelf();
            return;
        }

        targetTriggers = [];
        foreach (Vector2 node in nodes) {
            bool foundTrigger = false;
            foreach (Trigger trigger in scene.Tracker.GetEntities<Trigger>()) {
                if (trigger.CollidePoint(node)) {
                    if (trigger != this && !targetTriggers.Contains(trigger)) {
                        targetTriggers.Add(trigger);
                    }
                    foundTrigger = true;
                }
            }
            if (!foundTrigger) {
                // This fallback has no distance limit, so it can pick a trigger far from the node;
                // if it returns this trigger, that result is skipped.
                Trigger closestTrigger = scene.Tracker.GetNearestEntity<Trigger>(node);
                if (closestTrigger != null && closestTrigger != this && !targetTriggers.Contains(closestTrigger)) {
                    targetTriggers.Add(closestTrigger);
                }
            }
        }

        Add(new Coroutine(WaitUntilConditionMet()));
    }

    // Wait until condition is met, then start delay, then activate
    private IEnumerator WaitUntilConditionMet() {
        Level level = SceneAs<Level>();

        while (true) {
            bool result = level.FlagCheck(flags);
            if (invert) result = !result;

            if (result)
                break;

            yield return null;
        }

        // In Monocle's Coroutine, yielding a float waits that many seconds.
        if (delay > 0f)
            yield return delay;

        ActivateTriggers();
    }

    private void ActivateTriggers() {
        activated = true;

        // Drops targets that left the scene during the wait, so their events are never called on
        // removed entities.
        targetTriggers.RemoveAll(t => t.Scene == null);

        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
        foreach (Trigger t in targetTriggers) {
            if (player != null) {
                // Leaving first means a target the player is already inside runs its enter logic
                // again instead of being passed over.
                if (t.PlayerIsInside) t.OnLeave(player);
                t.OnEnter(player);
            }
        }

        if (sessionOneUse) {
            SceneAs<Level>().Session.SetFlag("ActivateWhenTrigger_" + id.Key, true);
        }

        // Without either one-use option, the trigger stays in the room but its coroutine has
        // finished, so it never fires again.
        if (oneUse || sessionOneUse)
            RemoveSelf();
    }
}
