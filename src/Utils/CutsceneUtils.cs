/*
 * Static switches for the current level's cutscene, retry and pause state. Each call does nothing
 * when the active scene isn't a Level.
 */
namespace Celeste.Mod.ReflectingPool.Utils;

public static class CutsceneUtils {
    private static Level Level => Engine.Scene as Level;
    private static Player Player => Level?.Tracker.GetEntity<Player>();

    public static void MakeUnskippable() {
        if (Level is not { } level) return;
        level.InCutscene = false;
        level.CancelCutscene();
    }

    public static void EnableRetry() {
        if (Level is not { } level) return;
        level.CanRetry = true;
    }
    public static void DisableRetry() {
        if (Level is not { } level) return;
        level.CanRetry = false;
    }

    public static void DisablePause() {
        if (Level is not { } level) return;
        // While PauseLock is true, the pause menu can't be opened; EnablePause clears it.
        level.PauseLock = true;
    }
    public static void EnablePause() {
        if (Level is not { } level) return;
        level.PauseLock = false;
    }
}
