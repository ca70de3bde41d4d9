/*
 * On Awake, statically batches either all children of this object or only the listed objects, with
 * this object as the root.
 */
using UnityEngine;

public class Batch : MonoBehaviour {
    #region Inspector Fields

    [SerializeField]
    GameObject[] batchChildren;

    #endregion

	#region Methods

	void Awake() {
		if (batchChildren == null || batchChildren.Length == 0) {
            StaticBatchingUtility.Combine(gameObject);
		} else {
            StaticBatchingUtility.Combine(batchChildren, gameObject);
		}
	}

	#endregion
}
