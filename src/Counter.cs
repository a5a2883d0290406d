/*
 * Keeps the set of bodies inside this area whose "potion" metadata is the boolean true, and hands
 * that set to GameManager after each such body enters or leaves.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class Counter : Area2D
{
	/// <summary>
	/// A set, so a body reported as entering twice is counted once.
	/// </summary>
	private HashSet<Node2D> _potionObjectsInside = new HashSet<Node2D>();

	public int PotionCount => _potionObjectsInside.Count;

	public override void _Ready()
	{
		// Connect signals
		BodyEntered += OnBodyEntered;
		BodyExited += OnBodyExited;
	}

	private void OnBodyEntered(Node2D body)
	{
		if (HasPotionMetadata(body))
		{
			_potionObjectsInside.Add(body);
			GD.Print("Potion object entered. Count: " + PotionCount);
			GameManager.Instance.SetCounter(_potionObjectsInside);
		}
	}

	private void OnBodyExited(Node2D body)
	{
		if (HasPotionMetadata(body))
		{
			_potionObjectsInside.Remove(body);
			GD.Print("Potion object exited. Count: " + PotionCount);
			GameManager.Instance.SetCounter(_potionObjectsInside);
		}
	}

	private bool HasPotionMetadata(Node2D node)
	{
		if (node.HasMeta("potion"))
		{
			var metaValue = node.GetMeta("potion");
			// Metadata that is present but false, or not a boolean at all, does not count as a
			// potion.
			if (metaValue.VariantType == Variant.Type.Bool && (bool)metaValue)
			{
				return true;
			}
		}
		return false;
	}
}
