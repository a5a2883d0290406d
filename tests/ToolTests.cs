/*
 * Drives the built scene through Play's commands to check the tab button, the trash and the brewer
 * by what they print, tint or spawn. Each test starts after a click at (510, 310) and one
 * processed frame, places items at fixed points and advances frames or time before reading node
 * state.
 */
using System.Linq;
using Godot;
using Xunit;

public class ToolTests
{
	private readonly Play _play = new Play().Run("click 510 310\nframes 1");

	[Fact]
	public void TabButtonOpensClosesAndReopensTheTab()
	{
		var tab = _play.Node<TabController>("SceneManager/Game/TabController");
		// The tab starts hidden before any click on its button.
		Assert.False(tab.IsVisibleInTree());

		var printed = Play.Output(() => _play.Run("click 1110 260"));
		Assert.True(tab.GetNode<ingredient_tab.IngredientTab>("IngredientTab").IsVisibleInTree());
		printed += Play.Output(() => _play.Run("click 1110 260"));
		Assert.False(tab.Visible);
		printed += Play.Output(() => _play.Run("click 1110 260"));

		Assert.True(tab.Visible);
		// Each click prints the count; the count reaches 2 on the closing click and starts again
		// at 1 when the tab is reopened.
		Assert.Equal("UI CLICK COUNT: 1\nUI CLICK COUNT: 2\nUI CLICK COUNT: 1\n", printed);
	}

	[Fact]
	public void TrashTintsItsBubblesByTheItemAndTakesNoSecondWhileShown()
	{
		// The bubble particles are read once and checked after each step by their Modulate tint.
		var bubbles = _play.Node<TrashDetector>("SceneManager/Game/World/Trash").GetChildren().OfType<GpuParticles2D>().ToArray();
		_play.Place(_play.Recipes.ObtainIngredient("Berry"), 1050, 580);
		_play.Run("frames 2");
		Assert.All(bubbles, b => Assert.Equal(Colors.Crimson, b.Modulate));

		_play.Place(_play.Recipes.ObtainIngredient("Crystal"), 1040, 570);
		_play.Run("frames 2");
		// While the Crimson bubbles are still shown, a second item is expected to leave the tint
		// unchanged.
		Assert.All(bubbles, b => Assert.Equal(Colors.Crimson, b.Modulate));

		_play.Run("wait 1.5");
		// After 1.5 seconds the tint is expected back at WhiteSmoke, and the next item tints it
		// again.
		Assert.All(bubbles, b => Assert.Equal(Colors.WhiteSmoke, b.Modulate));
		_play.Place(_play.Recipes.ObtainIngredient("Crystal"), 1060, 590);
		_play.Run("frames 2");
		Assert.All(bubbles, b => Assert.Equal(Colors.Aqua, b.Modulate));
	}

	[Fact]
	public void BrewerWaitsForTwoIngredientsAndPoursTheColouredPotion()
	{
		_play.Place(_play.Recipes.ObtainIngredient("Berry"), 950, 450);
		_play.Run("frames 2");
		// One ingredient alone is not expected to pour a potion.
		Assert.Empty(_play.World.GetChildren().OfType<PotionObject>());

		_play.Place(_play.Recipes.ObtainIngredient("Crystal"), 960, 460);
		_play.Run("frames 2");

		var potion = Assert.Single(_play.World.GetChildren().OfType<PotionObject>());
		// The potion is expected at this fixed point, with its liquid shader colour set by the
		// brew.
		Assert.Equal(new Vector2(950, 350), potion.GlobalPosition);
		var liquid = (ShaderMaterial)potion.GetNode<Sprite2D>("Liquid").Material;
		Assert.Equal(new Color(0.9f, 0.1f, 0.15f), liquid.GetShaderParameter("color").Obj);
		potion.Rotation = 0.3f;
		_play.Run("frames 1");
		// The bottle_rotation parameter is expected to follow the node's rotation after a single
		// frame.
		Assert.Equal(0.3f, liquid.GetShaderParameter("bottle_rotation").Obj);
	}

	[Fact]
	public void BrewerCountsOnlyItemsInsideAndPoursAPotionWithoutARecipe()
	{
		var berry = _play.Place(_play.Recipes.ObtainIngredient("Berry"), 950, 450);
		_play.Run("frames 2");
		// Moving the Berry out after it was counted leaves only the Crystal inside, so no potion
		// is poured yet.
		berry.GlobalPosition = new Vector2(600, 500);
		_play.Place(_play.Recipes.ObtainIngredient("Crystal"), 950, 450);
		_play.Run("frames 2");
		Assert.Empty(_play.World.GetChildren().OfType<PotionObject>());

		_play.Place(_play.Recipes.ObtainIngredient("Herb"), 950, 450);
		var printed = Play.Output(() => _play.Run("frames 2"));

		// Crystal and Herb have no recipe here, yet a potion is expected without any printed
		// error.
		Assert.DoesNotContain("ERROR", printed);
		Assert.Single(_play.World.GetChildren().OfType<PotionObject>());
	}
}
