using UnityEngine;
using Xunit;
public class ProbeTests : GameTest
{
	[Fact]
	public void Boot()
	{
		BootToMainMenu();
		Assert.Equal("Player", PersistentDataController.Instance.User.Name);
	}
}
