/*
 * Checks the main menu, credits, pausing and the HUD clock. Play here runs no script when it is
 * built, so each test begins at the main menu. Clock reads the HUD time label. The asserted times
 * show the clock starting at 07:00 AM and moving one game hour every 20 seconds.
 */
using System.Reflection;
using Godot;
using Xunit;

public class MenuTests
{
	private readonly Play _play = new Play();

	private string Clock => _play.Node<Label>("SceneManager/Game/Hud/Time").Text;

	[Fact]
	public void PlayOpensTheGameFromTheMainMenu()
	{
		Assert.NotNull(_play.Node<Button>("SceneManager/MainMenu/Play"));

		// Ten seconds spent on the menu do not move the clock: after entering the game it still
		// reads 07:00 AM.
		_play.Run("wait 10\nclick 510 310\nframes 2");

		Assert.Null(_play.Tree.Root.GetNode("SceneManager/MainMenu"));
		Assert.NotNull(_play.Node<Node2D>("SceneManager/Game/World"));
		Assert.NotNull(_play.Node<TabButton>("SceneManager/Game/TabButton"));
		Assert.Equal("07:00 AM", Clock);
		Assert.Equal("RUNNING", GameManager.Instance.State);
	}

	[Fact]
	public void SecondManagersFreeThemselvesAndLeaveTheFirst()
	{
		var managers = (GameManager.Instance, RecipeManager.Instance, SceneManager.Instance);

		// Adding the autoloads a second time creates extra managers. Within one frame they must
		// free themselves and leave every Instance pointing at the first ones.
		Scenes.AddAutoloads(_play.Tree);
		_play.Run("frames 1");

		Assert.Equal(managers, (GameManager.Instance, RecipeManager.Instance, SceneManager.Instance));
		Assert.True(GodotObject.IsInstanceValid(RecipeManager.Instance));
	}

	[Fact]
	public void CreditsOpenOverTheMenuAndBackReturns()
	{
		_play.Run("click 510 390\nframes 1");
		Assert.NotNull(_play.Node<Credits>("SceneManager/Credits"));

		_play.Run("click 510 510\nframes 1");

		Assert.Null(_play.Tree.Root.GetNode("SceneManager/Credits"));
		_play.Run("click 510 310\nframes 1");
		Assert.NotNull(_play.Node<Game>("SceneManager/Game"));
	}

	[Fact]
	public void PauseStopsTheClockAndResumeStartsIt()
	{
		// Sixty seconds take the clock from 07:00 to 10:00 AM.
		_play.Run("click 510 310\nframes 1\nwait 60");
		Assert.Equal("10:00 AM", Clock);

		// The click at (1070, 70) pauses the game, so ten more seconds leave the clock unchanged.
		_play.Run("click 1070 70\nframes 1\nwait 10");

		Assert.True(_play.Tree.Paused);
		Assert.Equal("10:00 AM", Clock);
		// After resuming, 20.5 seconds add 1.025 hours, which is an hour and a minute and a half,
		// shown as 11:01 AM.
		_play.Run("click 510 310\nwait 20.5");
		Assert.False(_play.Tree.Paused);
		Assert.Null(_play.Tree.Root.GetNode("SceneManager/Pause"));
		Assert.Equal("11:01 AM", Clock);
	}

	[Theory]
	[InlineData(1.5, "08:30 AM")]
	[InlineData(5.0, "12:00 PM")]
	[InlineData(6.25, "01:15 PM")]
	[InlineData(17.0, "12:00 AM")]
	public void ClockShowsTwelveHourTime(double time, string shown)
	{
		_play.Run("click 510 310\nframes 1");
		var hud = _play.Node<Hud>("SceneManager/Game/Hud");

		// UpdateTimeDisplay is non-public, so it is called by reflection with hours counted from
		// 07:00 AM. For example, 6.25 gives 13:15, shown as 01:15 PM, and 17 gives midnight, shown
		// as 12:00 AM.
		typeof(Hud).GetMethod("UpdateTimeDisplay", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hud, new object[] { time });

		Assert.Equal(shown, hud.TimeLabel.Text);
	}
}
