/*
 * Stops the zombie's navigation agent and sets the Break animation while it stays in a trigger
 * with an object tagged BuildResInstalled, on the owner only. When the obstacle's transform
 * becomes null, as after it is destroyed, Update resumes the agent and clears breaking. Zombie
 * reads target to aim its punches.
 */
using UnityEngine;
using UnityEngine.AI;
using Photon.Pun;

public class ZombieBreak : MonoBehaviour
{
    [Header("Status")]
    public Transform target;

    public bool breaking;

    [Header(" ")]
    public PhotonView photonView;

    public Animator animator;
    public NavMeshAgent agent;

    private void Update()
    {
        if (photonView.IsMine)
        {
            // A destroyed obstacle compares equal to null in Unity, which is what releases the
            // stopped agent here.
            if (target == null && agent.isStopped)
            {
                agent.isStopped = false;
                if (breaking) breaking = false;
                Debug.Log("Null obstacle");
            }

            animator.SetBool("Break", breaking);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (photonView.IsMine && other.gameObject.tag == "BuildResInstalled" && !breaking)
        {
            breaking = true;
            target = other.gameObject.transform;
            agent.isStopped = true;
            Debug.Log("OnTriggerStay obstacle");
        }
    }
}
