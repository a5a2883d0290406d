/*
 * Play replaces all open screens with Game; Credits opens Credits over the menu.
 */
using Godot;

public partial class MainMenu : Control
{
	private void OnPlayButtonPressed()
	{
		SceneManager.Instance.ChangeScene("Game");
	}

	private void OnCreditsButtonPressed()
	{
		SceneManager.Instance.Push("Credits");
	}
}
