/*
 * Runs the game clock forward to bring in customers, puts potions straight onto the counter at
 * (700, 330), and checks serving, leaving, the win screen and the game-over screen.
 * GameManager.Instance holds health, the served and left counts, day, time and state. Tests read
 * these values before and after a step. After wait 10 the tests index one customer, and after wait
 * 20 two customers.
 */
using System.Linq;
using Godot;
using Xunit;

public class CustomerTests
{
	private readonly Play _play = new Play().Run("click 510 310\nframes 1");

	private Customer[] Customers => _play.World.GetChildren().OfType<Customer>().Where(GodotObject.IsInstanceValid).ToArray();

	private DraggableObject PutOnCounter(string potion) => _play.Place(_play.Recipes.ObtainPotion(potion), 700, 330);

	[Fact]
	public void MatchingPotionOnTheCounterServesTheCustomer()
	{
		_play.Run("wait 10");
		var customer = Customers[0];
		// The ticket shows the sprite of the wanted item: the texture path of its inner
		// TextureRect equals DesiredItem.Sprite.
		Assert.Equal(customer.DesiredItem.Sprite, customer.GetNode<TextureRect>("Ticket/TextureRect/TextureRect").Texture.ResourcePath);
		double health = GameManager.Instance.Health;

		var potion = PutOnCounter(customer.DesiredItem.Name);
		// Two frames after a matching potion lands on the counter, the customer is served: the
		// served count is 1, health rises, and both the potion and the customer are freed.
		_play.Run("frames 2");

		Assert.Equal(1, GameManager.Instance.CustomersServed);
		Assert.True(GameManager.Instance.Health > health);
		Assert.False(GodotObject.IsInstanceValid(potion));
		Assert.False(GodotObject.IsInstanceValid(customer));
	}

	[Fact]
	public void ServingASecondCustomerKeepsTheFirstInTheQueue()
	{
		_play.Run("wait 20");
		var first = Customers[0];
		// The wishes are overwritten so that the second customer gets served first. The first
		// customer is then served by the next potion, and the customer now listed first holds
		// position 0.
		first.DesiredItem = _play.Recipes.ObtainPotion("Healing Potion");
		Customers[1].DesiredItem = _play.Recipes.ObtainPotion("Mana Potion");

		PutOnCounter("Mana Potion");
		_play.Run("frames 2");
		PutOnCounter("Healing Potion");
		_play.Run("frames 2");

		Assert.Equal(2, GameManager.Instance.CustomersServed);
		Assert.False(GodotObject.IsInstanceValid(first));
		Assert.Equal(0, Customers[0].QueuePosition);
	}

	[Fact]
	public void CustomerOutOfPatienceLeavesAndCostsHealth()
	{
		_play.Run("wait 10");
		var customer = Customers[0];
		double health = GameManager.Instance.Health;

		customer.Patience = 0;
		// With patience at 0, the customer leaves within one frame, counts as left and costs at
		// least 0.05 health.
		_play.Run("frames 1");

		Assert.Equal(1, GameManager.Instance.CustomersLeft);
		Assert.True(GameManager.Instance.Health <= health - 0.05);
		Assert.False(GodotObject.IsInstanceValid(customer));
	}

	[Fact]
	public void CounterCountsOnlyATruePotionMeta()
	{
		var counter = _play.Node<Counter>("SceneManager/Game/World/Counter");
		PutOnCounter("Mana Potion");
		// Only the real potion counts. An item whose potion meta is the int 1 or the bool false is
		// not counted, so the counter needs the bool true.
		_play.Place(_play.Recipes.ObtainIngredient("Berry"), 700, 330).SetMeta("potion", 1);
		_play.Place(_play.Recipes.ObtainIngredient("Crystal"), 700, 330).SetMeta("potion", false);

		_play.Run("frames 1");

		Assert.Equal(1, counter.PotionCount);
	}

	[Fact]
	public void EndOfDayShowsTheWinScreenAndItsButtonReturnsToTheGame()
	{
		// At the 20 seconds per game hour seen in MenuTests, 241 seconds run just past 12 hours
		// after 07:00 AM. By then the win screen is showing.
		_play.Run("wait 241");

		var statistics = _play.Node<Label>("SceneManager/GameWin/Statistics");
		Assert.StartsWith("Days: 2\nCustomers Served: 0\nCustomers Left: 0", statistics.Text);
		// Five seconds later the next day is set up: the state is PAUSE, time is 0, day is 2 and
		// difficulty is 0.011. The click at (510, 410) then closes the screen and resumes.
		_play.Run("wait 5");
		Assert.Equal("PAUSE", GameManager.Instance.State);
		Assert.Equal(0, GameManager.Instance.Time);
		Assert.Equal(2, GameManager.Instance.Day);
		Assert.Equal(0.011, GameManager.Instance.Difficulty, 6);
		_play.Run("click 510 410\nframes 2");
		Assert.Null(_play.Tree.Root.GetNode("SceneManager/GameWin"));
		Assert.Equal("RUNNING", GameManager.Instance.State);
		Assert.NotNull(_play.Node<Game>("SceneManager/Game"));
	}

	[Fact]
	public void NoHealthLeftShowsGameOverAndItsButtonResetsToTheMenu()
	{
		GameManager.Instance.Reset();
		GameManager.Instance.Resumes();
		// Reset and Resumes restart the run. Each frame sets every customer's patience to 0, so
		// customers keep leaving until the GameOver screen appears or 300 frames pass.
		for (int i = 0; i < 300 && _play.Tree.Root.GetNode("SceneManager/GameOver") == null; i++)
		{
			_play.Run("frames 1");
			foreach (var customer in Customers)
				customer.Patience = 0;
		}

		Assert.Contains("Customers Left: 20", _play.Node<Label>("SceneManager/GameOver/Statistics").Text);
		// The game-over button at (510, 410) leads to the main menu, with health back at 100 and
		// day back at 1. From there, Play starts a game again.
		_play.Run("click 510 410\nframes 1");
		Assert.NotNull(_play.Node<MainMenu>("SceneManager/MainMenu"));
		Assert.Equal(100, GameManager.Instance.Health);
		Assert.Equal(1, GameManager.Instance.Day);
		_play.Run("click 510 310\nframes 1");
		Assert.NotNull(_play.Node<Game>("SceneManager/Game"));
	}
}
