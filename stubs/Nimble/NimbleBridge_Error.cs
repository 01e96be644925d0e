// Stand-in for EA Nimble's NimbleBridge_Error: an SDK answer that is either "no error" (IsNull) or a numeric code
// with a reason. Codes are plain ints, so GetCode().ToString() gives the digits that TransactionManager compares
// ("20003" cancelled, "20018" deferred).
public class NimbleBridge_Error
{
    private readonly bool _isNull;
    private readonly int _code;
    private readonly string _reason;

    internal NimbleBridge_Error()
    {
        _isNull = true;
        _reason = string.Empty;
    }

    internal NimbleBridge_Error(int code, string reason)
    {
        _code = code;
        _reason = reason;
    }

    public bool IsNull()
    {
        return _isNull;
    }

    public int GetCode()
    {
        return _code;
    }

    public string GetReason()
    {
        return _reason;
    }

    // The stand-in's errors never wrap an underlying error.
    public NimbleBridge_Error GetCause()
    {
        return null;
    }
}
