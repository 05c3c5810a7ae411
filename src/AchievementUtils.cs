/*
 * Extension helpers that read achievement counters, add to them and turn them into display text.
 * AddToAchievement shows unlock banners first, then applies the same amount to both the lifetime
 * record and the current run's record, and finally calls S.CheckAchievements. In the display
 * strings, SPEND_MILLISECONDS is shown as a timer and HIT_SHOTS is shown as an accuracy
 * percentage.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using static Managers;

public static class AchievementUtils {
	/// <summary>
	/// A type that has never been recorded reads as 0.
	/// </summary>
	public static int Get( this Achievements achievements, Achievements.Type type ) => achievements.achievements.GetValueOrDefault( type );
	/// <summary>
	/// Highscore types go through TryLogHighscore and every other type goes through TryIncreaseBy;
	/// the method returns whatever that call returns.
	/// </summary>
	public static int Add(this Achievements achievements, Achievements.Type type, int value )
		=> Achievements.highscoreTypes.Contains( type )
		? achievements.achievements.TryLogHighscore( type, value )
		: achievements.achievements.TryIncreaseBy( type, value );

	public static void IncrementAchievement( this SaveManager s, Achievements.Type type ) => AddToAchievement( s, type, 1 );
	public static void AddToAchievement( this SaveManager s, Achievements.Type type, int value ) {
		// A null SaveManager returns at once, so nothing is recorded and no banner is shown.
		if( s == null ) return;
		// Before the add: each weapon whose unlock condition this add meets gets its banner, where a HUD is up.
		if( UI?.hUD != null ) L.data.allWeapons.Where( w => w.unlockCondition.progressCondition == type && w.unlockCondition.IsNotFulfilledButWouldBeWith( value ) ).ForEach( w => UI.hUD.CompleteLifetimeAchievement( w.displayName ) );
		// The null-conditionals mean a missing save or a missing run skips only that one record.
		s.save?.lifetimeAchievements?.Add( type, value );
		s.currentRun?.achievements?.Add( type, value );

		S.CheckAchievements(type);
	} 

	public static string AsString( this int amount, Achievements.Type type) {
		return type == Achievements.Type.SPEND_MILLISECONDS ? amount.AsTimer() : amount.ToString();
	}

	public static string AsString( this Achievements.Type type, bool lifetime ) {
		// The lifetime flag picks the saved record; otherwise the current run's record is used.
		var achievements = lifetime ? S.save.lifetimeAchievements : S.currentRun.achievements;

		return type switch {
			Achievements.Type.SPEND_MILLISECONDS => achievements.Get( Achievements.Type.SPEND_MILLISECONDS ).AsTimer(),
			Achievements.Type.HIT_SHOTS => GetAccuracy( achievements ),
			_ => achievements.Get( type ).ToString()
		};
	}

	public static string GetAccuracy( Achievements achievements ) {
		int hit = achievements.Get( Achievements.Type.HIT_SHOTS );
		int missed = achievements.Get( Achievements.Type.MISS_SHOTS );
		// The total is clamped so that no shots gives 0% instead of dividing by zero; with 3 hits
		// and 1 miss, total is 4 and the result is 75%.
		int total = ( hit + missed ).AtLeast( 1 );

		return $"{( 100f * hit / total ).Round()}%";
	}
}
