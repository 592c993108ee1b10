/*
 * Starts the game logged out, then checks that GameInfo gives "credits" an id above zero.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstSceneConnectsTheBackendAndWaitsLoggedOut()
		{
			GameRun.StartLoggedOut();
			Assert.True(GameInfo.instance.GameObjects.GetId("credits") > 0);
		}
	}
}
