/*
 * Joins a knight's head to a body and swaps its sprites for those of another head. Init connects
 * the hinge joint to the body, hands the player to the head part and snaps the head rigidbody onto
 * a given head's position and rotation. ReplaceHeadSprite swaps the head and feather sprites
 * through ReplaceSprite. InstantiateHeadSprite clones the current sprites as a free object.
 */
using UnityEngine;

public class KnightHead : MonoBehaviour
{
	[SerializeField] private HingeJoint _headJoint;
	[SerializeField] private Bodypart _headPart;
	[SerializeField] private PackedSprite _headSprite;
	[SerializeField] private PackedSprite _featherSprite;

	public Rigidbody headRigidbody
	{
		get { return _headPart.rigidbody; }
	}

	public void Init(Player player, Rigidbody body, Rigidbody head)
	{
		_headJoint.connectedBody = body;
		_headPart.SetPlayer(player);
		headRigidbody.position = head.position;
		headRigidbody.rotation = head.rotation;
	}

	/// <summary>
	/// With no replacement, the old sprite is hidden rather than destroyed and is returned, so the
	/// field keeps pointing at it. Otherwise the copy keeps the old sprite's name and parent, takes
	/// the replacement's local x and y, and keeps the old local z, so draw depth is unchanged.
	/// </summary>
	private PackedSprite ReplaceSprite(PackedSprite toReplace, PackedSprite replacement)
	{
		if (replacement == null)
		{
			toReplace.gameObject.SetActiveRecursively(false);
			return toReplace;
		}

		Vector3 position = toReplace.transform.position;

		GameObject newObject = Instantiate(replacement.gameObject, position, toReplace.transform.rotation) as GameObject;
		newObject.name = toReplace.gameObject.name;
		newObject.transform.parent = toReplace.transform.parent;
		newObject.transform.localPosition = new Vector3(replacement.transform.localPosition.x, replacement.transform.localPosition.y, newObject.transform.localPosition.z);
		Destroy(toReplace.gameObject);
		return newObject.GetComponent<PackedSprite>();
	}

	public void ReplaceHeadSprite(KnightHead head)
	{
		_headSprite = ReplaceSprite(_headSprite, head._headSprite);
		// The feather is optional, so a head without one keeps none.
		if (_featherSprite != null)
		{
			_featherSprite = ReplaceSprite(_featherSprite, head._featherSprite);
		}
	}

	/// <summary>
	/// The feather clone is parented to the head clone before the move, so setting the head's
	/// position and rotation carries the feather with it.
	/// </summary>
	public GameObject InstantiateHeadSprite(Vector3 position, Quaternion rotation)
	{
		GameObject spriteObject = Instantiate(_headSprite.gameObject, _headSprite.transform.position, _headSprite.transform.rotation) as GameObject;
		if (_featherSprite != null)
		{
			GameObject featherObject = Instantiate(_featherSprite.gameObject, _featherSprite.transform.position, _featherSprite.transform.rotation) as GameObject;
			featherObject.transform.parent = spriteObject.transform;
		}
		spriteObject.transform.position = position;
		spriteObject.transform.rotation = rotation;
		return spriteObject;
	}
}
