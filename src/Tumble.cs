/*
 * Spins the object by Angles degrees per second each physics step; Reset zeroes its local
 * rotation.
 */
using UnityEngine;

public class Tumble : MonoBehaviour
{
	public Vector3 Angles;
	public bool Reset;
	private void FixedUpdate()
	{
		if (Reset)
		{
			transform.localRotation = Quaternion.identity;
			Reset = false;
		}
		transform.Rotate( Angles * Time.deltaTime );
	}
}
