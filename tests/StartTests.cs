/*
 * A new save starts on the main menu, whose dump lists the logo, four menu buttons and a firewall
 * sprite.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartShowsTheMainMenu()
	{
		Harness.NewGame();
		string dump = Harness.Dump();
		Assert.Contains("page: MainMenu", dump);
		foreach (string element in new string[] { "logo", "button_quests", "button_options", "button_shop", "button_play", "firewall_1" }) {
			Assert.Contains(" " + element + " @", dump);
		}
	}
}
