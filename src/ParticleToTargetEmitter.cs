using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends a burst of particles from where it was spawned to a target transform. Particles leave
/// one after another, each takes travelTime to arrive, and the callback runs once, when the first
/// particle arrives (callers pay out and start their follow-up there). The emitter destroys itself
/// when the last one has arrived.
/// </summary>
public class ParticleToTargetEmitter : MonoBehaviour
{
    [SerializeField] private int particleCount = 10;
    [SerializeField] private float delayBetweenParticles = 0.05f;
    [SerializeField] private float travelTime = 0.6f;
    [SerializeField] private RectTransform particlePrefab;

    private Transform target;
    private Action onParticleReachedTarget;
    private bool isPlaying;
    private float elapsed;
    private int arrivedCount;
    private readonly List<Transform> particles = new List<Transform>();

    public void SetTarget(Transform target, Action onParticleReachedTarget)
    {
        this.target = target;
        this.onParticleReachedTarget = onParticleReachedTarget;
    }

    public void Play()
    {
        elapsed = 0f;
        arrivedCount = 0;
        isPlaying = true;
    }

    private void Update()
    {
        if (!isPlaying)
            return;

        elapsed += Time.unscaledDeltaTime;
        Vector3 from = transform.position;
        Vector3 to = target != null ? target.position : from;

        for (int i = arrivedCount; i < particleCount; i++)
        {
            float t = (elapsed - i * delayBetweenParticles) / Mathf.Max(travelTime, 0.0001f);
            if (t < 0f)
                break;

            if (particlePrefab != null)
            {
                while (particles.Count <= i)
                    particles.Add(Instantiate(particlePrefab, from, Quaternion.identity, transform).transform);
                particles[i].position = Vector3.Lerp(from, to, Mathf.Clamp01(t));
            }

            if (t >= 1f && i == arrivedCount)
            {
                arrivedCount++;
                if (particlePrefab != null)
                    particles[i].gameObject.SetActive(false);
                if (arrivedCount == 1 && onParticleReachedTarget != null)
                    onParticleReachedTarget();
            }
        }

        if (arrivedCount >= particleCount)
        {
            isPlaying = false;
            Destroy(gameObject);
        }
    }
}
