// Stand-in for the Facebook Unity SDK's callback delegates (namespace Facebook) that FB's methods take.
namespace Facebook
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate(FBResult result);
    public delegate void HideUnityDelegate(bool isUnityShown);
}
