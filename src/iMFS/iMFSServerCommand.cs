/*
 * Request body that iMFSManager serializes: a fixed command plus the friend account IDs.
 */
using UnityEngine;

public class iMFSServerExecutable {
    public string execute = "friends";
    public string[] accounts;
}
