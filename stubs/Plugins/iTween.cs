// Stand-in for iTween: ValueTo (linear only), Hash and Stop; each tween is an iTween component on its target.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear, spring, punch,
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc, easeInBounce, easeOutBounce, easeInOutBounce,
        easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic
    }

    public enum LoopType { none, loop, pingPong }

    Hashtable args;
    object from, to;
    float time, delay, elapsed;
    LoopType loopType;
    bool running, forward = true, stopped;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        // An odd trailing argument is quietly dropped here, while iTween's Hash logs an error and
        // returns null for an odd argument count.
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    /// <summary>Tweens "from" to "to" over "time" seconds after "delay", calling onstart, onupdate (with the value) and oncomplete.</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        if (!target || args == null) return;
        if (!args.ContainsKey("from") || !args.ContainsKey("to"))
        {
            Debug.LogError("iTween Error: ValueTo() requires a 'from' and 'to' value.");
            return;
        }
        var tween = target.AddComponent<iTween>();
        tween.args = args;
        tween.from = args["from"];
        tween.to = args["to"];
        tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        var loop = args["looptype"];
        tween.loopType = loop is LoopType l ? l : loop is string s && Enum.TryParse(s, true, out LoopType p) ? p : LoopType.none;
    }

    /// <summary>Stops every tween on target.</summary>
    public static void Stop(GameObject target)
    {
        if (!target) return;
        foreach (var tween in target.GetComponents<iTween>())
        {
            tween.stopped = true;
            Destroy(tween);
        }
    }

    void Update()
    {
        if (stopped) return;
        elapsed += Time.deltaTime;
        if (!running)
        {
            if (elapsed + 1e-4f < delay) return;
            running = true;
            elapsed -= delay;
            Callback("onstart", null);
            if (stopped) return;
        }
        if (time <= 0f || elapsed + 1e-4f >= time)
        {
            if (loopType == LoopType.none)
            {
                stopped = true;
                Callback("onupdate", to);
                Callback("oncomplete", null);
                Destroy(this);
                return;
            }
            elapsed = time > 0f ? elapsed % time : 0f;
            if (loopType == LoopType.pingPong) forward = !forward;
        }
        // Only linear motion is done here and any "easetype" argument is ignored, while iTween
        // eases ValueTo by default with easeOutExpo.
        float t = time > 0f ? elapsed / time : 1f;
        Callback("onupdate", forward ? Lerp(from, to, t) : Lerp(to, from, t));
    }

    // Sends the named method to the callback's target (default: this GameObject), or calls a delegate.
    void Callback(string key, object value)
    {
        var callback = args[key];
        if (callback == null) return;
        var param = key == "onupdate" ? value : args[key + "params"];
        try
        {
            if (callback is Delegate d)
            {
                d.DynamicInvoke(d.Method.GetParameters().Length == 0 ? null : new[] { param });
                return;
            }
            var targetArg = args[key + "target"];
            var receiver = targetArg == null ? gameObject : targetArg as GameObject;
            if (!receiver) return;
            if (param != null) receiver.SendMessage(callback.ToString(), param, SendMessageOptions.DontRequireReceiver);
            else receiver.SendMessage(callback.ToString(), SendMessageOptions.DontRequireReceiver);
        }
        catch (Exception e)
        {
            Debug.LogException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
        }
    }

    static object Lerp(object a, object b, float t)
    {
        switch (a)
        {
            case Vector3 v when b is Vector3 w: return v + (w - v) * t;
            case Vector2 v when b is Vector2 w: return v + (w - v) * t;
            case Color c when b is Color d: return c + (d - c) * t;
            case Rect r when b is Rect s:
                return new Rect(r.x + (s.x - r.x) * t, r.y + (s.y - r.y) * t, r.width + (s.width - r.width) * t, r.height + (s.height - r.height) * t);
            case IConvertible _ when b is IConvertible:
                float x = Convert.ToSingle(a), y = Convert.ToSingle(b);
                return x + (y - x) * t;
            default:
                return t < 1f ? a : b;
        }
    }
}
