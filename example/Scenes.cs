// Does the engine's part: what each scene (.tscn) of the game holds (node trees, exported values,
// signal connections), and the autoloads. The window is 1152x648 with World at the origin.
using Godot;

public static class Scenes
{
	/// <summary>
	/// Layer bits. An area notices a body only when the area's mask shares a bit with the body's
	/// layer, so the brewer's mask 4 matches an item's inner Body, while the other holders' mask 1
	/// matches the item itself.
	/// </summary>
	public const uint ItemLayer = 1;
	public const uint BubbleLayer = 2;
	public const uint BrewerLayer = 4;

	/// <summary>
	/// Must run before AddAutoloads: SceneManager's _Ready pushes MainMenu while SceneManager is
	/// being added, so that scene's builder has to be registered already.
	/// </summary>
	public static void Register()
	{
		PackedScene.Register("res://scene/MainMenu.tscn", () =>
		{
			var menu = Full(new MainMenu());
			// Each pressed signal calls the named method on the menu by reflection, private
			// methods included, so the string must match a MainMenu method exactly or an error is
			// printed on press.
			menu.AddChild(Button("Play", 500, 300, menu, "OnPlayButtonPressed"));
			menu.AddChild(Button("Credits", 500, 380, menu, "OnCreditsButtonPressed"));
			return menu;
		});
		PackedScene.Register("res://scene/Credits.tscn", () =>
		{
			var credits = Full(new Credits());
			credits.AddChild(Button("Back", 500, 500, credits, "OnBackButtonPressed"));
			return credits;
		});
		PackedScene.Register("res://scene/Pause.tscn", () =>
		{
			var pause = Full(new PauseMenu());
			pause.AddChild(Button("Resume", 500, 300, pause, "OnResumeButtonPressed"));
			return pause;
		});
		// Both end screens share one layout; each root type needs a method named
		// OnMenuButtonClicked for its Menu button.
		PackedScene.Register("res://scene/GameWin.tscn", () => EndScreen(new GameWin()));
		PackedScene.Register("res://scene/GameOver.tscn", () => EndScreen(new GameOver()));
		PackedScene.Register("res://scene/Game.tscn", BuildGame);
		PackedScene.Register("res://entity/customer/Customer.tscn", () =>
		{
			var customer = new Customer { Name = "Customer" };
			customer.AddChild(new Sprite2D { Name = "Sprite2D", Texture = GD.Load<Texture2D>("res://assets/customer.png") });
			return customer;
		});
		PackedScene.Register("res://entity/ticket/Ticket.tscn", () =>
		{
			// The outer and inner rects share the name TextureRect; GetNode takes the first child
			// with a matching name, so the path TextureRect/TextureRect reaches the inner 24x24
			// one.
			var ticket = new Ticket { Name = "Ticket", BackgroundTexturePath = "res://assets/ticket.png" };
			var background = new TextureRect { Name = "TextureRect", Size = new Vector2(40, 50) };
			background.AddChild(new TextureRect { Name = "TextureRect", Position = new Vector2(8, 10), Size = new Vector2(24, 24) });
			ticket.AddChild(background);
			return ticket;
		});
		PackedScene.Register("res://entity/draggable_object/DraggableObject.tscn", () =>
		{
			// The item sits on ItemLayer for areas masked with ItemLayer, and its child Body on
			// BrewerLayer is what the brewer notices; a mask of 0 means neither notices anything
			// itself.
			var item = new ItemObject { Name = "ItemObject", CollisionLayer = ItemLayer, CollisionMask = 0 };
			item.AddChild(new Sprite2D { Name = "Sprite2D" });
			item.AddChild(Circle(20));
			var body = new RigidBody2D { Name = "Body", CollisionLayer = BrewerLayer, CollisionMask = 0 };
			body.AddChild(Circle(20));
			item.AddChild(body);
			return item;
		});
		PackedScene.Register("res://entity/potion/PotionObject.tscn", () =>
		{
			var potion = new PotionObject { Name = "PotionObject", CollisionLayer = ItemLayer, CollisionMask = 0 };
			potion.AddChild(new Sprite2D { Name = "Sprite2D" });
			var liquid = new Sprite2D { Name = "Liquid", Material = new ShaderMaterial() };
			potion.AddChild(liquid);
			potion.AddChild(Circle(20));
			// Set finds the private field by reflection, as a scene file sets an exported value; a
			// name that doesn't match a PotionObject field only prints an error.
			potion.Set("_liquidSprite", liquid);
			return potion;
		});
	}

	/// <summary>Adds the autoloads to /root, in the project's order.</summary>
	public static void AddAutoloads(SceneTree tree)
	{
		// Each AddChild onto the live root runs that node's _EnterTree and _Ready at once, so
		// GameManager and RecipeManager are ready before SceneManager's _Ready pushes MainMenu.
		tree.Root.AddChild(new GameManager { Name = "GameManager" });
		tree.Root.AddChild(new RecipeManager { Name = "RecipeManager" });
		tree.Root.AddChild(new SceneManager { Name = "SceneManager" });
	}

	private static Node BuildGame()
	{
		var game = Full(new Game());
		var world = new Node2D { Name = "World" };
		game.AddChild(world);

		world.AddChild(Area(new IngredientHolder { Name = "Cauldron" }, 320, 450, 60, ItemLayer));
		world.AddChild(Area(new Counter { Name = "Counter" }, 700, 330, 50, ItemLayer));

		// The container shares the bubble's centre at (150, 450) and has a 40 px circle, so a 20
		// px item circle overlaps it while the centres are less than 40 + 20 = 60 px apart.
		var bubble = new BaseBubble { Name = "Bubble", Position = new Vector2(150, 450), CollisionLayer = BubbleLayer, CollisionMask = 0 };
		var bubbleSprite = new Sprite2D { Name = "Sprite", Texture = GD.Load<Texture2D>("res://assets/bubble.png") };
		bubble.AddChild(bubbleSprite);
		bubble.AddChild(Circle(40));
		bubble.AddChild(Area(new BubbleContainer { Name = "BubbleContainer" }, 0, 0, 40, ItemLayer));
		bubble.Set("_bubbleSprite", bubbleSprite);
		world.AddChild(bubble);

		world.AddChild(Station(new CrushBubble { Name = "CrushBubble" }, 500));
		world.AddChild(Station(new HeatBubble { Name = "HeatBubble" }, 650));
		world.AddChild(Station(new TimeBubble { Name = "TimeBubble" }, 800));

		var brewer = Area(new PotionBrewer { Name = "Brewer" }, 950, 450, 50, BrewerLayer);
		// The Output node's global position is (950, 350), 100 px above the brewer's centre.
		var output = new Node2D { Name = "Output", Position = new Vector2(0, -100) };
		brewer.AddChild(output);
		brewer.Set("_outputPosition", output);
		brewer.Set("_potionObjectScene", GD.Load<PackedScene>("res://entity/potion/PotionObject.tscn"));
		world.AddChild(brewer);

		var trash = Area(new TrashDetector { Name = "Trash" }, 1050, 580, 50, ItemLayer);
		var particles = new Godot.Collections.Array<GpuParticles2D>();
		for (int i = 1; i <= 2; i++)
		{
			// Local x is i * 20 - 30: -10 for Bubbles1 and 10 for Bubbles2, both 30 px above the
			// trash's centre.
			var bubbles = new GpuParticles2D { Name = "Bubbles" + i, Position = new Vector2(i * 20 - 30, -30), Modulate = Colors.WhiteSmoke };
			trash.AddChild(bubbles);
			particles.Add(bubbles);
		}
		trash.Set("_bubbleParticles", Variant.From(particles));
		trash.Connect("body_entered", new Callable(trash, "OnAreaEntered"));
		world.AddChild(trash);

		var hud = new Hud { Name = "Hud" };
		hud.AddChild(new ProgressBar { Name = "ProgressBar", Position = new Vector2(20, 610), Size = new Vector2(200, 20) });
		hud.AddChild(new Label { Name = "Time", Position = new Vector2(1000, 20), Size = new Vector2(100, 30) });
		hud.AddChild(Button("Pause", 1060, 60, hud, "OnPauseEvent"));
		game.AddChild(hud);

		var controller = new TabController { Name = "TabController", Position = new Vector2(900, 200), Size = new Vector2(190, 300), Visible = false };
		var tab = new ingredient_tab.IngredientTab { Name = "IngredientTab", Size = new Vector2(190, 300) };
		controller.AddChild(tab);
		var tabButton = new TabButton { Name = "TabButton", Position = new Vector2(1100, 250), Size = new Vector2(40, 80) };
		tabButton.Set("_controller", controller);
		tabButton.Connect("gui_input", new Callable(tabButton, "_isClicked"));
		game.AddChild(tabButton);
		game.AddChild(controller);
		game.Set("_ingredients", tab);
		return game;
	}

	private static Node2D Station(Node2D station, float x)
	{
		// Puts the station on the row y = 150 and gives it a child named BaseBubble, which holds a
		// BubbleContainer with a 40 px circle at the station's origin.
		station.Position = new Vector2(x, 150);
		var holder = new Node2D { Name = "BaseBubble" };
		holder.AddChild(Area(new BubbleContainer { Name = "BubbleContainer" }, 0, 0, 40, ItemLayer));
		station.AddChild(holder);
		return station;
	}

	private static Node EndScreen(Node2D screen)
	{
		screen.AddChild(new Label { Name = "Statistics", Position = new Vector2(450, 200), Size = new Vector2(250, 80) });
		screen.AddChild(Button("Menu", 500, 400, screen, "OnMenuButtonClicked"));
		return screen;
	}

	private static T Full<T>(T control) where T : Control
	{
		// Only Size is set; Position stays at (0, 0), so the control spans the whole 1152x648
		// window.
		control.Size = new Vector2(1152, 648);
		return control;
	}

	private static Button Button(string name, float x, float y, GodotObject target, string method)
	{
		// The text repeats the node name. At 150x50, the Play button at (500, 300) takes clicks
		// with x from 500 up to, but not including, 650, and y from 300 up to 350.
		var button = new Button { Name = name, Text = name, Position = new Vector2(x, y), Size = new Vector2(150, 50) };
		button.Connect("pressed", new Callable(target, method));
		return button;
	}

	private static T Area<T>(T area, float x, float y, float radius, uint mask) where T : Area2D
	{
		area.Position = new Vector2(x, y);
		// Layer 0 keeps areas out of every other area's mask test; the mask argument alone chooses
		// which body layers they notice.
		area.CollisionLayer = 0;
		area.CollisionMask = mask;
		area.AddChild(Circle(radius));
		return area;
	}

	private static CollisionShape2D Circle(float radius) =>
		new CollisionShape2D { Name = "CollisionShape2D", Shape = new CircleShape2D { Radius = radius } };
}
