/*
 * Turns an item dropped into its bubble into its aged form. On load it marks the container as a
 * Time bubble and listens for pulled objects. A pulled item is held three seconds, then replaced
 * by RecipeManager's Time result at the container, and the container stays busy two more seconds.
 */
using Godot;

public partial class TimeBubble : Node2D
{
    public BubbleContainer bubbleContainer;

    public override void _Ready()
    {
        bubbleContainer = GetNode<BubbleContainer>("BaseBubble/BubbleContainer");
        if (bubbleContainer != null)
        {
            bubbleContainer.SetCurrentBubbleType(BubbleType.Time);
            bubbleContainer.Connect("ObjectPulled", new Callable(this, nameof(OnObjectPull)));
            bubbleContainer.Connect("ObjectReleased", new Callable(this, nameof(OnObjectRelease)));
        }
        else
        {
            GD.PrintErr("Error: BubbleContainer node not found!");
        }
    }

    async private void OnObjectPull(Node body)
    {        
        // Bodies without ItemObject metadata are rejected before the container is marked busy.
        if (!body.HasMeta("ItemObject"))
        {
            GD.PrintErr("Error: Object is not an ItemObject");
            return;
        }

        bubbleContainer.SetBusy(true);                
        await ToSignal(GetTree().CreateTimer(3f), SceneTreeTimer.SignalName.Timeout);

        // QueueFree only defers deletion to the end of the frame, so GetItem below still reads the
        // freed object's item.
        if (body is DraggableObject draggable)
        {
            // Debug: Check if object is still valid
            GD.Print($"OnObjectPull: About to QueueFree {draggable.Name}, IsInstanceValid: {GodotObject.IsInstanceValid(body)}");
            
            // Destroy the item before timebubbling
            draggable.QueueFree();
            
            // Debug: Confirm QueueFree was called
            GD.Print($"OnObjectPull: QueueFree called on {draggable.Name}");

            // Generate the item timebubbled               
            Item agedItem = RecipeManager.Instance.Time(new Item[] { draggable.GetItem() });
            DraggableObject agedObject = RecipeManager.Instance.CreateItemObject(agedItem);

            // Reallocate the newly Timebubbled item
            GetParent().AddChild(agedObject);
            // Position is set after AddChild so the global placement resolves under the new
            // parent.
            agedObject.GlobalPosition = bubbleContainer.GlobalPosition;
            await ToSignal(GetTree().CreateTimer(2f), SceneTreeTimer.SignalName.Timeout);

            bubbleContainer.SetBusy(false);
        }
        else
        {
            GD.PrintErr("Error: 'body' is not a DraggableObject in OnObjectPull.");
            // Busy is cleared on this path too, otherwise the container would stay locked.
            bubbleContainer.SetBusy(false);
        }
    }

    private void OnObjectRelease(Node body)
    {

    }
}
