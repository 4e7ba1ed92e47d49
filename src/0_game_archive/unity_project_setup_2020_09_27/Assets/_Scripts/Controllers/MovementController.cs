/*
 * Moves its parent unit each fixed step by a stored velocity, then decays that velocity by drag.
 * MyFixedUpdate is not a Unity message, so some driver must call it every fixed step; it does
 * nothing while the component is disabled.
 */
using UnityEngine;

public class MovementController : SolvaraMonoBehaviour 
{
	[SerializeField] UnitEntity _parent;
	[SerializeField] LayerMask _raycastLayer;
	
	float _drag;
	Vector3 _velocity;
	
	public Vector3 velocity
	{
		get { return _velocity; }
		set { _velocity = value; }
	}
	
	public float drag
	{
		get { return _drag; }
		set { _drag = value; }
	}

	// PUBLIC FUNCTIONS ======================================================

	public void MyFixedUpdate()
	{
		if(!enabled){ return; }
		
		Vector3 moveAmt = _velocity * Time.fixedDeltaTime;
		// Keeps the motion in the x-y plane.
		moveAmt.z = 0;
		
		Vector3 tempPos = transform.position;
		float dist = ((Vector2)moveAmt).magnitude;
		// A zero velocity gives dist 0 and a NaN direction, but then no sweep happens and moveAmt
		// is still zero.
		Vector3 normalized = moveAmt/dist;
			
		// Sweeps only when one step is longer than the unit's radius.
		if(dist > _parent.Radius)
		{
			RaycastHit[] hits = Physics.SphereCastAll(_parent.transform.position, _parent.Radius, normalized, dist, _raycastLayer);
			if(hits != null)
			{
				for(int i = 0; i < hits.Length; ++i)
				{
					if(hits[i].collider == _parent.ColliderCast) continue;
					// The first hit that is not the unit's own collider adds its distance along
					// the direction; the full move is still added after the loop.
					tempPos += normalized * hits[i].distance;
					break;
				}
				tempPos += moveAmt;
			}
			else
			{
				tempPos += moveAmt;
			}
		}
		else
		{
			tempPos += moveAmt;
		}
		_parent.rigidbody.MovePosition(tempPos);

		// For example, drag 5 at a 0.02 s step keeps 0.9 of the velocity. When drag times the step
		// is 1 or more, the velocity drops to zero.
		float drag = Mathf.Clamp01(1.0f - _drag * Time.fixedDeltaTime);
		_velocity *= drag; 
	}
}
