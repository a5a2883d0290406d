/*
 * Back button handler that pops the current scene off SceneManager.
 */
using Godot;

public partial class Credits : Control
{	
	private void OnBackButtonPressed() 
	{
		SceneManager.Instance.Pop();
	}
}
