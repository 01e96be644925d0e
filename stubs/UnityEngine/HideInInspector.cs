// Stand-in for UnityEngine.HideInInspector: an editor hint; the field is still copied by Instantiate.
using System;

namespace UnityEngine
{
    public sealed class HideInInspector : Attribute { }
}
