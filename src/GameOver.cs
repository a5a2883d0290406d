/*
 * Shows run statistics from GameManager; the menu button resets GameManager before switching to
 * the main menu scene.
 */
using Godot;

public partial class GameOver : Node2D
{	
	private void OnMenuButtonClicked()
	{
		GameManager.Instance.Reset();
		SceneManager.Instance.ChangeScene("MainMenu");
	}

	public override void _Ready() {
		var statistics = GetNode<Label>("Statistics");
		statistics.Text = $"Days: {GameManager.Instance.Day}\nCustomers Served: {GameManager.Instance.CustomersServed}\nCustomers Left: {GameManager.Instance.CustomersLeft}";
	}

}
