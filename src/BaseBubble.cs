/*
 * Turns an item dropped into this draggable bubble's container into a processed item, once the
 * player completes the interaction for the bubble's current type. Each frame, _Process adds up
 * mouse shake while a Crush bubble is dragged and cools a Heat bubble, left clicks add heat, and a
 * right click while dragging either drops the held item or cycles the type. When the container
 * reports a pull, OnObjectPull waits for five shakes, full heat or a three-second timer, then
 * frees the pulled object, asks RecipeManager for the result, places it at the container and tints
 * it. Each run owns a CancellationTokenSource, so DropItem or a later pull can stop a pending
 * wait, and a run's finally block clears the busy flags only if its source is still the current
 * one.
 */
using Godot;
using System;
using System.Threading;
using System.Threading.Tasks;

public partial class BaseBubble : DraggableObject
{
    [Export] private BubbleType _currentType = BubbleType.Crush;
    
    public BubbleType CurrentType
    {
        get => _currentType;
        // Changing type clears shake strength so progress toward one interaction does not carry
        // into another; the heat level and shake count are kept.
        set
        {
            _currentType = value;
            ResetInteractionState();
            UpdateBubbleColor();
        }
    }
    
    [Export] private Sprite2D _bubbleSprite;
    private BubbleContainer _bubbleContainer;
    
    private int _clickCount;
    private float _heatLevel;
    private const float MaxHeatLevel = 1.0f;
    /// <summary>
    /// Each click adds 0.2 and cooling removes 0.5 per second, so one click is undone after 0.4 s;
    /// heat only climbs if clicks come faster than that on average.
    /// </summary>
    private const float HeatGainRate = 0.2f;
    private const float HeatLossRate = 0.5f;
    
    private Vector2 _lastMousePosition;
    private int _shakeAmount;
    private float _shakeStrength;
    /// <summary>
    /// Five shakes complete a Crush interaction.
    /// </summary>
    private const int ShakeAmountThreshold = 5;
    private const float ShakeThreshold = 100.0f;
    /// <summary>
    /// Strength is a decayed sum of per-frame mouse travel: at a steady 20 px per frame it goes 18,
    /// 34.2, 48.8 and so on, and passes 100 on the eighth frame.
    /// </summary>
    private const float ShakeDecay = 0.9f;
    
    private bool _isProcessing;
    private CancellationTokenSource _cancellationTokenSource;

    public override void _Ready()
    {
        // Subscribing here routes the container's pull and release events into this bubble's
        // processing.
        _bubbleContainer = GetNode<BubbleContainer>("BubbleContainer");
        if (_bubbleContainer == null)
        {
            GD.PrintErr("BubbleContainer node not found!");
        }
        else
        {
            _bubbleContainer.ObjectPulled += OnObjectPull;
            _bubbleContainer.ObjectReleased += OnObjectRelease;
        }

        UpdateBubbleColor();
    }
    
    public override void _Process(double delta)
    {
        base._Process(delta);
        
        // IsDragging comes from the base class, so shakes count only while the player holds a
        // Crush bubble.
        if (IsDragging && CurrentType == BubbleType.Crush)
        {
            UpdateMouseShake();
        }

        // Cooling runs every frame whether or not an item is waiting, so WaitForHeatCompletion
        // races against it.
        if (_currentType == BubbleType.Heat)
        {
            UpdateHeatLevel((float)delta);
        }
    }

    private void UpdateHeatLevel(float delta)
    {
        // Idle Cooling
        _heatLevel = Mathf.Max(0, _heatLevel - (HeatLossRate * delta));
        UpdateBubbleColor();
    }
    
    /// <summary>
    /// _lastMousePosition is updated while dragging a Crush bubble and when a drag starts, so the
    /// first frame measures from where the bubble was taken.
    /// </summary>
    private void UpdateMouseShake()
    {
        Vector2 currentMousePosition = GetGlobalMousePosition();
        Vector2 mouseDelta = currentMousePosition - _lastMousePosition;
        
        // Steady movement of d px per frame settles near 9·d, so anything under about 11.2 px per
        // frame never reaches the threshold.
        _shakeStrength += mouseDelta.Length();
        _shakeStrength *= ShakeDecay;

        if (_shakeStrength >= ShakeThreshold)
        {
            GD.Print("Shake detected!");
            _shakeStrength = 0;
            _shakeAmount += 1;
        }

        _lastMousePosition = currentMousePosition;
    }

    public override void _InputEvent(Viewport viewport, InputEvent @event, int shapeIdx)
    {
        base._InputEvent(viewport, @event, shapeIdx); // Handles the drag start
        // Set after the base call starts the drag, so the first shake frame measures from the
        // press point and not from a stale position.
        if (@event is InputEventMouseButton { ButtonIndex: MouseButton.Left, Pressed: true })
            _lastMousePosition = GetGlobalMousePosition();
        
        if (_currentType == BubbleType.Heat && @event is InputEventMouseButton { ButtonIndex: MouseButton.Left, Pressed: true })
        {
            HandleHeatBubbleClick();
        }

        if (@event is InputEventMouseButton mouseButton && 
            mouseButton.ButtonIndex == MouseButton.Right && 
            mouseButton.Pressed)
        {
            // With the container busy, a right click drops the held item and cancels the wait;
            // otherwise it switches the type. A right click does nothing when the bubble is not
            // being dragged.
            if (IsDragging && _bubbleContainer.GetBusy())
            {
                DropItem();
            }
            else if (IsDragging)
            {
                CycleBubbleType();
            }
        }
    }

  

    private void HandleHeatBubbleClick()
    {
        // The clamp at 1.0 lets WaitForHeatCompletion's loop end exactly when the bubble is full.
        _heatLevel = Mathf.Min(MaxHeatLevel, _heatLevel + HeatGainRate);
        UpdateBubbleColor();
    }

    private void ResetInteractionState()
    {
        _clickCount = 0;
        _shakeStrength = 0;
    }

    private void DropItem()
    {
        GD.Print("Item dropped.");
        _bubbleContainer.ReleaseHeldObject();
        ResetInteractionState();
        CancelPreviousTask();
    }

    private async void OnObjectPull(Node body)
    {
        if (!body.HasMeta("ItemObject"))
        {
            GD.PrintErr("Error: Object is not an ItemObject");
            return;
        }

        if (body is not DraggableObject dragObject)
        {
            GD.PrintErr("body is not a DraggableObject in OnObjectPull.");
            _bubbleContainer.SetBusy(false);
            return;
        }

      
        // Any earlier run is cancelled before a fresh source is made; runSource keeps this run's
        // own source so the finally block can tell whether it is still the latest run.
        CancelPreviousTask();
        _cancellationTokenSource = new CancellationTokenSource();
        CancellationTokenSource runSource = _cancellationTokenSource;

        Item itemToPull = dragObject.GetItem();

        if (_isProcessing) return;

        _bubbleContainer.SetBusy(true);
        _isProcessing = true;

        try
        {
            switch (_currentType)
            {
                case BubbleType.Crush:
                    await WaitForShakeCompletion(_cancellationTokenSource.Token);
                    break;
                case BubbleType.Heat:
                    await WaitForHeatCompletion(_cancellationTokenSource.Token);
                    break;
                case BubbleType.Time:
                    await WaitForTimeCompletion(_cancellationTokenSource.Token);
                    break;
                default:
                    GD.PrintErr("How did we get here?");
                    break;
            }

            GD.Print($"Processing {itemToPull.Name} with {CurrentType} bubble");

            // delete the old item
            dragObject.QueueFree();

            Item processedItem = ProcessItem(itemToPull);
            DraggableObject resultItem = RecipeManager.Instance.CreateItemObject(processedItem);

            // The new object is added under Game/World, not under this bubble, and appears at the
            // container's position.
            SceneManager.Instance.GetNode("Game").GetNode("World").AddChild(resultItem);
            resultItem.GlobalPosition = _bubbleContainer.GlobalPosition;

            ApplyCompletedInteractionColor(resultItem);
        }
        catch (OperationCanceledException)
        {
            GD.Print("Task was canceled.");
        }
        finally
        {
            // A run cancelled by a drop leaves the flags to a run that a later pull started.
            if (_cancellationTokenSource == runSource)
            {
                _bubbleContainer.SetBusy(false);
                _isProcessing = false;
            }
        }
    }

   
    private void ApplyCompletedInteractionColor(DraggableObject obj)
    {
        if (obj == null) return;
        
        Color crushColor = new Color("64bbf5");  
        Color timeColor = new Color("86f564");   
        Color heatColor = new Color("f56e64");   

        Color tintColor = CurrentType switch
        {
            BubbleType.Crush => crushColor,
            BubbleType.Time => timeColor,
            BubbleType.Heat => heatColor,
            _ => obj.Modulate
        };

        // Multiplying keeps the result's existing tint and filters it through the type colour; the
        // default case multiplies Modulate by itself.
        obj.Modulate *= tintColor;
    }

    private void CancelPreviousTask()
    {
        // Cancel comes before clearing the field, so the awaiting loop throws at its next check.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = null;
    }

    private async Task WaitForShakeCompletion(CancellationToken token)
    {
        // The count starts at zero, so shakes made before the pull do not count.
        _shakeAmount = 0;
        while (_shakeAmount < ShakeAmountThreshold)
        {
            token.ThrowIfCancellationRequested();
            await ToSignal(GetTree(), "process_frame");
        }
        GD.Print("Shake interaction completed.");
        _shakeStrength = 0;
        _shakeAmount = 0;
    }

    private async Task WaitForHeatCompletion(CancellationToken token)
    {
        // Heat is not reset here, so heat built up before the pull counts toward completion.
        while (_heatLevel < MaxHeatLevel)
        {
            token.ThrowIfCancellationRequested();
            await ToSignal(GetTree(), "process_frame");
        }
        GD.Print("Heat interaction completed.");
        _heatLevel = 0;
    }

    private async Task WaitForTimeCompletion(CancellationToken token)
    {
        // The timer itself cannot be cancelled, so a cancelled Time run still waits the full 3
        // seconds before it throws.
        await ToSignal(GetTree().CreateTimer(3), "timeout");
        token.ThrowIfCancellationRequested();
        GD.Print("Time interaction completed.");
    }

    /// <summary>
    /// Each recipe call gets a one-element array; an unknown type returns the item unchanged.
    /// </summary>
    private Item ProcessItem(Item item) =>
        CurrentType switch
        {
            BubbleType.Crush => RecipeManager.Instance.Crush(new[] { item }),
            BubbleType.Heat => RecipeManager.Instance.Heat(new[] { item }),
            BubbleType.Time => RecipeManager.Instance.Time(new[] { item }),
            _ => item
        };

    private void UpdateBubbleColor()
    {
        if (_bubbleSprite == null) return;
    
        // The Heat colour is recomputed every frame by UpdateHeatLevel, so it follows cooling as
        // it happens.
        Color newColor = CurrentType switch
        {
            BubbleType.Crush => new Color("2980b9"),
            BubbleType.Heat => InterpolateHeatColor(),
            BubbleType.Time => new Color("2ecc71"),
            _ => _bubbleSprite.SelfModulate
        };

        _bubbleSprite.SelfModulate = newColor;
        _bubbleContainer.UpdateBubbleColor(CurrentType);
    }
 
    
    private void CycleBubbleType()
    {
        // The value wraps by the number of declared enum values: with N values, value N-1 goes to
        // 0. Setting through the property also resets state and recolours.
        CurrentType = (BubbleType)(((int)CurrentType + 1) % Enum.GetValues(typeof(BubbleType)).Length);
        _bubbleContainer.SetCurrentBubbleType(CurrentType);
        GD.Print($"Bubble type changed to: {CurrentType}");
    }

    private Color InterpolateHeatColor()
    {
        Color cold = new Color("e74c3c"); 
        Color hot = new Color("f39c12");
        
        // Interpolate based on heat level (0.0 = cold, 1.0 = hot)
        return cold.Lerp(hot, _heatLevel);
    }
    
    /// <summary>
    /// This clears _isProcessing but leaves the awaited wait running, and the finally block in
    /// OnObjectPull clears it again when that wait ends, unless a later pull has started a new run.
    /// </summary>
    private void OnObjectRelease(Node body)
    {
        if (_isProcessing)
        {
            // This clears shake strength but not _shakeAmount, so a Crush wait that is still
            // running keeps the shakes it has counted.
            ResetInteractionState();
            _isProcessing = false;
        }
    }

}
