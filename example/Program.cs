// The start: BepInEx's part (the plugin added to a GameObject) and Valheim's (the world loaded), then what the plugin added.
using System;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using ValdeNor.TrollMeat;

// AddComponent runs the plugin's Awake at once, so whatever it hooks up is in place before the
// world loads.
new GameObject("BepInEx_Manager").AddComponent<TrollMeatMod>();
// Load swaps in new Jotunn managers and then raises the prefab event, then the creature event.
// Only handlers already subscribed, such as any the line above made, react to them.
World.Load();

foreach (CustomItem item in ItemManager.Instance.Items)
{
    ItemDrop.ItemData.SharedData data = item.ItemDrop.m_itemData.m_shared;
    Console.WriteLine(item.ItemPrefab.name + ": " + data.m_name + ", " + data.m_itemType + ", food " + data.m_food +
        ", stamina " + data.m_foodStamina + ", " + data.m_foodBurnTime + " s, stack " + data.m_maxStackSize +
        ", icon " + data.m_icons.FirstOrDefault()?.name);
    // Lists the renderers of the clone's parts, each part's own renderers before its children's,
    // and prints a disabled one as off.
    foreach (MeshRenderer renderer in item.ItemPrefab.transform.GetComponentsInChildren<MeshRenderer>(true))
    {
        Console.WriteLine("  " + renderer.transform.parent.name + "/" + renderer.name + ": " +
            (renderer.enabled ? "scale " + renderer.transform.localScale : "off"));
    }
}
// Single throws unless exactly one recipe was added, and likewise exactly one cooking conversion
// below.
RecipeConfig recipe = ItemManager.Instance.Recipes.Single().Recipe;
Console.WriteLine("Recipe: " + recipe.Amount + " " + recipe.Item + " at " + recipe.CraftingStation + " from " +
    string.Join(", ", recipe.Requirements.Select(requirement => requirement.Amount + " " + requirement.Item)));
CookingConversionConfig cooking = ItemManager.Instance.ItemConversions.Single().Config;
Console.WriteLine("Cooking: " + cooking.FromItem + " -> " + cooking.ToItem + " at " + cooking.Station + " in " + cooking.CookTime + " s");
foreach (CharacterDrop.Drop drop in CreatureManager.Instance.GetCreaturePrefab("Troll").GetComponent<CharacterDrop>().m_drops)
{
    Console.WriteLine("Troll drops " + drop.m_prefab.name + " x" + drop.m_amountMin + "-" + drop.m_amountMax + ", chance " + drop.m_chance);
}
