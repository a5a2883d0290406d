/*
 * Drives the bubble tool and the bubble stations with scripted mouse input, then checks item
 * modifiers, colours and whether containers are busy. xUnit builds a new instance of the class for
 * each test, so each test starts from its own freshly constructed Play. Items reads the world's
 * draggable objects that are still valid and carry the ItemObject meta. DragBubble and Shakes are
 * script fragments that the tests join together.
 */
using System.Linq;
using Godot;
using Xunit;

public class BubbleTests
{
	/// <summary>
	/// Every test starts inside the game: MenuTests shows that a click at (510, 310) on the main
	/// menu replaces the menu with SceneManager/Game.
	/// </summary>
	private readonly Play _play = new Play().Run("click 510 310\nframes 1");

	private BaseBubble Bubble => _play.Node<BaseBubble>("SceneManager/Game/World/Bubble");

	/// <summary>
	/// Freed objects are skipped, so an item that has been replaced during a test, such as the
	/// berry at the station, is not counted next to the item that replaced it.
	/// </summary>
	private DraggableObject[] Items => _play.World.GetChildren().OfType<DraggableObject>()
		.Where(o => GodotObject.IsInstanceValid(o) && o.HasMeta("ItemObject")).ToArray();

	/// <summary>Takes hold of the bubble and drags it onto (300, 310).</summary>
	private const string DragBubble = "mouse 150 450\npress\nmouse 300 310\nframes 30";

	/// <summary>
	/// Each repetition moves the mouse 15 pixels to either side of the drag point at x 300, one
	/// frame at each side, so Shakes(15) makes 30 moves over 30 frames.
	/// </summary>
	private static string Shakes(int count) => string.Concat(Enumerable.Repeat("mouse 285 310\nframes 1\nmouse 315 310\nframes 1\n", count));

	[Fact]
	public void BubbleToolPullsAnItemAndCrushesItByShaking()
	{
		// The berry lies next to where DragBubble leaves the bubble, so the bubble takes it in and
		// its container turns busy.
		_play.Place(_play.Recipes.ObtainIngredient("Berry"), 300, 300);
		_play.Run(DragBubble);
		Assert.True(Bubble.GetNode<BubbleContainer>("BubbleContainer").GetBusy());

		// Fifteen shakes complete the interaction: the crushed item replaces the berry as the only
		// valid item and takes the colour 64bbf5.
		var printed = Play.Output(() => _play.Run(Shakes(15)));

		Assert.Contains("Shake interaction completed.", printed);
		var crushed = Assert.Single(Items);
		Assert.Equal(new[] { "Crushed" }, crushed.GetItem().Modifiers);
		Assert.Equal(new Color("64bbf5"), crushed.Modulate);
	}

	[Fact]
	public void RightClickWhileDraggingCyclesTypesAndHeatCompletesByClicks()
	{
		var container = Bubble.GetNode<BubbleContainer>("BubbleContainer");
		// One right click while dragging switches from the starting type to Heat, and the
		// container shows e74c3c.
		_play.Run(DragBubble + "\npress right\nframes 1");
		Assert.Equal(BubbleType.Heat, container.GetCurrentBubbleType());
		Assert.Equal(new Color("e74c3c"), container.Modulate);

		_play.Place(_play.Recipes.ObtainIngredient("Crystal"), 300, 300);
		// Five clicks on the spot where the crystal was placed complete the heating.
		_play.Run("frames 2\nclick 300 310\nclick 300 310\nclick 300 310\nclick 300 310\nclick 300 310\nframes 2");

		Assert.Equal(new[] { "Heated" }, Assert.Single(Items).GetItem().Modifiers);
		// From Heat, two right clicks reach Crush. The previous test shows two right clicks from
		// the start give Time, so the cycle runs Crush, Heat, Time, Crush.
		_play.Run("press\npress right\npress right\nframes 1");
		Assert.Equal(BubbleType.Crush, Bubble.CurrentType);
		Assert.Equal(new Color("2980b9"), container.Modulate);
	}

	[Fact]
	public void RightClickWhileBusyDropsTheItemAndCancelsTheWait()
	{
		// Two right clicks select Time before the berry is placed, so the bubble starts the wait
		// on it.
		_play.Run(DragBubble + "\npress right\npress right\nframes 1");
		var berry = _play.Place(_play.Recipes.ObtainIngredient("Berry"), 300, 300);
		_play.Run("frames 2");

		// A third right click while the bubble is busy drops the berry and cancels the wait. After
		// 4 seconds the berry is the same object with no modifiers, and the type is still Time.
		var printed = Play.Output(() => _play.Run("press right\nwait 4"));

		Assert.Contains("Item dropped.", printed);
		Assert.Contains("Task was canceled.", printed);
		Assert.Equal(BubbleType.Time, Bubble.CurrentType);
		Assert.Same(berry, Assert.Single(Items));
		Assert.Empty(berry.GetItem().Modifiers);
	}

	[Fact]
	public void ShakesWithoutAnItemDoNotCrushTheNextOne()
	{
		// Shaking an empty bubble must leave no crush pending: the berry taken in afterwards, with
		// the mouse held still for five frames, stays unmodified.
		_play.Run(DragBubble + "\n" + Shakes(15));
		_play.Place(_play.Recipes.ObtainIngredient("Berry"), 300, 300);
		_play.Run("mouse 300 310\nframes 5");

		Assert.Empty(Assert.Single(Items).GetItem().Modifiers);
	}

	[Fact]
	public void ItemPulledAfterADroppedTimeWaitKeepsTheBubbleBusyUntilItIsAged()
	{
		var container = Bubble.GetNode<BubbleContainer>("BubbleContainer");
		_play.Run(DragBubble + "\npress right\npress right\nframes 1");
		_play.Place(_play.Recipes.ObtainIngredient("Berry"), 300, 300);
		// The berry is dropped after one second of its Time wait. The crystal placed next is then
		// taken in and starts a wait of its own.
		_play.Run("wait 1\npress right\nframes 1");
		var crystal = _play.Place(_play.Recipes.ObtainIngredient("Crystal"), 300, 300);

		// At 2.5 seconds the crystal is still being aged and has not been replaced. One more
		// second, 3.5 in all, gives Aged and an idle container.
		_play.Run("wait 2.5");
		Assert.True(container.GetBusy());
		Assert.True(GodotObject.IsInstanceValid(crystal));
		_play.Run("wait 1");

		Assert.Equal(new[] { "Aged" }, Items.Single(i => i.GetItem().Name == "Crystal").GetItem().Modifiers);
		Assert.False(container.GetBusy());
	}

	[Fact]
	public void StationReplacesAnItemAfterThreeSecondsAndStaysBusyTwoMore()
	{
		var container = _play.Node<BubbleContainer>("SceneManager/Game/World/CrushBubble/BaseBubble/BubbleContainer");
		// A berry placed at (510, 150) on the crush station is replaced after 3.1 seconds by a
		// crushed item at (500, 150). The station stays busy until 2 more seconds have passed.
		var berry = _play.Place(_play.Recipes.ObtainIngredient("Berry"), 510, 150);

		_play.Run("wait 3.1");

		Assert.False(GodotObject.IsInstanceValid(berry));
		var crushed = Assert.Single(Items);
		Assert.Equal(new[] { "Crushed" }, crushed.GetItem().Modifiers);
		Assert.Equal(new Vector2(500, 150), crushed.GlobalPosition);
		Assert.True(container.GetBusy());
		_play.Run("wait 2");
		Assert.False(container.GetBusy());
	}

	[Fact]
	public void StationsJudgeItemsByTheirOwnType()
	{
		var crushed = _play.Recipes.ObtainIngredient("Berry");
		crushed.Modifiers.Add("Crushed");
		var heated = _play.Recipes.ObtainIngredient("Crystal");
		heated.Modifiers.Add("Heated");

		_play.Place(crushed, 650, 150);
		_play.Place(heated, 800, 150);
		// Each station keeps to its own modifier. The crushed berry at x 650 gains Heated and the
		// heated crystal at x 800 gains Aged. The crystal at x 500 already carries Crushed, so it
		// stays valid and unreplaced, and the crush station is not busy afterwards.
		var refused = _play.Place(_play.Recipes.ObtainIngredient("Crystal"), 500, 150);
		refused.GetItem().Modifiers.Add("Crushed");
		_play.Run("wait 3.1");

		Assert.Equal(new[] { "Crushed", "Heated" }, Items.Single(i => i.GetItem().Name == "Berry").GetItem().Modifiers);
		Assert.Equal(new[] { "Heated", "Aged" }, Items.Single(i => i.GetItem().Name == "Crystal" && i != refused).GetItem().Modifiers);
		Assert.True(GodotObject.IsInstanceValid(refused));
		Assert.False(_play.Node<BubbleContainer>("SceneManager/Game/World/CrushBubble/BaseBubble/BubbleContainer").GetBusy());
	}
}
