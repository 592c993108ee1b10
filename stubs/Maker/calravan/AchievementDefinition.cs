// Stand-in for the maker's calravan.Localization library (AchievementDefinition): only the id the game compares against.
namespace calravan.Localization
{
	public class AchievementDefinition
	{
		/// <summary>
		/// The amount of an achievement object the user has not obtained.
		/// </summary>
		public enum AchievementId
		{
			NotObtained = 0
		}
	}
}
