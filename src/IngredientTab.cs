using Godot;

namespace ingredient_tab
{
	public partial class IngredientTab : Control
	{
	}
}
