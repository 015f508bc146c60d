using UnityEngine;
using Photon.Pun;

/// <summary>
/// A short-lived flying spark. The owner destroys it unless it reaches a firewood trigger with
/// enough firewood nearby, which it lights.
/// </summary>
public class Spark : MonoBehaviour
{
    public PhotonView photonView;

    public Rigidbody r;

    public float distance = 1f;

    public int requiredAmountFirewood = 5;

    public float time;
    int amount;

    GameObject[] firewoods = new GameObject[6];
    bool enter;

    private void Update()
    {
        r.AddRelativeForce(new Vector3(0, 0, 1), ForceMode.Force);
        time += Time.deltaTime;

        if (photonView.IsMine && enter == false) 
        {
            if (time > 0.5f)
            {
                PhotonNetwork.Destroy(gameObject);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (photonView.IsMine && other.gameObject.tag == "FirewoodTrigger" && enter == false)
        {
            Debug.Log("FirewoodTrigger");
            enter = true;
            FindClosestFirewood();
        }
    }

    public void FindClosestFirewood()
    {
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("Firewood");

        Debug.Log(gameObjects.Length);

        Vector3 currentPos = transform.position;

        foreach (GameObject go in gameObjects)
        {
            Debug.Log(go.name);
            // The squared distance is compared to the distance field, so distance 1 means a radius
            // of 1 and distance 4 a radius of 2.
            if ((go.transform.position - currentPos).sqrMagnitude < distance)
            {
                // The array holds six entries, so a required amount above six overflows it before
                // the break is reached.
                firewoods[amount] = go; amount++;
                if (amount >= requiredAmountFirewood)
                {
                    Debug.Log("Amount: " + amount);
                    ReplacementFirewood();
                    break;
                }
            }
        }

        // Too few firewood: the spark flies on and dies on its timer, and may try the next pile.
        if (amount < requiredAmountFirewood)
        {
            amount = 0;
            enter = false;
        }
    }

    public void ReplacementFirewood()
    {
        // Only the first firewood found is lit, and lighting the rest of the pile is left to that
        // firewood.
        firewoods[0].GetComponent<Firewood>().Burning();
        PhotonNetwork.Destroy(gameObject);
    }
}
