/*
 * Activate plays every child Animation collected in Awake, and ResetEffect samples each clip at
 * time zero and then stops it. Awake must run first, because that is where the array is filled.
 */
using UnityEngine;

public class DestructibleEffectAnimation : DestructibleEffect
{
    private Animation[] Animations;

	public void Awake()
	{
        Animations = GetComponentsInChildren<Animation>();
    }

    public override void Activate()
    {
        foreach (Animation animation in Animations)
        {
            animation.Play();
        }
    }

    public override void ResetEffect()
    {
        foreach (Animation animation in Animations)
        {
            animation.clip.SampleAnimation(animation.gameObject, 0f);
            animation.Stop();
        }
    }
}
