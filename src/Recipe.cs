/*
 * Recipe item that adds an exported type, an action string and a dictionary from string keys to
 * string arrays for its ingredients, beside the base item fields.
 */
using Godot;
using System;

public partial class Recipe : Item {
	[Export]
	public override string Name { get; set; } = "";

	[Export]
	public override string Description { get; set; } = "";

	[Export]
	public override string Sprite { get; set; } = "";

	[Export]
	public override string Modifier { get; set; } = "";

	[Export]
	public override Godot.Collections.Array<string> Modifiers {get;set;} = new Godot.Collections.Array<string>() {};

	[Export]
	public string Type { get; set; } = "";

	[Export]
	public Godot.Collections.Dictionary<string, Godot.Collections.Array<string>> Ingredients {get;set;} = new Godot.Collections.Dictionary<string, Godot.Collections.Array<string>>() {};

    [Export]
    public string Action {get;set;} = "";

    public Recipe() {}
    
    /// <summary>
    /// Copies only name, type, ingredients and action, leaving the rest at defaults; both recipes
    /// share one Ingredients dictionary.
    /// </summary>
    public Recipe Clone() => new Recipe {Name = Name, Type = Type, Ingredients = Ingredients, Action = Action};
}
