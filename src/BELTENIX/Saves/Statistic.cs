namespace BELTENIX.Saves
{
	/// <summary>
	/// Values run 0..N-1 in save order (see Statistics).
	/// </summary>
	public enum Statistic
	{
		AgilesDefeated,
		BruteSlammersDefeated,
		CarsDestroyed,
		ComradeAbilityKills,
		ConsumablesObtained,
		EnemiesDefeated,
		HaveANiceCrit,
		HeroDeaths,
		HeroResurrections,
		MasherKills,
		MoruvianShotKills,
		RegularKills,
		ShotsFiredCar,
		TilesDestroyedCar,
		TimesKilledByCar,
		TimesWatchedVideos,
	}
}
