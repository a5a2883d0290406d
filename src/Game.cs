/*
 * Starts the game scene by resuming GameManager, then spawns ingredients under the mouse from key
 * presses: X gives Crystal, Z gives Berry.
 */
using Godot;

public partial class Game : Control
{	
	[Export] private ingredient_tab.IngredientTab _ingredients;
	
	public override void _Ready()
	{
		GD.Print("Init game");
		GD.Print(Name);
		GameManager.Instance.Resumes();
	}

	public override void _Input(InputEvent @event)
	{
		// Only key presses are handled; releases and non-key events fall through.
		if (@event is not InputEventKey k || !k.Pressed)
		    return;

		Item item = null;
		string item_name = "";

		switch (k.Keycode)
		{
		    case Key.X:
		        item = RecipeManager.Instance.ObtainIngredient("Crystal");
		        item_name = "Crystal";
		        break;
		    case Key.Z:
		        item = RecipeManager.Instance.ObtainIngredient("Berry");
		        item_name = "Berry";
		        break;
		}

		// Other keys leave item null, as does a null result from ObtainIngredient.
		if (item == null) return;

		// create the draggable object
		var dragObj = RecipeManager.Instance.CreateItemObject(item);
		// The local mouse position matches the node's own space, since the object becomes its
		// child.
		var mousePos = GetLocalMousePosition();
		dragObj.Position = mousePos;

		AddChild(dragObj);
		GD.Print($"Spawned {item_name} at {mousePos}");
	}
}
