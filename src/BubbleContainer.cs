/*
 * An Area2D that captures one DraggableObject at a time when it enters, as long as the current
 * bubble type can still apply its modifier to the item. While it holds the object, gravity and
 * picking are turned off. Each physics frame, it pulls the object toward the center and tilts it
 * with its sideways motion. The object is released when it exits the area or when
 * ReleaseHeldObject is called, which restores gravity and picking. A busy flag, set from outside,
 * blocks new captures until it is cleared.
 */
using Godot;

public partial class BubbleContainer : Area2D
{
    [Export]
    public float PullStrength = 25.0f;

    [Export]
    public float TiltStrength = 0.2f;

    [Export]
    public float TiltSpeed = 5.0f;

    // Max distance that the object can move away from its original point.
    [Export]
    public float MaxRadius = 50f;

    // Signals
    [Signal]
    public delegate void ObjectPulledEventHandler(Node body);

    [Signal]
    public delegate void ObjectReleasedEventHandler(Node body);

    private DraggableObject _trackedObject;
    private Vector2 _lastObjectPosition;
    private Vector2 _objectVelocity;

    private BubbleType _currentBubbleType;

    /// <summary>
    /// This flag only blocks OnBodyEntered and does not release a held object. Only
    /// ReleaseHeldObject or SetBusy clears it.
    /// </summary>
    private bool _busy = false;

    public override void _Ready()
    {
        Connect("body_entered", new Callable(this, nameof(OnBodyEntered)));
        Connect("body_exited", new Callable(this, nameof(OnBodyExited)));
    }

    private void OnBodyEntered(Node body)
    {
        if (_busy)
            return;

        if (body is DraggableObject obj)
        {
            // Only one object is tracked. A second body entering now is ignored and is not
            // captured later unless it enters again.
            if (_trackedObject != null) return;

            //Check if the item can be processed by the current bubble type
            var item = obj.GetItem();
            if (!CanProcessItem(item))
            {
                GD.Print($"Cannot process {item.Name} with current bubble type");
                return;
            }

            _trackedObject = obj;
            _lastObjectPosition = _trackedObject.GlobalPosition;

            _trackedObject.GravityScale = 0;
            _trackedObject.SetPickable(false);

            EmitSignal("ObjectPulled", body);
        }
    }

    private void OnBodyExited(Node body)
    {
        if (body == null || body != _trackedObject) return;

        // Gravity is restored as BaseGravityScale divided by Mass, so a base of 1 and a mass of 2
        // gives 0.5.
        _trackedObject.GravityScale = _trackedObject.BaseGravityScale / _trackedObject.Mass;
        _trackedObject.SetPickable(true);
        _trackedObject = null;

        EmitSignal("ObjectReleased", body);
    }

    public void ReleaseHeldObject()
    {
        // A null _trackedObject returns early inside OnBodyExited, but busy is still cleared.
        OnBodyExited(_trackedObject);
        _busy = false;
    }

    public override void _PhysicsProcess(double delta)
    {
        if (_trackedObject == null) return;

        // Calculate object's velocity manually.
        _objectVelocity = (_trackedObject.GlobalPosition - _lastObjectPosition) / (float)delta;
        // The position is stored before the pull or clamp below, so next frame's velocity includes
        // those corrections.
        _lastObjectPosition = _trackedObject.GlobalPosition;

        float distanceToCenter = GlobalPosition.DistanceTo(_trackedObject.GlobalPosition);

        if (distanceToCenter > MaxRadius)
        {
            // Snaps the object onto the circle's edge along its current direction: with the center
            // at (0,0), the object at (80,0) and MaxRadius 50, it moves to (50,0).
            Vector2 targetPos = GlobalPosition + (_trackedObject.GlobalPosition - GlobalPosition).Normalized() * MaxRadius;
            _trackedObject.GlobalPosition = targetPos;
        }
        else
        {
            Vector2 directionToCenter = (GlobalPosition - _trackedObject.GlobalPosition).Normalized();

            // Pull strength grows as object moves further out.
            float distanceFactor = 1.0f - Mathf.Exp(-distanceToCenter / MaxRadius);
            // At distance 50 with MaxRadius 50, the factor is 1 - e^-1 ≈ 0.63, so a PullStrength
            // of 25 gives about 15.8 units per second. At the center, the factor is 0 and there is
            // no pull.
            float dynamicPullStrength = PullStrength * distanceFactor;

            _trackedObject.GlobalPosition += directionToCenter * dynamicPullStrength * (float)delta;
        }

        // Tilt effect based on side-to-side velocity.
        float tilt = Mathf.Clamp(_objectVelocity.X * TiltStrength, -TiltStrength, TiltStrength);
        // The target tilt saturates at ±TiltStrength radians once |velocity.X| reaches 1. The lerp
        // weight TiltSpeed*delta, about 0.083 at 60 fps, eases the rotation toward it.
        _trackedObject.Rotation = Mathf.Lerp(_trackedObject.Rotation, tilt, TiltSpeed * (float)delta);
    }   

    public bool GetBusy()
    {
        return _busy;
    }

    public void SetBusy(bool b)
    {
        _busy = b;
    }

    /// <summary>
    /// An item is accepted only if it lacks the modifier the current type applies. Any other type
    /// value rejects every item.
    /// </summary>
    private bool CanProcessItem(Item item)
    {
        // Can only process an object that has a way of being modified that the bubble type can process
        return _currentBubbleType switch
        {
            BubbleType.Crush => !item.Modifiers.Contains("Crushed"),
            BubbleType.Heat => !item.Modifiers.Contains("Heated"),
            BubbleType.Time => !item.Modifiers.Contains("Aged"),
            _ => false
        };
    }

    public BubbleType GetCurrentBubbleType()
    {
        return _currentBubbleType;
    }

    public void SetCurrentBubbleType(BubbleType type)
    {
        _currentBubbleType = type;
    }

    public Node GetCurrentObject()
    {
        return _trackedObject;
    }

    public void UpdateBubbleColor(BubbleType type)
    {
        // Unmatched types keep the current Modulate. SetCurrentBubbleType does not call this, so
        // the color changes only when it is called separately.
        Modulate = type switch
        {
            BubbleType.Crush => new Color("2980b9"),
            BubbleType.Heat => new Color("e74c3c"),
            BubbleType.Time => new Color("2ecc71"),
            _ => Modulate
        };
    }
}
