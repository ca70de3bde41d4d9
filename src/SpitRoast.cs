/*
 * Triggers the character's head-hit reaction once at start. Each frame it then keeps the hips
 * rigidbody kinematic and spins this transform at angularVelocity radians per second, about an
 * axis given in the parent's space.
 */
using UnityEngine;

public class SpitRoast : MonoBehaviour {

	[SerializeField] private Character character;
	[SerializeField] private Rigidbody hips;
	[SerializeField] private Vector3 angularVelocity = Vector3.zero;

	// Use this for initialization
	void Start () {
		if (character) {
			character.OnHitHead();
		}
	}
	
	// Update is called once per frame
	void Update () {

		if (hips) {
			hips.isKinematic = true;
		}

		Vector3 av = angularVelocity * Time.deltaTime;
		float a = av.magnitude;
		if (a != 0f) {
			// Builds an axis-angle quaternion: for angle a, the vector part is axis * sin(a/2) and
			// w is cos(a/2). A zero step is skipped to avoid dividing by zero.
			av = av / a * Mathf.Sin (a / 2f);
			Quaternion r = new Quaternion(av.x, av.y, av.z, Mathf.Cos(a / 2f));
			transform.localRotation = r * transform.localRotation;
		}
	}
}
