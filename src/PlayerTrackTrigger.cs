/*
 * Declares no members of its own beyond T6MonoBehaviour.
 */
using UnityEngine;

public class PlayerTrackTrigger : T6MonoBehaviour
{
}
