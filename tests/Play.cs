using System;
using System.IO;
using System.Reflection;
using Godot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The one test helper: builds the game's tree with the example's scenes and autoloads, and plays
/// the example's commands into it.
/// </summary>
public class Play
{
	public Play()
	{
		var root = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "data")))
			root = Path.GetDirectoryName(root);
		Directory.SetCurrentDirectory(root);
		foreach (var manager in new[] { typeof(GameManager), typeof(RecipeManager), typeof(SceneManager) })
			manager.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		GD.Seed(1);
		Scenes.Register();
		Tree = new SceneTree();
		Scenes.AddAutoloads(Tree);
	}

	public SceneTree Tree { get; }

	public RecipeManager Recipes => RecipeManager.Instance;

	/// <summary>Runs example commands, one per line.</summary>
	public Play Run(string commands)
	{
		foreach (var line in commands.Split('\n'))
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0)
				Program.Run(Tree, words);
		}
		return this;
	}

	public T Node<T>(string path) where T : class => Tree.Root.GetNode<T>(path);

	public Node2D World => Node<Node2D>("SceneManager/Game/World");

	/// <summary>Puts a new object for the item into World at a point, as the game spawns results.</summary>
	public DraggableObject Place(Item item, float x, float y)
	{
		var obj = Recipes.CreateItemObject(item);
		obj.GlobalPosition = new Vector2(x, y);
		World.AddChild(obj);
		return obj;
	}

	/// <summary>What the game prints while the action runs.</summary>
	public static string Output(Action action)
	{
		var printed = new StringWriter();
		var stdout = Console.Out;
		Console.SetOut(printed);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(stdout);
		}
		return printed.ToString();
	}
}
