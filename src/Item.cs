/*
 * Godot resource base for items, exporting name, description, sprite, modifier text and a modifier
 * list, each with an empty default.
 */
using Godot;
using System;

public partial class Item : Resource {
	[Export]
	public virtual string Name {get;set;} = "";

	[Export]
	public virtual string Description {get;set;} = "";

	[Export]
	public virtual string Sprite {get;set;} = "";

	[Export]
	public virtual string Modifier {get;set;} = "";

	[Export]
	public virtual Godot.Collections.Array<string> Modifiers {get;set;} = new Godot.Collections.Array<string>() {};
}
