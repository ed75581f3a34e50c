/*
 * xUnit tests that start the plugin as the example program does, each with its own config text,
 * then check what it registered: the cloned raw, cooked and soup items, their icons and models,
 * the cooking conversion, the soup recipe and the troll's meat drop. Start writes the config,
 * captures the console across adding the plugin and loading the world, and returns that log.
 * World.Load replaces the managers, so one test may start several times. Static event handlers are
 * never cleared, so a test removes any handler it adds.
 */
using System;
using System.IO;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using ValdeNor.TrollMeat;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

public class TrollMeatModTests
{
    private const string RawPrefab = "Daldevan_TrollMeat_Raw";

    // As the start does it: the plugin added to a GameObject with this config file, then the world loaded.
    private static string Start(string config)
    {
        // The file name must be the plugin's GUID plus .cfg, since the BaseUnityPlugin stub reads
        // BepInEx/config under the current directory. Start("") leaves every setting at its
        // default.
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/pl.daldevan.trollmeat.cfg", config);
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        new GameObject("BepInEx_Manager").AddComponent<TrollMeatMod>();
        World.Load();
        Console.SetOut(console);
        return log.ToString();
    }

    private static ItemDrop.ItemData.SharedData Shared(string prefabName)
    {
        return PrefabManager.Instance.GetPrefab(prefabName).GetComponent<ItemDrop>().m_itemData.m_shared;
    }

    private static (int, int, float) MeatDrop()
    {
        CharacterDrop.Drop[] drops = CreatureManager.Instance.GetCreaturePrefab("Troll").GetComponent<CharacterDrop>().m_drops.ToArray();
        // The game's hide drop comes first and the plugin's meat is appended after it, so drops[1]
        // is the meat.
        Assert.Equal(new[] { "TrollHide", RawPrefab }, drops.Select(drop => drop.m_prefab.name));
        return (drops[1].m_amountMin, drops[1].m_amountMax, drops[1].m_chance);
    }

    [Fact]
    public void LoadFindsTheBundleNextToTheDllWithAllThreeModels()
    {
        Assert.Contains("Bundle: raw=True, cooked=True, soup=True", Start(""));
    }

    [Fact]
    public void RawAndCookedMeatAreClonedWithTheirOwnValues()
    {
        Start("");
        ItemDrop.ItemData.SharedData raw = Shared(RawPrefab);
        ItemDrop.ItemData.SharedData cooked = Shared("Daldevan_TrollMeat_Cooked");
        Assert.Equal(("Raw troll meat", ItemType.Material, 0f, 20), (raw.m_name, raw.m_itemType, raw.m_food, raw.m_maxStackSize));
        Assert.Equal(("Cooked troll meat", ItemType.Consumable, 30f, 20f, 1200f, 20),
            (cooked.m_name, cooked.m_itemType, cooked.m_food, cooked.m_foodStamina, cooked.m_foodBurnTime, cooked.m_maxStackSize));
        // The source keeps its own name, which shows the clone's item data was copied rather than
        // shared.
        Assert.Equal("$item_deer_meat", Shared("DeerMeat").m_name);
    }

    [Fact]
    public void EachItemGetsItsIconFromAssets()
    {
        Start("");
        Assert.Equal(new[] { "troll_meat_raw", "troll_meat_cooked", "troll_meat_soup" },
            ItemManager.Instance.Items.Select(item => item.ItemDrop.m_itemData.m_shared.m_icons.Single().name));
    }

    [Fact]
    public void ModelsReplaceTheRenderersUnderModelAndAttachOrKeepTheOldModel()
    {
        // Subscribed before Start adds the plugin, so it runs ahead of any handler that plugin
        // subscribes there and renames CarrotSoup's only part to mesh.
        Action renameSoupModel = () => PrefabManager.Instance.GetPrefab("CarrotSoup").transform.Cast<Transform>().Single().name = "mesh";
        PrefabManager.OnVanillaPrefabsAvailable += renameSoupModel;
        string log = Start("");
        PrefabManager.OnVanillaPrefabsAvailable -= renameSoupModel;
        foreach (Transform part in PrefabManager.Instance.GetPrefab(RawPrefab).transform)
        {
            MeshRenderer[] renderers = part.GetComponentsInChildren<MeshRenderer>(true);
            // A part's own renderer is found before its children's. The first one, the cloned one,
            // must be off, and the second must be on at scale 0.3, printed with two decimals by
            // the stub's ToString.
            Assert.Equal((false, true, "(0.30, 0.30, 0.30)"), (renderers[0].enabled, renderers[1].enabled, renderers[1].transform.localScale.ToString()));
        }
        Assert.Contains("Nie odnaleziono 'model' dla soup", log);
        Assert.Contains("  mesh", log);
        // With no part named model, the soup keeps the carrot soup's single renderer, still on.
        Assert.True(PrefabManager.Instance.GetPrefab("Daldevan_TrollMeat_Soup").transform.GetComponentsInChildren<MeshRenderer>(true).Single().enabled);
    }

    [Fact]
    public void RawMeatCooksOnTheCookingStationForTheConfiguredSecondsAtLeastOne()
    {
        Start("[Cooking]\nSeconds = 40\n");
        CookingConversionConfig conversion = ItemManager.Instance.ItemConversions.Single().Config;
        Assert.Equal((RawPrefab, "Daldevan_TrollMeat_Cooked", "piece_cookingstation", 40f),
            (conversion.FromItem, conversion.ToItem, conversion.Station, conversion.CookTime));
        // A configured 0 gives 1, the least cook time allowed.
        Start("[Cooking]\nSeconds = 0\n");
        Assert.Equal(1f, ItemManager.Instance.ItemConversions.Single().Config.CookTime);
    }

    [Fact]
    public void TrollDropsRawMeatOnceCreaturesLoadWithinTheConfiguredBounds()
    {
        // Load adds the Troll only after the prefab event, so this log line is checked from that
        // earlier point. The drop defaults are then 2 to 4 at chance 1.
        Assert.Contains("Brak prefabu Troll lub miesa", Start(""));
        Assert.Equal((2, 4, 1f), MeatDrop());
        // A minimum of 0 is raised to 1 and a chance of 1.5 is clamped to 1, while the maximum
        // stays at 4.
        Start("[Drop]\nMinimum = 0\nChance = 1.5\n");
        Assert.Equal((1, 4, 1f), MeatDrop());
        // A maximum of 3, below the minimum of 5, becomes 5, and a chance of -1 is clamped to 0.
        Start("[Drop]\nMinimum = 5\nMaximum = 3\nChance = -1\n");
        Assert.Equal((5, 5, 0f), MeatDrop());
    }

    [Fact]
    public void SoupIsClonedFromCarrotSoupAndMadeAtTheCauldron()
    {
        Start("");
        ItemDrop.ItemData.SharedData soup = Shared("Daldevan_TrollMeat_Soup");
        Assert.Equal(("Troll meat soup", ItemType.Consumable, 40f, 30f, 1500f, 10),
            (soup.m_name, soup.m_itemType, soup.m_food, soup.m_foodStamina, soup.m_foodBurnTime, soup.m_maxStackSize));
        RecipeConfig recipe = ItemManager.Instance.Recipes.Single().Recipe;
        Assert.Equal(("Daldevan_TrollMeat_Soup", 1, "piece_cauldron"), (recipe.Item, recipe.Amount, recipe.CraftingStation));
        Assert.Equal(new[] { "2 " + RawPrefab, "3 Carrot", "2 Dandelion", "1 Thistle" },
            recipe.Requirements.Select(requirement => requirement.Amount + " " + requirement.Item));
    }
}
