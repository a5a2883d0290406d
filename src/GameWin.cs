/*
 * Shows run statistics on a win; the menu button resumes GameManager and pops this scene rather
 * than resetting.
 */
using Godot;

public partial class GameWin : Node2D
{	
	private void OnMenuButtonClicked()
	{
		GameManager.Instance.Resumes();
		SceneManager.Instance.Pop();
	}

	public override void _Ready() {
		var statistics = GetNode<Label>("Statistics");
		statistics.Text = $"Days: {GameManager.Instance.Day}\nCustomers Served: {GameManager.Instance.CustomersServed}\nCustomers Left: {GameManager.Instance.CustomersLeft}";

	}

}
