/// <summary>
/// Remaps 0–1 progress into the range from one minus the given maximum up to 1.
/// </summary>
public static class FillAmountUtil
{
	public static float OffsetFillAmount(float normalizedFillAmount, float actualMaxValue)
	{
		float offset = 1.0f - actualMaxValue;
		return normalizedFillAmount * (1.0f - offset) + offset;
	}
}
