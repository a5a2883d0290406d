using Godot;
using System;

public partial class Ingredient : Item
{
	[Export]
	public override string Name { get; set; } = "";

	[Export]
	public override string Modifier { get; set; } = "";

	[Export]
	public override string Description { get; set; } = "";

	[Export]
	public override string Sprite { get; set; } = "";

	[Export]
	public override Godot.Collections.Array<string> Modifiers {get;set;} = new Godot.Collections.Array<string>() {};

	public Ingredient() : base() {}

    /// <summary>
    /// Stores the passed modifiers array itself, so the caller and this ingredient share one list.
    /// </summary>
    public Ingredient(string name, string description, Godot.Collections.Array<string> modifiers, string sprite) {
		Name = name;
		Description = description;
		Modifiers = modifiers;
        Sprite = sprite;
    }

    /// <summary>
    /// The copy takes name, modifier, description, sprite and a new array of the same modifiers,
    /// so list edits on either object stay separate.
    /// </summary>
    public Ingredient Clone() => new Ingredient {Name = Name, Modifier = Modifier, Description = Description, Sprite = Sprite, Modifiers = new Godot.Collections.Array<string>(Modifiers)};
}
