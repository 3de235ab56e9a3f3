/*
 * Handles the lance's contacts and its release. Trigger hits on objects with a rigidbody are
 * logged by root and object name and pushed away from the lance, while solid collisions are only
 * logged. Detach removes the hinge joint and enables the collider, and does nothing once the joint
 * is gone.
 */
using UnityEngine;

public class Lance : MonoBehaviour
{
	[SerializeField] private Player _player;

	public Player player
	{
		get { return _player; }
	}

	private string GetRootName(GameObject obj)
	{
		// Walks up to the topmost ancestor, so the logs name the owning root object.
		while (obj.transform.parent != null)
			obj = obj.transform.parent.gameObject;
		return obj.name;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.rigidbody != null)
		{
			DebugUtils.Log(GetRootName(gameObject) + "'s " + gameObject.name + " collided with " + GetRootName(other.gameObject) + "'s " + other.gameObject.name);
			other.rigidbody.AddExplosionForce(100f, transform.position, 100f);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		DebugUtils.Log(GetRootName(gameObject) + "'s " + gameObject.name + " collided with " + GetRootName(collision.gameObject) + "'s " + collision.gameObject.name);
	}

	public void Detach()
	{
		HingeJoint joint = GetComponent<HingeJoint>();
		if (joint != null)
		{
			Destroy(joint);
			collider.enabled = true;
		}
	}
}
