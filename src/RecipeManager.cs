using Godot;
using Godot.Collections;

public partial class RecipeManager : Node
{
	private static RecipeManager _instance;
	public static RecipeManager Instance => _instance;
	
	private Array<Recipe> recipes = new Array<Recipe>();
	private Array<Ingredient> ingredients = new Array<Ingredient>();
	private Array<Potion> potions = new Array<Potion>();
	
	public override void _EnterTree()
	{
		// A second manager frees itself and leaves Instance on the first.
		if(_instance != null)
		{
			QueueFree();
			return;
		}
		_instance = this;
	}
	
	public override void _Ready()
	{
		// Load all recipes 
		var recipeDir = "data/recipes";
		var files = System.IO.Directory.GetFiles(recipeDir, "*.tres");
		foreach (var file in files)
		{
			Recipe resource = (Recipe)ResourceLoader.Load(file);
			recipes.Add(resource);
		}
		
		// Load all ingredients
		var ingredientDir = "data/ingredients";
		files = System.IO.Directory.GetFiles(ingredientDir, "*.tres");
		foreach (var file in files)
		{
			Ingredient resource = (Ingredient)ResourceLoader.Load(file);
			ingredients.Add(resource);
		}
		
		// Load all potions
		var potionDir = "data/potions";
		files = System.IO.Directory.GetFiles(potionDir, "*.tres");
		foreach (var file in files)
		{
			Potion resource = (Potion)ResourceLoader.Load(file);
			potions.Add(resource);
		}
	}
	
	public Ingredient ObtainIngredient(string name)
	{
		foreach(Ingredient resource in ingredients)
		{
			if(resource.Name == name)
			{
				// A clone is returned so callers can change Modifiers without touching the loaded
				// definition.
				return resource.Clone();
			}
		}
		return null;
	}
	
	public Potion ObtainPotion(string name)
	{
		foreach(Potion resource in potions)
		{
			if(resource.Name == name)
			{
				return resource.Clone();
			}
		}
		return null;
	}
	
	public Dictionary<string, Array<string>> CanonicalizeIngredients(Dictionary<string, Array<string>> ingredientsDict)
	{
		if(ingredientsDict == null)
			return new Dictionary<string, Array<string>>();

		var canon = new Dictionary<string, Array<string>>();
		foreach(var kvp in ingredientsDict)
		{
			// Create a copy and sort it.
			var sortedArray = new Array<string>(kvp.Value);
			sortedArray.Sort();  // Array.Sort() returns void.
			canon[kvp.Key] = sortedArray;
		}
		return canon;
	}
	
	/// <summary>
	/// Keys must match exactly, while each modifier list is compared without regard to order.
	/// Duplicates count, so ["A","A"] does not equal ["A"].
	/// </summary>
	public bool IngredientCompare(Dictionary<string, Array<string>> d1, Dictionary<string, Array<string>> d2)
	{
		var c1 = CanonicalizeIngredients(d1);
		var c2 = CanonicalizeIngredients(d2);

		// Compare the number of keys.
		if(c1.Count != c2.Count)
			return false;

		// Compare each key and its sorted array.
		foreach(var key in c1.Keys)
		{
			if(!c2.ContainsKey(key))
				return false;
			var arr1 = c1[key];
			var arr2 = c2[key];
			if(arr1.Count != arr2.Count)
				return false;
			for(int i = 0; i < arr1.Count; i++)
			{
				if(arr1[i] != arr2[i])
					return false;
			}
		}
		return true;
	}
	
	public Item GetRecipeResult(Dictionary<string, Array<string>> givenIngredients, string action)
	{
		foreach(Recipe recipe in recipes)
		{
			// The first recipe in load order that matches wins, and that order is whatever file
			// order Directory.GetFiles returns. A recipe whose Type is neither "ingredient" nor
			// "potion" is passed over and the search goes on.
			if(IngredientCompare(recipe.Ingredients, givenIngredients) && recipe.Action == action)
			{
				if(recipe.Type == "ingredient")
				{
					return ObtainIngredient(recipe.Name);
				}
				else if(recipe.Type == "potion")
				{
					return ObtainPotion(recipe.Name);
				}
			}
		}
		
		return null;
	}
	
	public Item Mix(params Item[] items)
	{
		var keyIngredients = new Dictionary<string, Array<string>>();
		foreach(Item item in items)
		{
			// Items are keyed by Name, so a later item with the same name overwrites an earlier
			// one. Mixing two Berries therefore looks up the same key as one Berry.
			keyIngredients[item.Name] = item.Modifiers;
		}
		GD.Print(keyIngredients);
		
		var result = GetRecipeResult(keyIngredients, "mix");
		if(result == null)
		{
			// If no recipe is found, use the first item as the base,
			// concatenate all modifiers, and remove any that match the first item's modifier.
			Item baseItem = items[0];
			// For example, ["Sweet"] and ["Crushed"] on a base whose Modifier is "Sweet" give
			// ["Crushed"].
			Array<string> combinedModifiers = new Array<string>();
			foreach (Item item in items)
			{
				combinedModifiers += item.Modifiers;
			}
			// Array.Remove drops only the first match, so a duplicate of the base modifier stays
			// in the list.
			if (combinedModifiers.Contains(baseItem.Modifier))
			{
				combinedModifiers.Remove(baseItem.Modifier);
			}
			
			if (baseItem is Ingredient)
				return new Ingredient(baseItem.Name, "", combinedModifiers, baseItem.Sprite);
			else
				return new Potion("Potion of " + baseItem.Name, "", combinedModifiers, baseItem.Sprite);
		}
		else
		{
			return result;
		}
	}
	
	public Item Crush(params Item[] items)
	{
		// Modifiers is not copied, so adding "Crushed" changes the first item's own list. Its
		// recipe key then already carries the modifier, and the item returned when no recipe
		// matches is that same altered item.
		items[0].Modifiers.Add("Crushed");
		
		var keyIngredients = new Dictionary<string, Array<string>>();
		foreach(Item item in items)
		{
			keyIngredients[item.Name] = item.Modifiers;
		}
		GD.Print(keyIngredients);
		
		var result = GetRecipeResult(keyIngredients, "crush");
		if(result == null)
		{
			return items[0];
		}
		else
		{
			return result;
		}
	}
	
	public Item Fuse(params Item[] items)
	{
		// The cast throws if the first item is a Potion, so Fuse accepts only an ingredient as its
		// first item.
		var fusedItem = (Ingredient)items[0];
		
		var keyIngredients = new Dictionary<string, Array<string>>();
		foreach(Item item in items)
		{
			keyIngredients[item.Name] = item.Modifiers;
		}
		
		var result = GetRecipeResult(keyIngredients, "fuse");
		if (result == null)
		{
			// If no recipe is found, use the first item as the base,
			// concatenate all modifiers, and remove any that match the first item's modifier.
			Item baseItem = items[0];
			Array<string> combinedModifiers = new Array<string>();
			foreach (Item item in items)
			{
				combinedModifiers += item.Modifiers;
			}
			if (combinedModifiers.Contains(baseItem.Modifier))
			{
				combinedModifiers.Remove(baseItem.Modifier);
			}
			return new Ingredient(baseItem.Name, "", combinedModifiers, baseItem.Sprite);
		}
		else
		{
			return result;
		}
	}
	
	public Item Time(params Item[] items)
	{
		// This changes the first item's own Modifiers in place, so "Aged" stays on it whether or
		// not a recipe matches.
		items[0].Modifiers.Add("Aged");
		
		var keyIngredients = new Dictionary<string, Array<string>>();
		foreach(Item item in items)
		{
			keyIngredients[item.Name] = item.Modifiers;
		}
		
		var result = GetRecipeResult(keyIngredients, "time");
		if(result == null)
		{
			return items[0];
		}
		else
		{
			return result;
		}
	}
	
	public Item Heat(params Item[] items)
	{
		// This changes the first item's own Modifiers in place, so "Heated" stays on it whether or
		// not a recipe matches.
		items[0].Modifiers.Add("Heated");
		
		var keyIngredients = new Dictionary<string, Array<string>>();
		foreach(Item item in items)
		{
			keyIngredients[item.Name] = item.Modifiers;
		}
		
		var result = GetRecipeResult(keyIngredients, "heat");
		if(result == null)
		{
			return items[0];
		}
		else
		{
			return result;
		}
	}
	
	public void Test()
	{
		// Obtain ingredients from RecipeManager
		var berry = ObtainIngredient("Berry");
		var crystal = ObtainIngredient("Crystal");

		// Print berry and crystal
		GD.Print(berry.Name, berry.Modifiers, crystal.Name, crystal.Modifiers);

		// Mix berry and crystal
		GD.Print("\nAfter mixing (fuse action):");
		
		var mixedIngredient = Mix(berry, crystal);
		GD.Print(mixedIngredient.Name, mixedIngredient.Modifiers);

		// Mix again (testing the same recipe)
		GD.Print("\nAfter mixing (mix action):");
		mixedIngredient = Mix(mixedIngredient);
		GD.Print(mixedIngredient.Name, mixedIngredient.Modifiers);
	}
	
	public DraggableObject CreateItemObject(Item item)
	{
		var objScene = (PackedScene)ResourceLoader.Load("res://entity/draggable_object/DraggableObject.tscn");
		var potionScene = (PackedScene)ResourceLoader.Load("res://entity/potion/PotionObject.tscn");
		
		DraggableObject obj;

		if(item is Ingredient)
		{
			// Instantiate and return the DraggableObject.
			obj = (DraggableObject)objScene.Instantiate();
			obj.UpdateSprite(item.Sprite);
			
			// Metadata for WorkbenchManger to check whether the dropped object is an item/object or not
			obj.SetMeta("ingredient", true);
			obj.SetItem(item);
			obj.SetMeta("ItemObject", true);
		}
		else if(item is Potion)
		{
			// Instantiate and return the potionScene.
			obj = (DraggableObject)potionScene.Instantiate();
			// Potions always get this fixed sprite and ignore item.Sprite.
			obj.UpdateSprite("res://assets/samplePotion.png");
			
			// Metadata for WorkbenchManger to check whether the dropped object is an item/object or not
			obj.SetMeta("potion", true);
			obj.SetItem(item);
			obj.SetMeta("ItemObject", true);
		}
		else
		{
			GD.PrintErr(item, " bro");
			return null;
		}
		
		// Set name
		obj.Name = item.Name;
		return obj;
	}
	
	/// <summary>
	/// Unlike ObtainRandomPotion, this returns the stored definition itself, so any change a caller
	/// makes reaches every later lookup of that ingredient.
	/// </summary>
	public Ingredient GetRandomIngredient()
	{
		if(ingredients.Count == 0)
			return null;
		var rng = new RandomNumberGenerator();
		rng.Randomize();
		// RandiRange includes both ends, so Count - 1 is the highest valid index.
		int index = rng.RandiRange(0, ingredients.Count - 1);
		return ingredients[index];
	}

	public Potion ObtainRandomPotion()
	{
		if(potions.Count == 0)
			return null;
		var rng = new RandomNumberGenerator();
		rng.Randomize();
		int index = rng.RandiRange(0, potions.Count - 1);
		// Clone the chosen potion.
		return potions[index].Clone();
	}
	
	// Compare two items for equality based on their Name and canonical Modifiers.
	public bool ItemCompare(Item item1, Item item2)
	{
		// Both null is considered equal.
		if(item1 == null && item2 == null)
			return true;
		// One null and one not => not equal.
		if(item1 == null || item2 == null)
			return false;
		
		// Compare Name property.
		if(item1.Name != item2.Name)
			return false;
		
		var mods1 = CanonicalizeArray(item1.Modifiers);
		var mods2 = CanonicalizeArray(item2.Modifiers);
		
		// Compare count and each element in the sorted arrays.
		if(mods1.Count != mods2.Count)
			return false;
		for(int i = 0; i < mods1.Count; i++)
		{
			if(mods1[i] != mods2[i])
				return false;
		}
		return true;
	}

	// Helper: creates a canonicalized (sorted) copy of an array of strings.
	private Array<string> CanonicalizeArray(Array<string> array)
	{
		if(array == null)
			return new Array<string>();
		// Make a copy and sort it.
		var sortedArray = new Array<string>(array);
		sortedArray.Sort();  // Array.Sort() returns void and sorts the array.
		return sortedArray;
	}
	
	/// <summary>
	/// These return the live collections, so anything a caller adds or removes changes what
	/// matching and lookup see.
	/// </summary>
	public Array<Recipe> GetRecipes()
	{
		return recipes;
	}
	
	public Array<Ingredient> GetIngredients()
	{
		return ingredients;
	}
	
	public Array<Potion> GetPotions()
	{
		return potions;
	}
}
