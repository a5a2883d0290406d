/*
 * Resume calls GameManager's Resumes, then pops the top screen, which also clears the tree's
 * pause.
 */
using Godot;

public partial class PauseMenu : Control
{
	private void OnResumeButtonPressed()
	{
		GameManager.Instance.Resumes();
		SceneManager.Instance.Pop();
	}
}
