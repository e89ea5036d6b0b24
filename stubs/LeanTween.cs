// Stand-in for LeanTween: tweens advance with the engine's frames (1/60 s each), linearly (the ease setters change
// nothing), end exactly on their target, and ping-pong or clamp-loop where asked.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal GameObject target;
    internal Vector3 from, to;
    internal Action<Vector3> set;
    internal Action<Vector2> onUpdate;
    internal float time, delay, passed;
    internal bool loopClamp, loopPingPong;

    public LTDescr setLoopPingPong() { loopPingPong = true; return this; }
    public LTDescr setLoopClamp() { loopClamp = true; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnUpdate(Action<Vector2> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setEaseSpring() => this;
    public LTDescr setEaseInSine() => this;
    public LTDescr setEaseInBounce() => this;
}

public static class LeanTween
{
    static List<LTDescr> tweens = new List<LTDescr>();

    public static void reset() => tweens.Clear();
    /// <summary>
    /// Drops the object's tweens with no final step, so values stay where the last frame put them,
    /// as LeanTween.cancel(GameObject) does by default.
    /// </summary>
    public static void cancel(GameObject gameObject) => tweens.RemoveAll(t => t.target == gameObject);

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
        => add(rectTrans.gameObject, rectTrans.localPosition, to, time, v => rectTrans.localPosition = v);

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
        => add(gameObject, gameObject.transform.localScale, to, time, v => gameObject.transform.localScale = v);

    public static LTDescr rotateAround(RectTransform rectTrans, Vector3 axis, float add, float time) => rotateAround(rectTrans.gameObject, axis, add, time);
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Vector3 from = gameObject.transform.rotation.eulerAngles;
        return LeanTween.add(gameObject, from, from + axis * add, time, v => gameObject.transform.rotation = new Quaternion(v));
    }

    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time) => add(gameObject, from, to, time, null);

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
        => add(canvasGroup.gameObject, new Vector3(canvasGroup.alpha, 0), new Vector3(to, 0), time, v => canvasGroup.alpha = v.x);

    static LTDescr add(GameObject target, Vector3 from, Vector3 to, float time, Action<Vector3> set)
    {
        var tween = new LTDescr { target = target, from = from, to = to, time = time, set = set };
        tweens.Add(tween);
        return tween;
    }

    // One frame of every tween.
    public static void update()
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if ((tween.delay -= 1f / 60) > 0) continue;
            tween.passed += 1f / 60;
            float t = tween.passed / tween.time;
            if (tween.loopClamp) t %= 1;
            else if (tween.loopPingPong) t = 1 - Math.Abs(t % 2 - 1);
            else if (t >= 1) tweens.Remove(tween);
            Vector3 v = t >= 1 ? tween.to : tween.from + (tween.to - tween.from) * t;
            tween.set?.Invoke(v);
            tween.onUpdate?.Invoke(v);
        }
    }
}
