// Stand-in for the LeanTween tweening library: tweens of position, anchored position and scale
// that advance each frame on engine time and call their completion once at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal GameObject target;
    internal Func<Vector3> get;
    internal Action<Vector3> set;
    internal Vector3 from, to;
    internal float duration, elapsed;
    internal bool started, loopClamp;
    internal Func<float, float> ease = t => t;
    internal Action onComplete;

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setEaseInBack()
    {
        ease = t => t * t * (2.70158f * t - 1.70158f);
        return this;
    }

    public LTDescr setEaseOutBack()
    {
        ease = t => 1 + (t - 1) * (t - 1) * (2.70158f * (t - 1) + 1.70158f);
        return this;
    }

    public LTDescr setEaseInOutCubic()
    {
        ease = t => t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
        return this;
    }

    /// <summary>Repeats from the start for ever; a looping tween never completes.</summary>
    public LTDescr setLoopClamp()
    {
        loopClamp = true;
        return this;
    }
}

public class LeanTween
{
    static readonly List<LTDescr> s_tweens = new List<LTDescr>();

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, () => gameObject.transform.position, v => gameObject.transform.position = v, to, time);

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, () => gameObject.transform.localScale, v => gameObject.transform.localScale = v, to, time);

    public static LTDescr moveX(RectTransform rectTrans, float to, float time) =>
        Add(rectTrans.gameObject, () => rectTrans.anchoredPosition, v => rectTrans.anchoredPosition = new Vector2(v.x, rectTrans.anchoredPosition.y), new Vector3(to, 0), time);

    public static LTDescr moveY(RectTransform rectTrans, float to, float time) =>
        Add(rectTrans.gameObject, () => rectTrans.anchoredPosition, v => rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, v.y), new Vector3(0, to), time);

    public static void cancel(GameObject gameObject)
    {
        s_tweens.RemoveAll(t => t.target == gameObject);
    }

    static LTDescr Add(GameObject target, Func<Vector3> get, Action<Vector3> set, Vector3 to, float time)
    {
        var tween = new LTDescr { target = target, get = get, set = set, to = to, duration = time };
        // The list grows without a cap in this stub, unlike LeanTween, which holds 400 tweens by
        // default and logs an error when more are added.
        s_tweens.Add(tween);
        return tween;
    }

    /// <summary>Advances every tween by dt; called by the engine's player loop once a frame.</summary>
    internal static void Update(float dt)
    {
        foreach (var tween in s_tweens.ToArray())
        {
            if (tween.target == null)
            {
                s_tweens.Remove(tween);
                continue;
            }
            if (!tween.started)
            {
                tween.started = true;
                tween.from = tween.get();
            }
            tween.elapsed += dt;
            float t = tween.duration <= 0 ? 1 : Math.Min(tween.elapsed / tween.duration, 1);
            tween.set(Vector3.LerpUnclamped(tween.from, tween.to, tween.ease(t)));
            if (t >= 1)
            {
                if (tween.loopClamp)
                {
                    tween.elapsed = 0;
                    continue;
                }
                s_tweens.Remove(tween);
                if (tween.onComplete != null)
                {
                    Engine.Guard(tween.onComplete);
                }
            }
        }
    }

    internal static void Clear() => s_tweens.Clear();
}
