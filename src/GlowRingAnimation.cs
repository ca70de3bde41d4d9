/*
 * Reveals and hides a glow ring. Setting Visible starts or stops the particle system. When the
 * object is active, it also restarts a coroutine that moves Animation from its current value to 1
 * or 0, taking RevealSpeed or HideSpeed as the duration in seconds. Setting Animation disables the
 * mesh renderer at exactly 0. At any other value, it scales the ring from narrow and tall toward
 * unit size.
 */
using System.Collections;
using UnityEngine;

public class GlowRingAnimation : MonoBehaviour {
    #region Inspector Fields

    [SerializeField]
    ParticleSystem ParticleSystem;
    [SerializeField]
    float RevealSpeed;
    [SerializeField]
    float HideSpeed;

    #endregion

    #region Fields

    bool _Visible;
    float _Animation;
    Coroutine ActiveAnimation;

    MeshRenderer meshRenderer;

    #endregion

    #region Properties

    public bool Visible {
        get { return _Visible; }
        set {
            if (_Visible != value) {
                _Visible = value;

                // When the object is inactive, only the flag and the particles change, and
                // Animation keeps its current value.
                if (gameObject.activeInHierarchy) {
                    if (ActiveAnimation != null) {
                        StopCoroutine(ActiveAnimation);
                    }

                    // Starting from the current value lets a reversal midway continue from where
                    // the ring is instead of jumping.
                    ActiveAnimation = StartCoroutine(Animate(_Animation, !Visible ? 0 : 1, !Visible ? HideSpeed : RevealSpeed));
                }

				if (Visible) {
                    ParticleSystem.Play();
                } else {
                    ParticleSystem.Stop();
                }
            }
        }
    }

    public float Animation{
        get {
            return _Animation;
        }
        set {
            _Animation = value;
            // When there is no MeshRenderer, the value is still stored but nothing is shown or
            // scaled.
            if (!meshRenderer) {
                return;
            }

            meshRenderer.enabled = _Animation != 0;

            //Scaling stuff
            if (meshRenderer.enabled) {
                // This is an ease-out curve. At 0.5, the scale is 0.75, so x and z are 0.75 and y
                // is about 1.33. At 1, all three axes are 1.
                float scale = 1 - Mathf.Pow(1 - _Animation, 2);
                transform.localScale = new Vector3(scale, 1 / scale, scale);
            }
        }
    }

    #endregion

    #region Methods

    void Awake() {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    IEnumerator Animate(float start, float end, float duration) {
        var startTime = Time.time;
        var normTime = 0f;

        do {
            // A zero or negative duration jumps straight to the end value in a single frame.
            if (duration > 0f) {
                // Min clamps the value to exactly 1f, which is the condition that ends the loop.
                normTime = Mathf.Min((Time.time - startTime) / duration, 1f);
            }
            else {
                normTime = 1f;
            }

            Animation = Mathf.Lerp(start, end, normTime);
            
            yield return null;
        } while (normTime != 1f);
    }

    #endregion
}
