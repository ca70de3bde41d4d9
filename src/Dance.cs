/*
 * Each frame, drives every blend shape of the skinned mesh from either Perlin noise or
 * phase-shifted sine waves, raised to Power to sharpen the peaks. The weight array has one slot
 * more than the blend shape count. Slot 0 is computed and added to the total but never applied, so
 * with Normalized the applied weights sum to less than 100. A random start offset keeps separate
 * copies out of step.
 */
using UnityEngine;

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class Dance : MonoBehaviour {
    #region Inspector Fields

    [SerializeField]
    SkinnedMeshRenderer skinnedMeshRenderer;

    public bool Random;
    public bool Normalized;
    [Range(1, 20)]
    public float Power = 1;
    public float Speed = 1;

    #endregion

    #region Fields

    float offset;
    float[] weights;

    #endregion

    #region Methods

    void Awake() {
        if (skinnedMeshRenderer == null) {
            skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        }

        weights = new float[skinnedMeshRenderer.sharedMesh.blendShapeCount + 1];
        // A random phase between 0 and 1, so instances that share a Speed do not move in unison.
        offset = UnityEngine.Random.value;
    }

    void Update() {
        var time = (Time.time + offset) * Speed;
		var totalWeight = 0.0f;

        if (Random) {
			for (var i = 0; i < weights.Length; i++) {
				// Each slot samples its own noise row, offset by half a unit from the lattice.
				var noise = Mathf.Clamp01(Mathf.PerlinNoise(time, i + 0.5f));
				weights[i] = Mathf.Pow(noise, Power);
				totalWeight += weights[i];
            }
        } else {
            for (var i = 0; i < weights.Length; i++) {
                // The sine has a period of 2 in time, and slot i is shifted by 2i/n. With 4 slots,
                // the shifts are 0, a quarter, a half and three quarters of a cycle.
                var value = Mathf.Sin((time + i / (float)weights.Length * 2) * Mathf.PI);
                // Maps the sine from the range -1 to 1 into 0 to 1 before applying the power.
                weights[i] = Mathf.Pow((value + 1) / 2, Power);
                totalWeight += weights[i];
            }
        }

        if (Normalized) {
            for (var i = 1; i < weights.Length; i++) {
                // Each slot's share of the total, scaled by 100. Slot i drives blend shape i-1.
                var weight = weights[i] / totalWeight * 100;
                skinnedMeshRenderer.SetBlendShapeWeight(i - 1, weight);
            }
        } else {
            for (var i = 1; i < weights.Length; i++) {
                var weight = weights[i] * 100;
                skinnedMeshRenderer.SetBlendShapeWeight(i - 1, weight);
            }
        }
    }

    #endregion
}
