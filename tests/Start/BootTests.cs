/*
 * Boots into the main menu and checks the user pulled from the server: its name and coins, the
 * world data pulled, and the MongoId sent as user to dataUser.
 */
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void BootLoadsTheServersUserIntoTheMainMenu()
	{
		BootToMainMenu();

		Assert.Equal("Player", PersistentDataController.Instance.User.Name);
		Assert.Equal(5000, PersistentDataController.Instance.User.Currencies.Coins);
		Assert.True(WorldDataService.Instance.IsWorldDataPulled);
		Assert.Equal(MongoId, LastRequest("/dataUser.php")["user"].ToString());
	}
}
