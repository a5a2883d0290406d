using Godot;

public partial class TabController : Control
{
	/// <summary>
	/// The first click opens the tab and the second closes it.
	/// </summary>
	public void IsClicked(int count)
	{
		if (count == 1)
		{
			Visible = true;
		}
		else if (count == 2)
		{
			Visible = false;
		}
	}
}
