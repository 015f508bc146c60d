/*
 * Holds a rigidbody near a target height with vertical impulses on each physics step. FixedUpdate
 * casts a ray down to choose the target. While grounded with the hand attached and no scroll
 * input, it holds a captured height; otherwise it uses the fixed height. DesiredHeight applies the
 * push.
 */
using UnityEngine;

public class CharacterMaintainHeight : MonoBehaviour
{
	public string MoveForearmY = "Mouse ScrollWheel";
    public float MoveForearmYCur;

	public LayerMask layerGround;
	protected Rigidbody rigidbody;
	public float desiredHeightMin;
	public float desiredHeightMax = 1.38f;
	public float desiredHeight = 1.0f;
	public float pullUpForce = 10.0f;
	public float leadTime = 0.3f;
	public Transform inRelationTo;
	public float groundDistance = 1.5f;

	protected float groundHeight;
	public bool ground;
	public bool positionHand;
	public HandPhysicsController handPhysicsController;


	// Start is called before the first frame update
	void Start()
	{
		rigidbody = GetComponent<Rigidbody>();
	}

    void FixedUpdate()
    {
	    ground = false;
        RaycastHit raycastHit; // Variable to store what `rayCast` hits

	    Ray rayGround = new Ray(transform.position, Vector3.down);

	    if (Physics.Raycast(rayGround, out raycastHit, groundDistance,layerGround))
	    {
		    ground = true;
		    // While the hand holds its captured height, the hold below pulls instead.
		    if (!positionHand)
		    {
			    desiredHeight = 1.38f;

			    DesiredHeight();
		    }
        }
		else
		{
			desiredHeight = 1.38f;
			DesiredHeight();
		}
	    // On a miss, raycastHit.distance is zero, so the ray draws with no length.
	    Debug.DrawRay(transform.position, transform.TransformDirection(Vector3.down) * raycastHit.distance, Color.red);

	    if (ground)
	    {
		    if (handPhysicsController.attached && Input.GetAxis(MoveForearmY) == 0)
		    {
			    if (!positionHand)
			    {
				    // Captured only on the first step of a hold, so the target stays put instead
				    // of following the body.
				    desiredHeight = transform.position.y;
			    }
			    positionHand = true;
				DesiredHeight();
		    }
		    else
		    {
			    // Scrolling or detaching ends the hold, so the fixed height applies on the next
			    // step.
			    positionHand = false;
		    }
	    }
    }

    void DesiredHeight()
    {
	    // Comparing against the position predicted leadTime ahead damps overshoot.
	    var error = groundHeight + desiredHeight - (transform.position.y + rigidbody.velocity.y * leadTime);

	    if(inRelationTo != null)
		    error = inRelationTo.TransformPoint(Vector3.up *desiredHeight).y - (transform.position.y + rigidbody.velocity.y * leadTime);
	    // Force grows linearly to full at 0.3 units of error; error 0.15 gives 0.5.
	    var adjust = Mathf.Clamp01(Mathf.Abs(error)/0.3f);
	    rigidbody.AddForce(new Vector3(0, Mathf.Sign(error) * pullUpForce * adjust * Time.deltaTime, 0), ForceMode.Impulse);
    }
}
