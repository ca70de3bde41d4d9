/*
 * Each frame, blends the LightGroup's global color and fog values from a set of bands, then
 * applies the result through UpdateProbes. Each band is weighted by its horizontal distance from
 * the main camera. The weight is the inverse fourth power of that distance in thousandths of a
 * unit, so the nearest band dominates sharply. The sums are then divided by the total weight to
 * give a weighted average. Because these LightGroup fields are overwritten every frame, inspector
 * values on them do not last while this component runs.
 */
using UnityEngine;

[RequireComponent(typeof(LightGroup))]
public class LightGroupFader : MonoBehaviour {
    #region Types

    [System.Serializable]
    public struct LightGroupBand {
        [ColorUsage(true, true, 0f, 2f, 1f, 1f)]
        public Color GlobalColor;
        public Color FogColor;
        public float FogStartDistance;
        public float FogEndDistance;
        public float FogDensity;

        /// <summary>
        /// Only this transform's x position is used, as the point where this band is strongest.
        /// </summary>
        public Transform Weight;
    }

    #endregion

    #region Fields

    LightGroup lightGroup;

    #endregion

    #region Inspection Fields

    public LightGroupBand[] Bands;

    #endregion

    #region Methods

    void Awake() {
        lightGroup = GetComponent<LightGroup>();
    }

    void Update() {
        Fade();
    }

    void Fade() {
        var total = 0.0f;
        // The blended fields start at zero so that each band's contribution can be added to them.
        lightGroup.GlobalColor = Color.black;
        lightGroup.FogColor = Color.black;
        lightGroup.FogStartDistance = 0;
        lightGroup.FogEndDistance = 0;
        lightGroup.FogDensity = 0;
        for (var i = 0; i < Bands.Length; i++) {
            var difference = Camera.main.transform.position.x - Bands[i].Weight.position.x;
            // At 500 units away the input is 0.5 and the weight is 16. At 1000 units it is 1, and
            // at 2000 units it is 0.0625.
            var transition = difference * 0.001f;
            var newValue = WeightFunction(transition);
            total += newValue;

            lightGroup.GlobalColor += Bands[i].GlobalColor * newValue;
            lightGroup.FogColor += Bands[i].FogColor * newValue;
            lightGroup.FogStartDistance += Bands[i].FogStartDistance * newValue;
            lightGroup.FogEndDistance += Bands[i].FogEndDistance * newValue;
            lightGroup.FogDensity += Bands[i].FogDensity * newValue;
        }

        // Dividing by the summed weights turns the sums into an average. With two bands weighted
        // 16 and 1, the nearer one supplies 16/17 of each value.
        lightGroup.GlobalColor /= total;
        lightGroup.FogColor /= total;
        lightGroup.FogStartDistance = lightGroup.FogStartDistance / total;
        lightGroup.FogEndDistance = lightGroup.FogEndDistance / total;
        lightGroup.FogDensity = lightGroup.FogDensity / total;

        lightGroup.UpdateProbes();
    }

    float WeightFunction(float value) {
        // The even power makes bands on either side of the camera weigh the same.
        return 1 / Mathf.Pow(value, 4);
    }

    #endregion
}
