/*
 * Subclass of SuperGuide that adds nothing beyond an empty constructor.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public class EvilSuperGuide : SuperGuide
    {
        public EvilSuperGuide()
        {
        }
    }
}
