// Stand-in for the Facebook Unity SDK's FBResult: the text (JSON) or error of an answer from the FB stand-in.
public class FBResult
{
    public FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }
    public string Error { get; private set; }
}
