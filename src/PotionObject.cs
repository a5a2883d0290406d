/*
 * Draggable bottle whose liquid shader receives the bottle's rotation every physics frame and a
 * color through SetColor.
 */
using Godot;

public partial class PotionObject : DraggableObject
{
	[Export] private Sprite2D _liquidSprite;
	[Export] private Shader _shader;
	private ShaderMaterial _material;

	[Signal]
	public delegate void InitializeEventHandler();

	public override void _Ready()
	{
		base._Ready();
		_material = (ShaderMaterial)_liquidSprite.GetMaterial();
		// Emitted after the material is cached, so handlers can already call SetColor.
		EmitSignal(SignalName.Initialize);
	}

	public override void _PhysicsProcess(double delta)
	{
		base._PhysicsProcess(delta);
		_material.SetShaderParameter("bottle_rotation", GetRotation());
	}

	public void SetColor(Color color)
	{
		_material.SetShaderParameter("color", color);
	}
}
