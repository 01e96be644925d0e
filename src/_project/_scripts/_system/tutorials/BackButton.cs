using System.Collections.Generic;
using UnityEngine;

// The back button of a dialog: when it is clicked (NGUI sends OnClick to the clicked object) it runs onClick, the
// NGUI-style list of handlers that TutorialHandler adds to and removes from.
public class BackButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    private void OnClick()
    {
        EventDelegate.Execute(onClick);
    }
}
