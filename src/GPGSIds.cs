/// <summary>
/// Holds the Play Games achievement ids as string constants, one per achievement. Because they are
/// const, each value is copied into calling code at compile time, so a change reaches other
/// assemblies only after they are recompiled. The order here differs from the UphillRushAchievement
/// enum, so that enum's numbering cannot index these constants.
/// </summary>
public static class GPGSIds
{
	public const string achievement_perfectionist = "ACHIEVEMENT_PERFECTIONIST_ID";
	public const string achievement_first_3_star_race = "ACHIEVEMENT_FIRST_3_STAR_RACE_ID";
	public const string achievement_world_1_complete = "ACHIEVEMENT_WORLD_1_COMPLETE_ID";
	public const string achievement_first_ride = "ACHIEVEMENT_FIRST_RIDE_ID";
	public const string achievement_vip = "ACHIEVEMENT_VIP_ID";
	public const string achievement_pimped_my_ride = "ACHIEVEMENT_PIMPED_MY_RIDE_ID";
	public const string achievement_diy = "ACHIEVEMENT_DIY_ID";
	public const string achievement_bff = "ACHIEVEMENT_BFF_ID";
	public const string achievement_1k_collateral_damage = "ACHIEVEMENT_1K_COLLATERAL_DAMAGE_ID";
	public const string achievement_better_than_ever = "ACHIEVEMENT_BETTER_THAN_EVER_ID";
	public const string achievement_tutorial_complete = "ACHIEVEMENT_TUTORIAL_COMPLETE_ID";
	public const string achievement_ugc = "ACHIEVEMENT_UGC_ID";
	public const string achievement_1080 = "ACHIEVEMENT_1080_ID";
	public const string achievement_world_1_all_star = "ACHIEVEMENT_WORLD_1_ALL_STAR_ID";
	public const string achievement_100k = "ACHIEVEMENT_100K_ID";
}
