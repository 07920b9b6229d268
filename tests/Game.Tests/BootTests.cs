/*
 * Boots the game and waits a second. It then checks the first screen: the start scene's main page
 * with Play, a greyed and disabled Continue, the big logo, the four nav icons, the menu music, and
 * no logged errors.
 */
using Xunit;

public class BootTests : Play
{
	[Fact]
	public void BootsThroughThePreloadPageToTheMainPageOfTheStartScene()
	{
		Boot();
		Do("wait 1");
		Assert.StartsWith("== level scene_start | page 0 MainPage", Screen()[0]);
		Assert.True(Shows("button btn_play \"{btn_sp_play}\""));
		Assert.True(Shows("button btn_continue \"{btn_sp_continue}\" #646464") && Line("button btn_continue").EndsWith("[disabled]"));
		Assert.True(Shows("overlay Offgame/h_logo_big"));
		foreach (string nav in new[] { "btn_music_on", "btn_sounds_on", "btn_help", "btn_fullscreen_ico" })
			Assert.True(Shows("button " + nav + " "), nav);
		Assert.Contains("music_menu", Line("music on"));
		Assert.Empty(UnityEngine.Engine.Errors);
	}
}
