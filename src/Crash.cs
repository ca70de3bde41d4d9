/*
 * Pauses the editor through Debug.Break when the object starts.
 */
using UnityEngine;

public class Crash : MonoBehaviour
{
	private void Start()
	{
		Debug.Break();
	}
}
