using Godot;
using System;
using System.Linq;

public partial class PotionBrewer : Area2D
{
	[Export]
	private int _maxIngredients = 2;

	[Export]
	private Node2D _outputPosition;

	[Export]
	private PackedScene _potionObjectScene;

	private Godot.Collections.Array<ItemObject> _ingredients = new Godot.Collections.Array<ItemObject>();

	public override void _Ready()
	{
		BodyEntered += OnBodyEntered;
		BodyExited += body => _ingredients.Remove(body.GetParent() as ItemObject);
	}

	/// <summary>
	/// Counts the parent of the body, so the physics body must be a direct child of an ItemObject.
	/// </summary>
	private void OnBodyEntered(Node2D body)
	{
		if (body.GetParent() is not ItemObject ingredient)
		{
			return;
		}

		_ingredients.Add(ingredient);

		// Brewing waits until the configured count is reached; an item that leaves is no longer
		// counted.
		if (_ingredients.Count < _maxIngredients)
		{
			return;
		}

		var items = _ingredients.Select(io => io.GetItem()).ToArray();
		// A mix result that is not a Potion, like a null one, still spawns an uncoloured potion.
		var potionItem = RecipeManager.Instance.Mix(items) as Potion;

		if (_outputPosition == null)
		{
			GD.PushError("Output position is null in PotionBrewer. Cannot brew potion.");
			// Returning here keeps the collected ingredients, so the next entry retries the mix
			// with one more.
			return;
		}

		PotionObject potion = _potionObjectScene.Instantiate() as PotionObject;
		if (potion == null)
		{
			GD.PushError("Could not cast instantiated object to PotionObject!");
			return;
		}

		if (potionItem != null)
		{

			// The colour is applied on the potion's Initialize event, which is subscribed before
			// the node enters the tree.
			potion.Initialize += () =>
			{
				potion.SetColor(potionItem.LiquidColor);
			};
		}
		_ingredients.Clear();

		potion.GlobalPosition = _outputPosition.GlobalPosition;
		GetParent().AddChild(potion);
	}
}
