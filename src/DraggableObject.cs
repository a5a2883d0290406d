/*
 * A rigid body grabbed with the left mouse button: a press on its shape starts a drag that pulls
 * it toward the cursor with a tilt, and a release anywhere throws it with the cursor's last
 * velocity, restoring gravity.
 */
using Godot;

public partial class DraggableObject : RigidBody2D
{
	[Export] public float FollowStrength = 25f;
	[Export] public float BaseGravityScale = 1f;
	[Export] public float ThrowDamp = 0.1f;
	[Export] public float TiltStrength = 0.2f;
	[Export] public float TiltSpeed = 5f;

	protected bool IsDragging = false;
	private Vector2 _dragOffset;
	private Vector2 _lastMousePosition;
	private Vector2 _mouseVelocity;

	private float _gravityScale;
	private float _mass;
    private Item _item;

    public override void _Ready()
	{
		// Dividing by mass makes heavier bodies fall slower: mass 2 with base 1 gives half
		// gravity.
		_gravityScale = BaseGravityScale / Mass;
		GravityScale = _gravityScale;
		_mass = Mass;
	}

	public virtual Item GetItem()
	{
		return _item;
	}

	public virtual void SetItem(Item item)
	{
		_item = item;
	}

	public void UpdateSprite(string sprite)
	{
	    Texture2D texture = (Texture2D)GD.Load(sprite);
		GetNode<Sprite2D>("Sprite2D").Texture = texture;
	}

	public override void _InputEvent(Viewport viewport, InputEvent @event, int shapeIdx)
	{
		if (@event is InputEventMouseButton mb && mb.ButtonIndex == MouseButton.Left && mb.Pressed)
		{
			IsDragging = true;
			// Keeps the grab point under the cursor instead of snapping the body's origin to it.
			_dragOffset = GlobalPosition - GetGlobalMousePosition();
			_lastMousePosition = GetGlobalMousePosition();
			GravityScale = 0;
		}
	}

	public override void _Input(InputEvent @event)
	{
		// Handled in _Input rather than _InputEvent so a release off the body still ends the drag.
		if (@event is InputEventMouseButton mb && mb.ButtonIndex == MouseButton.Left && !mb.Pressed)
		{
			if (IsDragging)
			{
				IsDragging = false;
				GravityScale = _gravityScale;
				LinearVelocity = _mouseVelocity;
				LinearDamp = ThrowDamp;
			}
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		if (!IsDragging) return;

		Vector2 mousePos = GetGlobalMousePosition();
		_mouseVelocity = (mousePos - _lastMousePosition) / (float)delta;
		_lastMousePosition = mousePos;

		Vector2 targetPos = mousePos + _dragOffset;
		// Weight is delta times FollowStrength, about 0.42 at 60 frames per second with the
		// default 25.
		GlobalPosition = GlobalPosition.Lerp(targetPos, (float)delta * FollowStrength);

		float targetTilt = Mathf.Clamp(_mouseVelocity.X * TiltStrength, -TiltStrength, TiltStrength);
		Rotation = Mathf.Lerp(Rotation, targetTilt, TiltSpeed * (float)delta);
	}

	public override void _IntegrateForces(PhysicsDirectBodyState2D state)
	{
		LinearDamp = IsDragging ? 0f : ThrowDamp;
		AngularDamp = IsDragging ? 0f : 4f;
	}
}
