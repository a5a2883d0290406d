/*
 * Every frame, reads game time and health from the GameManager singleton and shows them on a
 * progress bar and a 12-hour clock label, with time counted in hours after a 7 AM start.
 */
using Godot;
using System;

public partial class Hud : Node
{
	public ProgressBar HealthBar;
	public Label TimeLabel;

	public override void _Ready()
	{
		HealthBar = GetNode<ProgressBar>("ProgressBar");
		TimeLabel = GetNode<Label>("Time");
	}

	public override void _Process(double delta)
	{
		UpdateTimeDisplay(GameManager.Instance.Time);
		HealthBar.Value = GameManager.Instance.Health;
	}

	private void UpdateTimeDisplay(double time)
	{
		var timePeriod = "AM";
		var minutes = (int)Math.Floor(time*60d) % 60;
		// For example, time 5.5 gives minutes 30 and hours 12, which shows 12:30 PM; time 17.25
		// gives hours 24, which wraps to 0 and shows 12:15 AM.
		int hours = 7 + (int)Math.Floor(time);
		if (hours >= 24)
		{
			hours = hours % 24;
		}
		var h_12 = hours%12;
		if (h_12 == 0)
		{
			h_12 = 12;
		}
		
		if (hours < 12)
		{
			timePeriod = "AM";
		}
		else{
			timePeriod = "PM";
		}

		TimeLabel.Text = $"{h_12:D2}:{minutes:D2} {timePeriod}";
	}

	void OnPauseEvent()
	{
		GameManager.Instance.Pause();
		SceneManager.Instance.Push("Pause", true);
	}
}
