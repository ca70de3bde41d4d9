/*
 * Whenever the transform changes, resets its world rotation to the fixed Euler angles, checked
 * each frame.
 */
using UnityEngine;

public class GlobalRotation : MonoBehaviour 
{
	[SerializeField]private Vector3 rotation = Vector3.zero;
	
	void Update () 
	{
		if (transform.hasChanged)
		{
			transform.rotation = Quaternion.Euler(rotation);
			transform.hasChanged = false;
		}
	}
}
