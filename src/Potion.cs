/*
 * Potion item that re-exports the base item fields and adds a liquid color, red by default; it can
 * be made empty, from four values, or by Clone.
 */
using Godot;
using System;

public partial class Potion : Item {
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
    public Color LiquidColor = Colors.Red;

    public Potion() {}

    /// <summary>
    /// Modifier stays empty and LiquidColor stays red here.
    /// </summary>
    public Potion(string name, string description, Godot.Collections.Array<string> modifiers, string sprite) {
        Name = name;
        Description = description;
        // The given array is kept as is, so later edits to it also change this potion's list.
        Modifiers = modifiers;
        Sprite = sprite;
    }
    
    /// <summary>
    /// The copy carries every field; Modifiers is a new array, so list edits on either object stay
    /// separate.
    /// </summary>
    public Potion Clone() => new Potion() {Name = Name, Description = Description, Sprite = Sprite, Modifier = Modifier, Modifiers = new Godot.Collections.Array<string>(Modifiers), LiquidColor = LiquidColor};
}
