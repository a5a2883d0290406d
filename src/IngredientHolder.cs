/*
 * Collects the draggable objects overlapping this area and turns them into a recipe result on a
 * left click, or discards them on a right click. Entry and exit signals maintain a set of
 * overlapping DraggableObject bodies. Mixing gathers each body's Item, passes the array to
 * RecipeManager.Mix and spawns any result as a sibling of this node. It then frees all tracked
 * objects, even when no recipe matched.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class IngredientHolder : Area2D
{
    /// <summary>
    /// Holds only DraggableObject bodies, and because it is a set, repeated entry signals for one
    /// body add it once.
    /// </summary>
    private HashSet<Node2D> _objectsInside = new HashSet<Node2D>();

    public int ObjectCount => _objectsInside.Count;


    public override void _Ready()
    {
        // Connect signals
        BodyEntered += OnBodyEntered;
        BodyExited += OnBodyExited;
        InputEvent += OnInput;
    }

    private void OnBodyEntered(Node2D body)
    {
        if (body is DraggableObject) // Ensure it's a valid drag object
        {
            _objectsInside.Add(body);
            GD.Print("Drag object entered. Count: " + ObjectCount);
        }
    }

    private void OnBodyExited(Node2D body)
    {
        if (body is DraggableObject)
        {
            _objectsInside.Remove(body);
            GD.Print("Drag object exited. Count: " + ObjectCount);
        }
    }

    /// <summary>
    /// Ingredients follow HashSet enumeration order, which is not guaranteed to match the order in
    /// which the bodies entered.
    /// </summary>
    public void MixIngredients()
    {
        var ingredientsToMix = new List<Item>();

        foreach (var obj in _objectsInside)
        {
            // Try to cast the node to DraggableObject
            if (obj is DraggableObject draggableObject)
            {
                // Ensure the DraggableObject has an associated Item
                if (draggableObject.GetItem() != null)
                {
                    ingredientsToMix.Add(draggableObject.GetItem());
                }
                else
                {
                    GD.Print("DraggableObject found without an Item field.");
                }
            }
        }

        // With no usable items nothing is cleared, so objects that lack an Item stay in the
        // holder.
        if (ingredientsToMix.Count > 0)
        {
            GD.Print("Mixing ingredients: " + ingredientsToMix.Count);
            var mixResult = RecipeManager.Instance.Mix(ingredientsToMix.ToArray());

            if (mixResult != null)
            {
                GD.Print("Mixing Result: " + mixResult.Name);
                SpawnResultItem(mixResult);
            }
            else
            {
                GD.Print("No recipe found for these ingredients.");
            }

            // Runs whether or not a recipe matched, so a failed mix still consumes the
            // ingredients.
            ClearIngredients();
        }
        else
        {
            GD.Print("No ingredients to mix.");
        }
    }


    /// <summary>
    /// Objects are only queued for deletion, so the set can be enumerated safely before it is
    /// emptied. Exit signals that arrive later for these bodies find nothing to remove.
    /// </summary>
    public void ClearIngredients()
    {
        foreach (var obj in _objectsInside)
        {
            if (obj is DraggableObject draggableObject)
            {
            draggableObject.QueueFree(); // Remove from the scene
            }
        }

        _objectsInside.Clear();
        GD.Print("Ingredients cleared. Count: " + ObjectCount);
    }

    private void SpawnResultItem(Item resultItem)
    {
        // Create the DraggableObject using the factory method


        DraggableObject draggableObject = RecipeManager.Instance.CreateItemObject(resultItem);
        
        if (draggableObject != null)
        {
            // An Ingredient result is placed at (320, 10) and anything else at (30, 250), set as
            // global coordinates before the node joins the tree.
            if(draggableObject.GetItem() is Ingredient){
                // Set its position somewhere visible (e.g., near the center of the cauldron)
                draggableObject.GlobalPosition = new Vector2(320, 10); // Offset position

            }else{
                draggableObject.GlobalPosition = new Vector2(30, 250); // Offset position

            }
            

            // Add it to the scene tree
            GetParent().AddChild(draggableObject);
            GD.Print("Spawned result item: " + resultItem.Name);
        }
        else
        {
            GD.PrintErr("Failed to create DraggableObject for result item: " + resultItem.Name);
        }
    }




    /// <summary>
    /// Only presses on this area's shapes act. Releases and other buttons are ignored.
    /// </summary>
    private void OnInput(Node viewport, InputEvent @event, long shapeIdx)
    {
        if (@event is InputEventMouseButton mouseEvent)
        {
            if (mouseEvent.Pressed)
            {
                if (mouseEvent.ButtonIndex == MouseButton.Left) // Left-click
                {
                    GD.Print("IngredientHolder left-clicked! Mixing Ingredients.");
                    MixIngredients();
                }
                else if (mouseEvent.ButtonIndex == MouseButton.Right) // Right-click
                {
                    GD.Print("IngredientHolder right-clicked! Clearing Ingredients.");
                    ClearIngredients();
                }
            }
        }
    }
}
