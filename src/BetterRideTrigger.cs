/*
 * Requires a Collider on the same object and receives trigger-enter events, and takes no action on
 * them.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class BetterRideTrigger : MonoBehaviour {

	private void OnTriggerEnter(Collider other) {
	}
}
