// Stand-in for UnityEngine.ExecuteInEditMode: scripts that also run in the editor; no effect here (there is no editor).
using System;

namespace UnityEngine
{
    public sealed class ExecuteInEditMode : Attribute { }
}
