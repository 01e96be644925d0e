// Stand-in for iTween (Bob Berkebile's tweening library), the calls the game makes: each tween is an iTween component
// added to the target and stepped in Update by Time.deltaTime ("delay", "time", "easetype", "looptype", "islocal",
// "space", "name"); callbacks "onstart"/"onupdate"/"oncomplete" are a method name (sent with "...params" to every
// component of "...target" or else the tweened object, private methods too, the argument converted to the parameter
// type) or an Action<object>. ValueTo passes the current value (a float, or a Vector3) to onupdate. Keys ignore case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInOutQuad,
        easeOutCubic,
        easeOutSine,
        easeInOutSine,
        easeInExpo,
        easeOutExpo,
        easeOutCirc,
        linear,
        easeOutBounce,
        easeInBack,
        easeOutElastic
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong
    }

    public static class Defaults
    {
        public static EaseType easeType = EaseType.easeOutExpo;
    }

    private enum Kind
    {
        MoveTo,
        MoveBy,
        ScaleTo,
        RotateTo,
        PunchPosition,
        PunchScale,
        ShakePosition,
        ShakeScale,
        Value
    }

    private static readonly List<iTween> _running = new List<iTween>();

    private Kind _kind;
    private Hashtable _args;
    private string _tweenName;
    private float _time;
    private float _delay;
    private EaseType _easeType;
    private LoopType _loopType;
    private bool _isLocal;
    private Space _space;

    private bool _started;
    private bool _stopped;
    private bool _reverse;
    private float _elapsed;

    private Vector3 _from;
    private Vector3 _to;
    private Vector3 _lastOffset;
    private Vector3 _value;
    private bool _valueIsVector;

    // ---- the calls -------------------------------------------------------------------------------------------------

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length - 1; i += 2)
        {
            table.Add(args[i], args[i + 1]);
        }
        return table;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveTo);
    }

    // Puts the object at the given position now and moves it back to where it was.
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        args = Clean(args);
        bool isLocal = args.Contains("islocal") && (bool)args["islocal"];
        Transform transform = target.transform;
        Vector3 original = isLocal ? transform.localPosition : transform.position;
        Vector3 from = TargetVector(args, "position", original);
        if (isLocal)
        {
            transform.localPosition = from;
        }
        else
        {
            transform.position = from;
        }
        args["position"] = original;
        Launch(target, args, Kind.MoveTo);
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveBy);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ScaleTo);
    }

    public static void ScaleFrom(GameObject target, Vector3 scale, float time)
    {
        ScaleFrom(target, Hash("scale", scale, "time", time));
    }

    // Sets the given scale now and scales back to the current one.
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        args = Clean(args);
        Transform transform = target.transform;
        Vector3 original = transform.localScale;
        transform.localScale = TargetVector(args, "scale", original);
        args["scale"] = original;
        Launch(target, args, Kind.ScaleTo);
    }

    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        RotateTo(target, Hash("rotation", rotation, "time", time));
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.RotateTo);
    }

    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        PunchScale(target, Hash("amount", amount, "time", time));
    }

    public static void PunchScale(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.PunchScale);
    }

    public static void PunchPosition(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.PunchPosition);
    }

    public static void ShakePosition(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ShakePosition);
    }

    public static void ShakeScale(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ShakeScale);
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        args = Clean(args);
        if (!args.Contains("onupdate") || !args.Contains("from") || !args.Contains("to"))
        {
            Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.");
            return;
        }
        Launch(target, args, Kind.Value);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Dispose();
        }
    }

    public static void StopByName(string name)
    {
        _running.RemoveAll(tween => tween == null);
        foreach (iTween tween in _running.ToArray())
        {
            if (tween._tweenName == name)
            {
                tween.Dispose();
            }
        }
    }

    public static void StopByName(GameObject target, string name)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            if (tween._tweenName == name)
            {
                tween.Dispose();
            }
        }
    }

    // ---- the running tween -----------------------------------------------------------------------------------------

    private static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        args = Clean(args);
        iTween tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._args = args;
        tween._tweenName = args["name"] as string;
        tween._time = GetFloat(args, "time", 1f);
        tween._delay = GetFloat(args, "delay", 0f);
        tween._easeType = args.Contains("easetype") ? (EaseType)args["easetype"] : Defaults.easeType;
        tween._loopType = LoopType.none;
        if (args.Contains("looptype"))
        {
            object loop = args["looptype"];
            tween._loopType = loop is LoopType ? (LoopType)loop : (LoopType)Enum.Parse(typeof(LoopType), loop.ToString(), true);
        }
        tween._isLocal = args.Contains("islocal") && (bool)args["islocal"];
        tween._space = args.Contains("space") ? (Space)args["space"] : Space.Self;
        _running.Add(tween);
    }

    private void Update()
    {
        if (_stopped)
        {
            return;
        }
        if (_args == null)
        {
            // A copy made by Instantiate, not a launched tween.
            Destroy(this);
            return;
        }
        if (!_started)
        {
            _delay -= Time.deltaTime;
            if (_delay > 0f)
            {
                return;
            }
            TweenStart();
            if (_stopped)
            {
                return;
            }
        }
        _elapsed += Time.deltaTime;
        if (_time <= 0f || _elapsed >= _time)
        {
            TweenComplete();
            return;
        }
        float percentage = _elapsed / _time;
        Apply(_reverse ? 1f - percentage : percentage);
        if (!_stopped)
        {
            CallBack("onupdate");
        }
    }

    private void OnDestroy()
    {
        _running.Remove(this);
    }

    private void Dispose()
    {
        _stopped = true;
        _running.Remove(this);
        Destroy(this);
    }

    private void TweenStart()
    {
        _started = true;
        CallBack("onstart");
        if (_stopped)
        {
            return;
        }
        ConflictCheck();

        Transform transform = this.transform;
        switch (_kind)
        {
            case Kind.MoveTo:
                _from = _isLocal ? transform.localPosition : transform.position;
                _to = TargetVector(_args, "position", _from);
                break;
            case Kind.ScaleTo:
                _from = transform.localScale;
                _to = TargetVector(_args, "scale", _from);
                break;
            case Kind.RotateTo:
                _from = (_isLocal ? transform.localRotation : transform.rotation).eulerAngles;
                Vector3 to = TargetVector(_args, "rotation", _from);
                // Turn the short way round.
                _to = new Vector3(NearestAngle(_from.x, to.x), NearestAngle(_from.y, to.y), NearestAngle(_from.z, to.z));
                break;
            case Kind.MoveBy:
            case Kind.PunchPosition:
                _to = TargetVector(_args, "amount", Vector3.zero);
                _lastOffset = Vector3.zero;
                break;
            case Kind.PunchScale:
            case Kind.ShakeScale:
                _from = transform.localScale;
                _to = TargetVector(_args, "amount", Vector3.zero);
                break;
            case Kind.ShakePosition:
                _from = _isLocal ? transform.localPosition : transform.position;
                _to = TargetVector(_args, "amount", Vector3.zero);
                break;
            case Kind.Value:
                _valueIsVector = _args["from"] is Vector3;
                _from = ValueAsVector(_args["from"]);
                _to = ValueAsVector(_args["to"]);
                break;
        }
    }

    private void TweenComplete()
    {
        Apply(_reverse ? 0f : 1f);
        if (_kind == Kind.Value && !_stopped)
        {
            CallBack("onupdate");
        }
        if (_loopType == LoopType.none)
        {
            Dispose();
        }
        else
        {
            _elapsed = 0f;
            if (_loopType == LoopType.pingPong)
            {
                _reverse = !_reverse;
            }
            else
            {
                Apply(0f);
            }
        }
        CallBack("oncomplete");
    }

    // A newer move/scale/rotate/punch/shake of the same kind on the object replaces the running one.
    private void ConflictCheck()
    {
        if (_kind == Kind.Value)
        {
            return;
        }
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other != this && other._started && !other._stopped && other._kind == _kind)
            {
                other.Dispose();
            }
        }
    }

    private void Apply(float percentage)
    {
        Transform transform = this.transform;
        float eased = Ease(_easeType, percentage);
        switch (_kind)
        {
            case Kind.MoveTo:
                Vector3 position = _from + (_to - _from) * eased;
                if (_isLocal)
                {
                    transform.localPosition = position;
                }
                else
                {
                    transform.position = position;
                }
                break;
            case Kind.ScaleTo:
                transform.localScale = _from + (_to - _from) * eased;
                break;
            case Kind.RotateTo:
                Quaternion rotation = Quaternion.Euler(_from + (_to - _from) * eased);
                if (_isLocal)
                {
                    transform.localRotation = rotation;
                }
                else
                {
                    transform.rotation = rotation;
                }
                break;
            case Kind.MoveBy:
                Translate(_to * eased);
                break;
            case Kind.PunchPosition:
                Translate(Punch(_to, percentage));
                break;
            case Kind.PunchScale:
                transform.localScale = _from + Punch(_to, percentage);
                break;
            case Kind.ShakePosition:
                Vector3 shaken = _from + Shake(_to, percentage);
                if (_isLocal)
                {
                    transform.localPosition = shaken;
                }
                else
                {
                    transform.position = shaken;
                }
                break;
            case Kind.ShakeScale:
                transform.localScale = _from + Shake(_to, percentage);
                break;
            case Kind.Value:
                _value = _from + (_to - _from) * eased;
                break;
        }
    }

    // Moves by the change of the offset since the last frame, so other movement of the object is kept.
    private void Translate(Vector3 offset)
    {
        Vector3 delta = offset - _lastOffset;
        _lastOffset = offset;
        if (_space == Space.World)
        {
            transform.position += delta;
        }
        else
        {
            transform.position += transform.rotation * delta;
        }
    }

    private static Vector3 Punch(Vector3 amount, float percentage)
    {
        float curve = 0f;
        if (percentage > 0f && percentage < 1f)
        {
            const float period = 0.3f;
            curve = (float)(Math.Pow(2, -10 * percentage) * Math.Sin(percentage * (2 * Math.PI) / period));
        }
        return amount * curve;
    }

    private static Vector3 Shake(Vector3 amount, float percentage)
    {
        float diminish = 1f - percentage;
        return new Vector3(
            UnityEngine.Random.Range(-amount.x * diminish, amount.x * diminish),
            UnityEngine.Random.Range(-amount.y * diminish, amount.y * diminish),
            UnityEngine.Random.Range(-amount.z * diminish, amount.z * diminish));
    }

    private static float NearestAngle(float start, float end)
    {
        if (end - start < -180f)
        {
            return start + (360f - start + end);
        }
        if (end - start > 180f)
        {
            return start - (360f - end + start);
        }
        return end;
    }

    private static float Ease(EaseType easeType, float t)
    {
        switch (easeType)
        {
            case EaseType.linear:
                return t;
            case EaseType.easeInOutQuad:
                t *= 2f;
                if (t < 1f)
                {
                    return 0.5f * t * t;
                }
                t -= 1f;
                return -0.5f * (t * (t - 2f) - 1f);
            case EaseType.easeOutCubic:
                t -= 1f;
                return t * t * t + 1f;
            case EaseType.easeOutSine:
                return (float)Math.Sin(t * (Math.PI / 2));
            case EaseType.easeInOutSine:
                return (float)(-0.5 * (Math.Cos(Math.PI * t) - 1));
            case EaseType.easeInExpo:
                return (float)Math.Pow(2, 10 * (t - 1));
            case EaseType.easeOutExpo:
                return (float)(1 - Math.Pow(2, -10 * t));
            case EaseType.easeOutCirc:
                t -= 1f;
                return (float)Math.Sqrt(1 - t * t);
            case EaseType.easeOutBounce:
                if (t < 1f / 2.75f)
                {
                    return 7.5625f * t * t;
                }
                if (t < 2f / 2.75f)
                {
                    t -= 1.5f / 2.75f;
                    return 7.5625f * t * t + 0.75f;
                }
                if (t < 2.5f / 2.75f)
                {
                    t -= 2.25f / 2.75f;
                    return 7.5625f * t * t + 0.9375f;
                }
                t -= 2.625f / 2.75f;
                return 7.5625f * t * t + 0.984375f;
            case EaseType.easeInBack:
                const float s = 1.70158f;
                return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutElastic:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                const float p = 0.3f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - p / 4) * (2 * Math.PI) / p) + 1);
        }
        return t;
    }

    // ---- callbacks -------------------------------------------------------------------------------------------------

    private void CallBack(string callbackType)
    {
        object callback = _args[callbackType];
        if (callback == null)
        {
            return;
        }
        object param = _kind == Kind.Value && callbackType == "onupdate" ? CurrentValue() : _args[callbackType + "params"];
        Action<object> action = callback as Action<object>;
        if (action != null)
        {
            action(param);
            return;
        }
        string method = callback as string;
        if (method == null)
        {
            return;
        }
        GameObject target = _args[callbackType + "target"] as GameObject;
        if ((object)target == null)
        {
            target = gameObject;
        }
        if (target == null)
        {
            return;
        }
        Send(target, method, param);
    }

    // Numbers (float or int "from"/"to") run as a float; a method taking an int gets it converted by Send.
    private object CurrentValue()
    {
        return _valueIsVector ? (object)_value : _value.x;
    }

    // Like GameObject.SendMessage: every component that has the method, private ones too.
    private static void Send(GameObject target, string method, object param)
    {
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
        {
            if (behaviour is iTween)
            {
                continue;
            }
            MethodInfo info = FindMethod(behaviour.GetType(), method, param != null);
            if (info == null)
            {
                continue;
            }
            ParameterInfo[] parameters = info.GetParameters();
            object[] callArgs = parameters.Length == 0 ? null : new object[] { ConvertArg(param, parameters[0].ParameterType) };
            try
            {
                info.Invoke(behaviour, callArgs);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    private static MethodInfo FindMethod(Type type, string name, bool withArgument)
    {
        MethodInfo fallback = null;
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo info in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (info.Name != name)
                {
                    continue;
                }
                int count = info.GetParameters().Length;
                if (count == (withArgument ? 1 : 0))
                {
                    return info;
                }
                if (count <= 1 && fallback == null)
                {
                    fallback = info;
                }
            }
        }
        return fallback;
    }

    private static object ConvertArg(object value, Type type)
    {
        if (value == null)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        if (type.IsInstanceOfType(value))
        {
            return value;
        }
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
        {
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        return value;
    }

    // ---- arguments -------------------------------------------------------------------------------------------------

    private static Hashtable Clean(Hashtable args)
    {
        Hashtable clean = new Hashtable(args.Count);
        foreach (DictionaryEntry entry in args)
        {
            clean[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
        }
        return clean;
    }

    private static float GetFloat(Hashtable args, string key, float fallback)
    {
        return args.Contains(key) ? Convert.ToSingle(args[key], CultureInfo.InvariantCulture) : fallback;
    }

    // args[key] as a Vector3 if given, else current with any of "x", "y", "z" replaced.
    private static Vector3 TargetVector(Hashtable args, string key, Vector3 current)
    {
        if (args.Contains(key))
        {
            return (Vector3)args[key];
        }
        return new Vector3(GetFloat(args, "x", current.x), GetFloat(args, "y", current.y), GetFloat(args, "z", current.z));
    }

    private static Vector3 ValueAsVector(object value)
    {
        if (value is Vector3)
        {
            return (Vector3)value;
        }
        return new Vector3(Convert.ToSingle(value, CultureInfo.InvariantCulture), 0f, 0f);
    }
}
