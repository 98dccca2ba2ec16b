// Stands in for iTween (global namespace), the Hashtable-driven tween component.
// Working replacement: each call adds an iTween component to the target that moves, scales, rotates,
// punches or fades it over "time" seconds after "delay" on the frame clock (every ease runs linear),
// then sends "oncomplete" by name (with "oncompleteparams") to "oncompletetarget" and removes itself.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

/// <summary>One running tween on its GameObject; the static methods start them.</summary>
public class iTween : MonoBehaviour
{
    private string _type;
    private Hashtable _args;
    private float _delay;
    private float _time;
    private float _elapsed;
    private bool _running;
    private bool _stopped;
    private Action<float> _apply;

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, new Hashtable { { "position", position }, { "time", time } });
    }

    /// <summary>Keys: position (Vector3 or Transform) or x/y/z, islocal, looktarget, time, delay, oncomplete*.</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, "move", args);
    }

    public static void MoveAdd(GameObject target, Vector3 amount, float time)
    {
        MoveAdd(target, new Hashtable { { "amount", amount }, { "time", time } });
    }

    /// <summary>Keys: amount or x/y/z, moved along the target's own axes.</summary>
    public static void MoveAdd(GameObject target, Hashtable args)
    {
        Launch(target, "moveadd", args);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, new Hashtable { { "scale", scale }, { "time", time } });
    }

    /// <summary>Keys: scale (Vector3 or Transform) or x/y/z, for the local scale.</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, "scale", args);
    }

    public static void ScaleAdd(GameObject target, Vector3 amount, float time)
    {
        Launch(target, "scaleadd", new Hashtable { { "amount", amount }, { "time", time } });
    }

    /// <summary>Keys: rotation (Euler Vector3 or Transform) or x/y/z, islocal.</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, "rotate", args);
    }

    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        PunchScale(target, new Hashtable { { "amount", amount }, { "time", time } });
    }

    /// <summary>Keys: amount or x/y/z: the scale swings by up to that much and ends where it began.</summary>
    public static void PunchScale(GameObject target, Hashtable args)
    {
        Launch(target, "punchscale", args);
    }

    /// <summary>Keys: alpha (or amount): the alpha of the renderers' material colours, children included.</summary>
    public static void FadeTo(GameObject target, Hashtable args)
    {
        Launch(target, "fade", args);
    }

    /// <summary>Stops and removes every tween on the object.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Dispose();
        }
    }

    private static void Launch(GameObject target, string type, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween._type = type;
        tween._args = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
        // Only time and delay set the timing in this stub, unlike iTween, which also reads speed,
        // looptype, onstart and onupdate: those keys are ignored here, so each tween runs once
        // over time seconds (1 by default) and only oncomplete is sent.
        tween._time = tween.Float("time", 1f);
        tween._delay = tween.Float("delay", 0f);
    }

    private void Update()
    {
        if (_stopped || _type == null)
        {
            return;
        }
        _elapsed += Time.deltaTime;
        if (_elapsed < _delay)
        {
            return;
        }
        if (!_running)
        {
            Begin();
        }
        float t = _time > 0f ? Mathf.Clamp01((_elapsed - _delay) / _time) : 1f;
        _apply(t);
        if (_args.ContainsKey("looktarget"))
        {
            object look = _args["looktarget"];
            // The stub snaps the object to face looktarget every frame and ignores looktime,
            // whereas iTween turns it toward the target over looktime.
            transform.LookAt(look is Transform lt ? lt.position : (Vector3)look);
        }
        if (t >= 1f)
        {
            Dispose();
            SendComplete();
        }
    }

    /// <summary>Replaces older running tweens of the same kind on this object, reads the start values and builds the setter.</summary>
    private void Begin()
    {
        _running = true;
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other != this && other._running && !other._stopped && Kind(other._type) == Kind(_type))
            {
                other.Dispose();
            }
        }
        Transform tr = transform;
        bool local = Bool("islocal");
        switch (_type)
        {
            case "move":
            {
                Vector3 from = local ? tr.localPosition : tr.position;
                Vector3 to = Target(from, "position", p => local ? p.localPosition : p.position);
                _apply = t =>
                {
                    Vector3 v = Vector3.LerpUnclamped(from, to, t);
                    if (local)
                    {
                        tr.localPosition = v;
                    }
                    else
                    {
                        tr.position = v;
                    }
                };
                break;
            }
            case "moveadd":
            {
                Vector3 from = tr.position;
                Vector3 by = tr.rotation * Target(Vector3.zero, "amount", null);
                _apply = t => tr.position = from + by * t;
                break;
            }
            case "scale":
            {
                Vector3 from = tr.localScale;
                Vector3 to = Target(from, "scale", p => p.localScale);
                _apply = t => tr.localScale = Vector3.LerpUnclamped(from, to, t);
                break;
            }
            case "scaleadd":
            {
                Vector3 from = tr.localScale;
                Vector3 by = Target(Vector3.zero, "amount", null);
                _apply = t => tr.localScale = from + by * t;
                break;
            }
            case "punchscale":
            {
                Vector3 from = tr.localScale;
                Vector3 amount = Target(Vector3.zero, "amount", null);
                _apply = t => tr.localScale = from + amount * ((1f - t) * Mathf.Sin(t * Mathf.PI * 4.5f));
                break;
            }
            case "rotate":
            {
                Vector3 from = (local ? tr.localRotation : tr.rotation).eulerAngles;
                Vector3 to = Target(from, "rotation", p => (local ? p.localRotation : p.rotation).eulerAngles);
                Vector3 turn = new Vector3(ShortestTurn(from.x, to.x), ShortestTurn(from.y, to.y), ShortestTurn(from.z, to.z));
                _apply = t =>
                {
                    Quaternion q = Quaternion.Euler(from + turn * t);
                    if (local)
                    {
                        tr.localRotation = q;
                    }
                    else
                    {
                        tr.rotation = q;
                    }
                };
                break;
            }
            case "fade":
            {
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                var starts = new float[renderers.Length];
                for (int i = 0; i < renderers.Length; i++)
                {
                    starts[i] = renderers[i].material.color.a;
                }
                float to = _args.ContainsKey("alpha") ? Float("alpha", 0f) : Float("amount", 0f);
                _apply = t =>
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        if (renderers[i] != null)
                        {
                            Color c = renderers[i].material.color;
                            c.a = Mathf.LerpUnclamped(starts[i], to, t);
                            renderers[i].material.color = c;
                        }
                    }
                };
                break;
            }
        }
    }

    /// <summary>The end vector: the whole-vector key (Vector3 or Transform) if given, else current with x/y/z overridden.</summary>
    private Vector3 Target(Vector3 current, string key, Func<Transform, Vector3> fromTransform)
    {
        Vector3 v = current;
        if (_args.ContainsKey(key))
        {
            object value = _args[key];
            v = value is Transform t ? fromTransform(t) : (Vector3)value;
        }
        v.x = Float("x", v.x);
        v.y = Float("y", v.y);
        v.z = Float("z", v.z);
        return v;
    }

    private void SendComplete()
    {
        if (!_args.ContainsKey("oncomplete"))
        {
            return;
        }
        string method = (string)_args["oncomplete"];
        GameObject receiver = _args.ContainsKey("oncompletetarget") ? (GameObject)_args["oncompletetarget"] : gameObject;
        if (receiver == null || !HasReceiver(receiver, method))
        {
            return;
        }
        receiver.SendMessage(method, _args.ContainsKey("oncompleteparams") ? _args["oncompleteparams"] : null);
    }

    /// <summary>iTween sends without requiring a receiver: a missing method is skipped.</summary>
    private static bool HasReceiver(GameObject receiver, string method)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (MonoBehaviour behaviour in receiver.GetComponents<MonoBehaviour>())
        {
            for (Type type = behaviour.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo m in type.GetMethods(flags))
                {
                    if (m.Name == method && m.GetParameters().Length <= 1)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    private void Dispose()
    {
        _stopped = true;
        Destroy(this);
    }

    private float Float(string key, float fallback)
    {
        return _args.ContainsKey(key) ? Convert.ToSingle(_args[key]) : fallback;
    }

    private bool Bool(string key)
    {
        return _args.ContainsKey(key) && (bool)_args[key];
    }

    private static string Kind(string type)
    {
        return type == "moveadd" ? "move" : type == "scaleadd" ? "scale" : type;
    }

    private static float ShortestTurn(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f)
        {
            d -= 360f;
        }
        else if (d < -180f)
        {
            d += 360f;
        }
        return d;
    }
}
