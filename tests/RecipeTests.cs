/*
 * Checks the recipe rules of a freshly loaded RecipeManager: key comparison, mixing with and
 * without a recipe, processing steps, fusing, item comparison and random picks. xUnit builds a new
 * class instance for each test, so each test takes the manager from its own Play, whose
 * constructor clears the manager singletons and reseeds the generator before the autoloads are
 * added.
 */
using System.Linq;
using Godot;
using Godot.Collections;
using Xunit;

public class RecipeTests
{
	private readonly RecipeManager _recipes = new Play().Recipes;

	/// <summary>
	/// Builds a one-entry key, an ingredient name mapped to its modifier list, in the form
	/// IngredientCompare takes.
	/// </summary>
	private static Dictionary<string, Array<string>> Key(string name, params string[] modifiers) =>
		new Dictionary<string, Array<string>> { { name, new Array<string>(modifiers) } };

	[Fact]
	public void MixingFreshBerryAndCrystalGivesTheRecipePotion()
	{
		var result = _recipes.Mix(_recipes.ObtainIngredient("Berry"), _recipes.ObtainIngredient("Crystal"));

		var potion = Assert.IsType<Potion>(result);
		Assert.Equal("Healing Potion", potion.Name);
		Assert.Empty(potion.Modifiers);
	}

	[Fact]
	public void IngredientCompareIgnoresOrderButCountsDuplicates()
	{
		// Modifier order is ignored, but a doubled Crushed must not match a single one, and
		// different names never match.
		Assert.True(_recipes.IngredientCompare(Key("Berry", "Crushed", "Heated"), Key("Berry", "Heated", "Crushed")));
		Assert.False(_recipes.IngredientCompare(Key("Berry", "Crushed", "Crushed"), Key("Berry", "Crushed")));
		Assert.False(_recipes.IngredientCompare(Key("Berry"), Key("Crystal")));
	}

	[Fact]
	public void MixWithoutRecipeKeepsTheBaseKindAndDropsItsModifierOnce()
	{
		// The list holds Sweet twice and the Modifier is Sweet, so the expected result ["Sweet",
		// "Crushed"] drops exactly one copy of the ingredient's own modifier and appends the other
		// item's.
		var sweet = new Ingredient("Berry", "", new Array<string> { "Sweet", "Sweet" }, "res://assets/berry.png") { Modifier = "Sweet" };
		var crushed = new Ingredient("Herb", "", new Array<string> { "Crushed" }, "res://assets/herb.png");

		var ingredient = _recipes.Mix(sweet, crushed);
		// A potion with no matching recipe is expected to stay a potion named "Potion of Tonic",
		// keeping Aged and gaining Crushed.
		var potion = _recipes.Mix(new Potion("Tonic", "", new Array<string> { "Aged" }, "res://assets/samplePotion.png"), crushed);

		Assert.IsType<Ingredient>(ingredient);
		Assert.Equal("Berry", ingredient.Name);
		Assert.Equal(new[] { "Sweet", "Crushed" }, ingredient.Modifiers);
		Assert.IsType<Potion>(potion);
		Assert.Equal("Potion of Tonic", potion.Name);
		Assert.Equal(new[] { "Aged", "Crushed" }, potion.Modifiers);
	}

	[Fact]
	public void ProcessingAddsItsModifierBeforeTheLookup()
	{
		var berry = _recipes.ObtainIngredient("Berry");

		// Time on a plain Berry is expected to produce an Ingredient named Herb.
		var aged = _recipes.Time(_recipes.ObtainIngredient("Berry"));
		var crushed = _recipes.Crush(berry);
		var heated = _recipes.Heat(_recipes.ObtainIngredient("Crystal"));

		Assert.Equal("Herb", Assert.IsType<Ingredient>(aged).Name);
		// Crush returns the same object, so berry itself now carries Crushed; the mixes below use
		// fresh ingredients where an unprocessed one is needed.
		Assert.Same(berry, crushed);
		Assert.Equal(new[] { "Crushed" }, crushed.Modifiers);
		// A heated Crystal or a crushed Berry changes the lookup away from the Healing Potion that
		// the fresh pair gives.
		Assert.Equal("Swift Potion", _recipes.Mix(_recipes.ObtainIngredient("Berry"), heated).Name);
		Assert.Equal("Mana Potion", _recipes.Mix(crushed, _recipes.ObtainIngredient("Crystal")).Name);
	}

	[Fact]
	public void ItemCompareMatchesNameAndModifiersInAnyOrder()
	{
		var a = new Potion("Mana Potion", "", new Array<string> { "Heated", "Aged" }, "");
		var b = new Potion("Mana Potion", "", new Array<string> { "Aged", "Heated" }, "");

		Assert.True(_recipes.ItemCompare(a, b));
		// Two nulls count as equal, while null against an item does not.
		Assert.True(_recipes.ItemCompare(null, null));
		Assert.False(_recipes.ItemCompare(a, null));
		// A loaded Mana Potion is expected not to match a, so modifiers count as well as the name.
		Assert.False(_recipes.ItemCompare(a, _recipes.ObtainPotion("Mana Potion")));
		Assert.False(_recipes.ItemCompare(_recipes.ObtainPotion("Healing Potion"), _recipes.ObtainPotion("Mana Potion")));
	}

	[Fact]
	public void FuseUsesItsRecipeOrCombinesAndRefusesAPotionFirst()
	{
		// Adds a one-ingredient fuse recipe, Berry giving Herb, for this test's manager only.
		_recipes.GetRecipes().Add(new Recipe { Name = "Herb", Type = "ingredient", Action = "fuse", Ingredients = Key("Berry") });

		var herb = _recipes.Fuse(_recipes.ObtainIngredient("Berry"));
		// No recipe takes Crystal with a heated Berry, so the expected result is a Crystal
		// carrying the Berry's Heated modifier.
		var fused = _recipes.Fuse(_recipes.ObtainIngredient("Crystal"), _recipes.Heat(_recipes.ObtainIngredient("Berry")));

		Assert.Equal("Herb", herb.Name);
		Assert.Equal("Crystal", Assert.IsType<Ingredient>(fused).Name);
		Assert.Equal(new[] { "Heated" }, fused.Modifiers);
		Assert.Throws<System.InvalidCastException>(() => _recipes.Fuse(_recipes.ObtainPotion("Mana Potion")));
	}

	[Fact]
	public void RandomPicksComeFromTheLoadedData()
	{
		var potion = _recipes.ObtainRandomPotion();

		Assert.Contains(potion.Name, _recipes.GetPotions().Select(p => p.Name));
		// The random potion shares a loaded name but is not itself in the list, while the random
		// ingredient is expected to be a list element.
		Assert.DoesNotContain(potion, _recipes.GetPotions());
		Assert.Contains(_recipes.GetRandomIngredient(), _recipes.GetIngredients());
	}

	[Fact]
	public void TestMixesTwiceIntoTheFallbackPotion()
	{
		var printed = Play.Output(_recipes.Test);

		// Test prints each mix result as name followed by modifiers; the second mix puts a potion
		// through the no-recipe path, giving the "Potion of" name.
		Assert.Contains("\nHealing Potion[]", printed);
		Assert.Contains("Potion of Healing Potion[]", printed);
	}
}
