// Stand-in for LeanTween (DentedPixel): real tweens ticked by the frames with Time.deltaTime: value, alphaCanvas,
// move/moveLocal (also along 4-point bezier paths), scale, rotate and delayedCall, with easing, delays and the
// onStart/onUpdate/onComplete callbacks. cancel drops a tween without its onComplete, and a tween whose object
// was destroyed is dropped silently. Only the Action overloads exist, so `delegate { }` calls stay unambiguous.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInSine, easeOutSine,
    easeInOutSine, easeInOutExpo, easeInOutCirc, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack
}

public class LTDescr
{
    internal enum Kind { Delay, Value, Alpha, Move, MoveLocal, MovePath, MoveLocalPath, Scale, Rotate, RotateLocal }

    internal Kind m_kind;
    internal GameObject m_target;
    internal bool m_hasTarget;
    internal CanvasGroup m_canvasGroup;
    internal Vector3 m_from;
    internal Vector3 m_to;
    internal Vector3[] m_path;
    internal int m_axis = -1;
    internal bool m_fromSet;
    internal bool m_started;
    internal float m_time;
    internal LeanTweenType m_ease = LeanTweenType.linear;
    internal Action m_onComplete;
    internal Action m_onStart;
    internal Action<float> m_onUpdateFloat;
    internal Action<Vector3> m_onUpdateVector;

    public int id { get; internal set; }
    public float delay { get; set; }
    public float passed { get; set; }
    public float speed { get; set; } = -1;

    public LTDescr setDelay(float d) { delay = d; return this; }
    public LTDescr setEase(LeanTweenType easeType) { m_ease = easeType; return this; }
    public LTDescr setOnComplete(Action onComplete) { m_onComplete = onComplete; return this; }
    public LTDescr setOnStart(Action onStart) { m_onStart = onStart; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { m_onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector3> onUpdate, object onUpdateParam = null) { m_onUpdateVector = onUpdate; return this; }
    public LTDescr setTime(float time) { m_time = time; return this; }

    /// <summary>Applies the tween's current state at once.</summary>
    public LTDescr updateNow()
    {
        LeanTween.Step(this, 0);
        return this;
    }

    public void callOnCompletes()
    {
        if (m_onComplete != null) m_onComplete();
    }

    public LTDescr reset()
    {
        m_onComplete = null;
        m_onStart = null;
        m_onUpdateFloat = null;
        m_onUpdateVector = null;
        delay = 0;
        passed = 0;
        speed = -1;
        return this;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> s_tweens = new List<LTDescr>();
    static int s_nextId = 1;

    internal static void Reset()
    {
        s_tweens.Clear();
    }

    static LTDescr Add(LTDescr.Kind kind, GameObject target, float time)
    {
        LTDescr d = new LTDescr { m_kind = kind, m_target = target, m_hasTarget = target != null, m_time = time, id = s_nextId++ };
        s_tweens.Add(d);
        return d;
    }

    static LTDescr Add(LTDescr.Kind kind, GameObject target, Vector3 to, float time)
    {
        LTDescr d = Add(kind, target, time);
        d.m_to = to;
        return d;
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        LTDescr d = Add(LTDescr.Kind.Delay, null, 0);
        d.delay = delayTime;
        d.m_onComplete = callback;
        return d;
    }

    public static LTDescr value(float from, float to, float time) { return value(null, from, to, time); }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Value, gameObject, new Vector3(to, 0, 0), time);
        d.m_from = new Vector3(from, 0, 0);
        d.m_fromSet = true;
        return d;
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Alpha, canvasGroup.gameObject, new Vector3(to, 0, 0), time);
        d.m_canvasGroup = canvasGroup;
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.Move, gameObject, to, time); }
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.MoveLocal, gameObject, to, time); }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.MoveLocal, gameObject, new Vector3(to, 0, 0), time);
        d.m_axis = 0;
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.MovePath, gameObject, to[to.Length - 1], time);
        d.m_path = to;
        return d;
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3[] to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.MoveLocalPath, gameObject, to[to.Length - 1], time);
        d.m_path = to;
        return d;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.Scale, gameObject, to, time); }

    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Scale, gameObject, new Vector3(to, 0, 0), time);
        d.m_axis = 0;
        return d;
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.Rotate, gameObject, to, time); }
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.RotateLocal, gameObject, to, time); }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.RotateLocal, gameObject, new Vector3(0, 0, to), time);
        d.m_axis = 2;
        return d;
    }

    /// <summary>Drops the tween; its onComplete is not called. Stale ids are ignored.</summary>
    public static void cancel(int uniqueId)
    {
        s_tweens.RemoveAll(d => d.id == uniqueId);
    }

    public static void cancel(GameObject gameObject)
    {
        s_tweens.RemoveAll(d => ReferenceEquals(d.m_target, gameObject));
    }

    /// <summary>Advances every tween by dt seconds (the frame's scaled time).</summary>
    internal static void Update(float dt)
    {
        foreach (LTDescr d in s_tweens.ToArray())
        {
            if (!s_tweens.Contains(d)) continue;
            if (d.m_hasTarget && d.m_target == null)
            {
                s_tweens.Remove(d);
                continue;
            }
            float step = dt;
            if (d.delay > 0)
            {
                d.delay -= dt;
                if (d.delay > 0) continue;
                step = -d.delay;
                d.delay = 0;
            }
            if (Step(d, step))
            {
                s_tweens.Remove(d);
                Action done = d.m_onComplete;
                if (done != null) Engine.Call(done);
            }
        }
    }

    static void Begin(LTDescr d)
    {
        d.m_started = true;
        if (d.m_onStart != null) Engine.Call(d.m_onStart);
        if (d.m_fromSet || d.m_target == null) return;
        Transform t = d.m_target.transform;
        switch (d.m_kind)
        {
            case LTDescr.Kind.Alpha: d.m_from = new Vector3(d.m_canvasGroup.alpha, 0, 0); break;
            case LTDescr.Kind.Move: case LTDescr.Kind.MovePath: d.m_from = t.position; break;
            case LTDescr.Kind.MoveLocal: case LTDescr.Kind.MoveLocalPath: d.m_from = t.localPosition; break;
            case LTDescr.Kind.Scale: d.m_from = t.localScale; break;
            case LTDescr.Kind.Rotate: d.m_from = t.eulerAngles; break;
            case LTDescr.Kind.RotateLocal: d.m_from = t.localEulerAngles; break;
        }
        if (d.m_axis >= 0)
        {
            Vector3 to = d.m_from;
            if (d.m_axis == 0) to.x = d.m_to.x;
            if (d.m_axis == 2) to.z = d.m_to.z;
            d.m_to = to;
        }
    }

    /// <summary>Moves a started tween on by dt and applies it; true when it has finished.</summary>
    internal static bool Step(LTDescr d, float dt)
    {
        if (d.m_kind == LTDescr.Kind.Delay) return d.delay <= 0;
        if (!d.m_started) Begin(d);
        d.passed += dt;
        float ratio = d.m_time <= 0 ? 1 : Mathf.Clamp01(d.passed / d.m_time);
        float e = Ease(d.m_ease, ratio);
        Vector3 v = d.m_from + (d.m_to - d.m_from) * e;
        if (d.m_path != null) v = Bezier(d.m_path, e);
        Transform t = d.m_target != null ? d.m_target.transform : null;
        float reported = e;
        switch (d.m_kind)
        {
            case LTDescr.Kind.Value: reported = v.x; break;
            case LTDescr.Kind.Alpha: d.m_canvasGroup.alpha = v.x; break;
            case LTDescr.Kind.Move: case LTDescr.Kind.MovePath: t.position = v; break;
            case LTDescr.Kind.MoveLocal: case LTDescr.Kind.MoveLocalPath: t.localPosition = v; break;
            case LTDescr.Kind.Scale: t.localScale = v; break;
            case LTDescr.Kind.Rotate: t.eulerAngles = v; break;
            case LTDescr.Kind.RotateLocal: t.localEulerAngles = v; break;
        }
        if (d.m_onUpdateFloat != null) Engine.Call(() => d.m_onUpdateFloat(reported));
        if (d.m_onUpdateVector != null) Engine.Call(() => d.m_onUpdateVector(v));
        return ratio >= 1;
    }

    /// <summary>
    /// Each 4-point segment gets an equal share of the tween and is evaluated at its raw Bezier
    /// parameter, so speed varies along the path, unlike LeanTween, which spreads progress over
    /// each curve by arc length.
    /// </summary>
    static Vector3 Bezier(Vector3[] p, float t)
    {
        int segments = Math.Max(1, p.Length / 4);
        float st = t * segments;
        int i = Math.Min(segments - 1, (int)st);
        float u = st - i;
        Vector3 a = p[i * 4], b = p[i * 4 + 1], c = p[i * 4 + 2], d = p[i * 4 + 3];
        float w = 1 - u;
        return a * (w * w * w) + b * (3 * w * w * u) + c * (3 * w * u * u) + d * (u * u * u);
    }

    static float Ease(LeanTweenType type, float t)
    {
        const float s = 1.70158f;
        switch (type)
        {
            case LeanTweenType.easeOutQuad: return 1 - (1 - t) * (1 - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return 1 - (float)Math.Pow(1 - t, 3);
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
            case LeanTweenType.easeInSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case LeanTweenType.easeInOutSine: return -((float)Math.Cos(Math.PI * t) - 1) / 2;
            case LeanTweenType.easeInOutExpo:
                if (t == 0 || t == 1) return t;
                return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2 : (2 - (float)Math.Pow(2, -20 * t + 10)) / 2;
            case LeanTweenType.easeInOutCirc:
                return t < 0.5f ? (1 - (float)Math.Sqrt(1 - 4 * t * t)) / 2 : ((float)Math.Sqrt(1 - (float)Math.Pow(-2 * t + 2, 2)) + 1) / 2;
            case LeanTweenType.easeOutBounce: return Bounce(t);
            case LeanTweenType.easeInOutBounce: return t < 0.5f ? (1 - Bounce(1 - 2 * t)) / 2 : (1 + Bounce(2 * t - 1)) / 2;
            case LeanTweenType.easeInBack: return (s + 1) * t * t * t - s * t * t;
            case LeanTweenType.easeOutBack: return 1 + (s + 1) * (float)Math.Pow(t - 1, 3) + s * (float)Math.Pow(t - 1, 2);
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1 / d) return n * t * t;
        if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
