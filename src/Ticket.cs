using Godot;
using System;

public partial class Ticket : Node2D
{
	[Export] public string BackgroundTexturePath = "";
	[Export] public string ForegroundTexturePath = "";

	private TextureRect backgroundRect;
	private TextureRect foregroundRect;
	private RandomNumberGenerator rng = new RandomNumberGenerator();

	public override void _Ready()
	{
		backgroundRect = GetNode<TextureRect>("TextureRect");
		// The foreground is the child of the background rect; both nodes are named TextureRect.
		foregroundRect = backgroundRect.GetNode<TextureRect>("TextureRect");

		// Set the textures from the configured paths
		backgroundRect.Texture = GD.Load<Texture2D>(BackgroundTexturePath);
		foregroundRect.Texture = GD.Load<Texture2D>(ForegroundTexturePath);

		ApplyRandomTiltAndSize();
	}

	private void ApplyRandomTiltAndSize()
	{
		// Microsecond ticks as seed give tickets created at different moments different tilts and
		// sizes.
		rng.Seed = Time.GetTicksUsec();

		// Random tilt between -2.5 and 2.5 degrees
		float tilt = rng.RandfRange(-2.5f, 2.5f); 
		// in Godot, rotation is in radians. We'll store tilt in degrees for readability.
		this.RotationDegrees = tilt;

		// Random size offset between 0.95 and 1.05
		float minScale = 0.95f;
		float maxScale = 1.05f;
		// X and Y are drawn separately, so a ticket can stretch unevenly, e.g. scale (0.96, 1.04).
		float scaleX = rng.RandfRange(minScale, maxScale);
		float scaleY = rng.RandfRange(minScale, maxScale);

		this.Scale = new Vector2(scaleX, scaleY);
	}
}
