/*
 * Turns an item pulled into the heat bubble into its heated form. _Ready marks the child container
 * as the heat type and subscribes to its pull and release signals. On a pull, the container stays
 * busy through a three-second wait, the swap of the dragged object for the RecipeManager's heated
 * item, and two more seconds.
 */
using Godot;
using System;

public partial class HeatBubble : Node2D
{
    public BubbleContainer bubbleContainer;

    public override void _Ready()
    {
        bubbleContainer = GetNode<BubbleContainer>("BaseBubble/BubbleContainer");
        if (bubbleContainer != null)
        {
            bubbleContainer.SetCurrentBubbleType(BubbleType.Heat);
            bubbleContainer.Connect(
        BubbleContainer.SignalName.ObjectPulled,
        new Callable(this, nameof (OnObjectPull))
        );
            bubbleContainer.Connect(
            BubbleContainer.SignalName.ObjectReleased,
            new Callable(this, nameof (OnObjectRelease))
            );

        }
        else
        {
            GD.PrintErr("Error: BubbleContainer node not found!");
        }
    }


    /// <summary>
    /// async void lets the timer awaits yield to the engine, and the signal emitter gets control
    /// back at the first await.
    /// </summary>
    private async void OnObjectPull(Node body)
    {
        // Checked before locking, so a rejected body leaves the container's busy state untouched.
        if (!body.HasMeta("ItemObject"))
        {
            GD.PrintErr("Error: Object is not an ItemObject");
            return;
        }

        // Lock the bubble container
        bubbleContainer.SetBusy(true);

        // Wait for a duration (e.g., 3 seconds)
        await ToSignal(GetTree().CreateTimer(3.0), SceneTreeTimer.SignalName.Timeout);

        var draggableObject = body as DraggableObject;
        if (draggableObject != null)
        {
            GD.Print("OnObjectPull: About to QueueFree " + draggableObject.Name + ", IsInstanceValid: " + GodotObject.IsInstanceValid(draggableObject));
            draggableObject.QueueFree();
            GD.Print("OnObjectPull: QueueFree called on " + draggableObject.Name);

            // The object was only queued for deletion at frame end, so its item is still readable
            // here.
            var item = draggableObject.GetItem();
            var heatedItem = RecipeManager.Instance.Heat(new[] { item });
            DraggableObject heatedObject = RecipeManager.Instance.CreateItemObject(heatedItem);
            GetParent().AddChild(heatedObject);
            heatedObject.GlobalPosition = bubbleContainer.GlobalPosition;

            // Wait for another period (e.g., 2 seconds) before unlocking
            await ToSignal(GetTree().CreateTimer(2.0), SceneTreeTimer.SignalName.Timeout);
            bubbleContainer.SetBusy(false);
        }
        else
        {
            GD.PrintErr("Error: 'body' is not a DraggableObject in OnObjectPull.");
            // Unlocks at once, skipping the two-second cooldown.
            bubbleContainer.SetBusy(false);
        }
    }


    private void OnObjectRelease(Node body)
    {
    }
}
