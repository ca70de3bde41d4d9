/*
 * Rebinds the Animator, which returns it to its default state, then writes NormalizedOffset into
 * the float parameter named by ParameterName, both at start and on every component reset.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationCycleOffset : ResettableComponent
{
	private Animator Animator;
	public float NormalizedOffset = 0;
	public string ParameterName = "CycleOffset";
	protected override void Start()
	{
		Animator = GetComponent<Animator>();
		ResetAnimation();
		base.Start();
	}

	public override void ResetComponent()
	{
		ResetAnimation();
	}

	private void ResetAnimation()
	{
		Animator.Rebind();
		Animator.SetFloat(ParameterName, NormalizedOffset);
	}
}
