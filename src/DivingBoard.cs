/*
 * Pushes any rigidbody staying in this trigger upward by Strength each physics step.
 */
using UnityEngine;

public class DivingBoard : MonoBehaviour
{
	public float Strength;

	private void OnTriggerStay(Collider collider)
	{
		if (collider.attachedRigidbody)
		{
			collider.attachedRigidbody.AddForce(Vector3.up * Strength);
		}
	}
}
