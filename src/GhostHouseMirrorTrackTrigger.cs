/*
 * Holds a distance range, 0 to 1 by default, set per trigger.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class GhostHouseMirrorTrackTrigger : T6MonoBehaviour
{
	public MinMaxRange Range = new MinMaxRange(0f, 1f);
}
