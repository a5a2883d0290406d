/*
 * Tests spawning ingredients by key, dragging and throwing them, and mixing them in the cauldron,
 * starting inside the game as BubbleTests does. Spawned lists ItemObject nodes directly under
 * Game. InWorld lists valid, tagged draggable objects under the world. A mix result shows up only
 * in InWorld.
 */
using System.Linq;
using Godot;
using Xunit;

public class CauldronTests
{
	private readonly Play _play = new Play().Run("click 510 310\nframes 1");

	private ItemObject[] Spawned => _play.Node<Game>("SceneManager/Game").GetChildren().OfType<ItemObject>().ToArray();

	private DraggableObject[] InWorld => _play.World.GetChildren().OfType<DraggableObject>().Where(o => GodotObject.IsInstanceValid(o) && o.HasMeta("ItemObject")).ToArray();

	[Fact]
	public void KeysZAndXSpawnBerryAndCrystalAtTheMouse()
	{
		// The key a between the two spawns adds nothing. Only a berry and a crystal appear, each
		// at the mouse position when its key was pressed.
		_play.Run("mouse 600 500\nkey z\nkey a\nmouse 100 80\nkey x");

		Assert.Equal(new[] { "Berry", "Crystal" }, Spawned.Select(s => s.GetItem().Name));
		Assert.Equal(new Vector2(600, 500), Spawned[0].GlobalPosition);
		Assert.Equal(new Vector2(100, 80), Spawned[1].GlobalPosition);
	}

	[Fact]
	public void DraggedItemFollowsTheMouseAndIsThrownOnRelease()
	{
		_play.Run("mouse 600 500\nkey z\npress\nmouse 610 500\nframes 1\nmouse 620 500\nframes 30");
		var berry = Spawned[0];
		// After 30 frames the held berry has caught up with the mouse at x 620, to within half a
		// pixel.
		Assert.Equal(620, berry.GlobalPosition.X, 0.5);

		// The last move before release goes 30 pixels, from 620 to 650. The assertion expects this
		// to leave the thrown berry with an x velocity of 1800.
		_play.Run("mouse 650 500\nframes 1\nrelease\nmouse 700 500\nframes 10");

		Assert.Equal(1800, berry.LinearVelocity.X, 0.01);
		Assert.True(berry.GlobalPosition.X < 650);
	}

	[Fact]
	public void CauldronMixesWhatIsInsideIntoThePotion()
	{
		// A berry and a crystal spawned over the cauldron at (320, 450), then a click there, mix
		// into a Healing Potion at (30, 250). Both ingredients are used up, so Spawned is empty.
		_play.Run("mouse 320 450\nkey z\nkey x\nframes 1\nclick 320 450\nframes 2");

		var potion = Assert.Single(InWorld.OfType<PotionObject>());
		Assert.Equal("Healing Potion", potion.Name);
		Assert.Equal(new Vector2(30, 250), potion.GlobalPosition);
		Assert.Empty(Spawned);
	}

	[Fact]
	public void CauldronPlacesIngredientsApartClearsOnRightClickAndReportsEmpty()
	{
		var crystal = _play.Recipes.ObtainIngredient("Crystal");
		crystal.Modifiers.Add("Crushed");
		_play.Place(crystal, 330, 450);
		// A crushed crystal on its own mixes into Herb, which appears at (320, 10).
		_play.Run("frames 1\nclick 320 450\nframes 2");
		var herb = Assert.Single(InWorld);
		Assert.Equal("Herb", herb.GetItem().Name);
		Assert.Equal(new Vector2(320, 10), herb.GlobalPosition);

		_play.Place(_play.Recipes.ObtainIngredient("Berry"), 330, 450);
		// A right click on the cauldron clears the berry inside without adding anything to the
		// world.
		_play.Run("frames 1\nclick 320 450 right\nframes 2");
		Assert.Single(InWorld);

		// A left click on the empty cauldron prints the message and creates nothing.
		Assert.Contains("No ingredients to mix.", Play.Output(() => _play.Run("click 320 450\nframes 1")));
		Assert.Single(InWorld);
	}

	[Fact]
	public void CreateItemObjectPicksTheSceneAndMarksTheItem()
	{
		var berry = _play.Recipes.CreateItemObject(_play.Recipes.ObtainIngredient("Berry"));
		var potion = _play.Recipes.CreateItemObject(_play.Recipes.ObtainPotion("Mana Potion"));

		Assert.IsType<ItemObject>(berry);
		Assert.Equal("Berry", berry.Name);
		Assert.True((bool)berry.GetMeta("ingredient"));
		Assert.False(berry.HasMeta("potion"));
		Assert.IsType<PotionObject>(potion);
		Assert.Equal("Mana Potion", potion.Name);
		Assert.True((bool)potion.GetMeta("potion"));
		Assert.True((bool)potion.GetMeta("ItemObject"));
		// A new, empty Recipe gives null. Ingredients get an ItemObject and potions a
		// PotionObject, each named after the item and flagged by meta.
		Assert.Null(_play.Recipes.CreateItemObject(new Recipe()));
	}
}
