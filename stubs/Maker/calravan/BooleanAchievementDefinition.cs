// Stand-in for the maker's calravan.Localization library (BooleanAchievementDefinition): only the id the game compares against.
namespace calravan.Localization
{
	public class BooleanAchievementDefinition
	{
		/// <summary>
		/// The amount of a yes/no achievement object the user has not obtained.
		/// </summary>
		public enum BooleanId
		{
			NotObtained = 0
		}
	}
}
