// Stand-in helper for EA Nimble's asynchronous answers: work that the real SDK finishes on a later frame (catalog
// refresh, purchase, grant and finalize callbacks, notifications) is queued here and run from EngineLoop.BeforeUpdate
// of the next frame; work queued while the queue runs waits for the frame after.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class NimbleLater
{
    private static List<Action> _queued = new List<Action>();

    public static void Run(Action work)
    {
        _queued.Add(work);
        EngineLoop.BeforeUpdate -= RunQueued;
        EngineLoop.BeforeUpdate += RunQueued;
    }

    private static void RunQueued()
    {
        List<Action> due = _queued;
        _queued = new List<Action>();
        foreach (Action work in due)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (_queued.Count == 0)
        {
            EngineLoop.BeforeUpdate -= RunQueued;
        }
    }
}
