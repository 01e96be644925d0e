using System;
using System.Collections.Generic;

// A series of nonblocking tutorial states with dimming and prompting
[Serializable]
public class Tutorial
{
    // Name used to look up the tutorial
    public string name;
    /// <summary>
    /// A tutorial needs at least one state, because StartTutorial processes states[0] right away.
    /// </summary>
    public List<TutorialState> states;
}
