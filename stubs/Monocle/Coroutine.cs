// Stand-in for Monocle's Coroutine and Tween components. A coroutine yields null for the next frame,
// a float to wait that many seconds, or a nested enumerator to run it first.
using System.Collections;

namespace Monocle;

/// <summary>
/// A yielded float already counts the frame it was yielded in, so the wait ends one frame sooner
/// than in Monocle, which sets the timer to the full value; Tween ignores its mode argument.
/// </summary>
public class Coroutine : Component {
    private readonly Stack<IEnumerator> enumerators = new();
    private readonly bool removeOnComplete;
    private float waitTimer;

    public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false) {
        this.removeOnComplete = removeOnComplete;
        enumerators.Push(functionCall);
    }

    public Coroutine(bool removeOnComplete = true) : base(false, false) {
        this.removeOnComplete = removeOnComplete;
    }

    public override void Update() {
        if (waitTimer > 0f) {
            waitTimer -= Engine.DeltaTime;
            return;
        }
        if (enumerators.Count == 0) return;
        IEnumerator now = enumerators.Peek();
        if (now.MoveNext()) {
            if (now.Current is float wait) waitTimer = wait - Engine.DeltaTime;
            else if (now.Current is IEnumerator nested) enumerators.Push(nested);
            return;
        }
        enumerators.Pop();
        if (enumerators.Count > 0) return;
        Active = false;
        if (removeOnComplete) RemoveSelf();
    }

    public void Replace(IEnumerator functionCall) {
        enumerators.Clear();
        enumerators.Push(functionCall);
        waitTimer = 0f;
        Active = true;
    }
}

public class Tween : Component {
    public enum TweenMode { Oneshot }

    public Action<Tween> OnUpdate;
    public float Eased;
    private readonly Ease.Easer easer;
    private readonly float duration;
    private float timeLeft;

    private Tween(Ease.Easer easer, float duration, bool start) : base(start, false) {
        this.easer = easer;
        this.duration = duration;
        timeLeft = duration;
    }

    public static Tween Create(TweenMode mode, Ease.Easer easer, float duration, bool start = false) => new(easer, duration, start);

    public override void Update() {
        timeLeft = Math.Max(0f, timeLeft - Engine.DeltaTime);
        float percent = 1f - timeLeft / duration;
        Eased = easer?.Invoke(percent) ?? percent;
        OnUpdate?.Invoke(this);
        if (timeLeft <= 0f) RemoveSelf();
    }
}
