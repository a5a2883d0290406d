/*
 * Crushes an item dropped into its bubble container. After a three-second delay it frees the
 * dragged object, asks RecipeManager for the crushed item and spawns that item at the container.
 * The container is marked busy from the start of the delay until two seconds after the spawn.
 */
using Godot;
using System;

public partial class CrushBubble : Node2D
{
	public BubbleContainer bubbleContainer;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		bubbleContainer = GetNode<BubbleContainer>("BaseBubble/BubbleContainer");
		if (bubbleContainer != null)
		{
			bubbleContainer.SetCurrentBubbleType(BubbleType.Crush);
			bubbleContainer.Connect("ObjectPulled", new Callable(this, nameof(OnObjectPull)));
			bubbleContainer.Connect("ObjectReleased", new Callable(this, nameof(OnObjectRelease)));
		}
		else
		{
			GD.PrintErr("Error: BubbleContainer node not found!");
		}
	}

	/// <summary>
	/// The busy flag is set only after the metadata check, and both branches below clear it.
	/// </summary>
	private async void OnObjectPull(Node body)
	{
		if (!body.HasMeta("ItemObject"))
		{
			GD.PrintErr("Error: Object is not an ItemObject");
			return;
		}
		bubbleContainer.SetBusy(true);
		await ToSignal(GetTree().CreateTimer(3f), SceneTreeTimer.SignalName.Timeout);
		if (body is DraggableObject draggable)
		{
			GD.Print($"OnObjectPull: About to QueueFree {draggable.Name}, IsInstanceValid: {GodotObject.IsInstanceValid(draggable)}");
			// QueueFree only schedules deletion, so draggable.GetItem() on the following lines
			// still reads a live node.
			draggable.QueueFree();
			GD.Print($"OnObjectPull: QueueFree called on {draggable.Name}");
			Item crushedItem = RecipeManager.Instance.Crush(new Item[] { draggable.GetItem() });
			DraggableObject crushedObject = RecipeManager.Instance.CreateItemObject(crushedItem);
			GetParent().AddChild(crushedObject);
			crushedObject.GlobalPosition = bubbleContainer.GlobalPosition;
			// The container stays busy for two more seconds after the crushed object appears.
			await ToSignal(GetTree().CreateTimer(2f), SceneTreeTimer.SignalName.Timeout);
			bubbleContainer.SetBusy(false);
		}
		else
		{
			GD.PrintErr("Error: 'body' is not a DraggableObject in OnObjectPull.");
			bubbleContainer.SetBusy(false);
		}
    }
	/// <summary>
	/// Connected in _Ready, but releasing an object does nothing.
	/// </summary>
	private void OnObjectRelease(Node body)
	{

	}
}
