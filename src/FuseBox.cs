/*
 * Tracks two networked connection states. Each RPC sets one side and recomputes ready, which holds
 * only while both stateA and stateB are true, so clearing either side clears ready.
 */
using UnityEngine;
using Photon.Pun;

public class FuseBox : MonoBehaviour
{
    public bool ready = false;
    public bool stateA = false;
    public bool stateB = false;

    [PunRPC]
    public void AttachedA(bool stateCurrent)
    {
        stateA = stateCurrent;

        Check();

        print(gameObject.name + ": stateA " + stateCurrent);
    }

    [PunRPC]
    public void AttachedB(bool stateCurrent)
    {
        stateB = stateCurrent;

        Check();

        print(gameObject.name + ": stateB " + stateCurrent);
    }

    private void Check()
    {
        if (stateA && stateB) {
            ready = true;
            return;
        }

        ready = false;
    }
}
