// Working replacement for the Jotunn modding library: the game's prefabs and creatures, and what mods add.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class RecipeConfig
    {
        public string Name;
        public string Item;
        public int Amount;
        public string CraftingStation;
        public int MinStationLevel;
        public readonly List<RequirementConfig> Requirements = new List<RequirementConfig>();

        /// <summary>
        /// amountPerLevel is ignored here; Jotunn keeps it as the requirement's amount per upgrade
        /// level.
        /// </summary>
        public void AddRequirement(string item, int amount, int amountPerLevel)
        {
            Requirements.Add(new RequirementConfig { Item = item, Amount = amount });
        }
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;
    }

    public class CookingConversionConfig
    {
        public string FromItem;
        public string ToItem;
        public string Station;
        public float CookTime;
    }

    public static class CookingStations
    {
        public const string CookingStation = "piece_cookingstation";
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public readonly GameObject ItemPrefab;
        public readonly ItemDrop ItemDrop;

        public CustomItem(string name, string basePrefabName)
        {
            ItemPrefab = UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab(basePrefabName), null, false);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
        }
    }

    public class CustomRecipe
    {
        public readonly RecipeConfig Recipe;

        public CustomRecipe(RecipeConfig recipe)
        {
            Recipe = recipe;
        }
    }

    public class CustomItemConversion
    {
        public readonly CookingConversionConfig Config;

        public CustomItemConversion(CookingConversionConfig config)
        {
            Config = config;
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        internal readonly List<GameObject> vanillaPrefabs = new List<GameObject>();

        public static PrefabManager Instance { get; internal set; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name)
        {
            CustomItem item = ItemManager.Instance.Items.FirstOrDefault(added => added.ItemPrefab.name == name);
            return item?.ItemPrefab ?? vanillaPrefabs.FirstOrDefault(prefab => prefab.name == name);
        }
    }

    public class CreatureManager
    {
        internal readonly List<GameObject> vanillaCreatures = new List<GameObject>();

        public static CreatureManager Instance { get; internal set; } = new CreatureManager();

        public static event Action OnVanillaCreaturesAvailable;

        internal static void RaiseVanillaCreaturesAvailable() => OnVanillaCreaturesAvailable?.Invoke();

        public GameObject GetCreaturePrefab(string name) => vanillaCreatures.FirstOrDefault(creature => creature.name == name);
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; internal set; } = new ItemManager();

        public readonly List<CustomItem> Items = new List<CustomItem>();
        public readonly List<CustomRecipe> Recipes = new List<CustomRecipe>();
        public readonly List<CustomItemConversion> ItemConversions = new List<CustomItemConversion>();

        public bool AddItem(CustomItem customItem)
        {
            if (Items.Any(added => added.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                return false;
            }
            Items.Add(customItem);
            return true;
        }

        public void AddRecipe(CustomRecipe customRecipe) => Recipes.Add(customRecipe);
        public void AddItemConversion(CustomItemConversion itemConversion) => ItemConversions.Add(itemConversion);
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static Sprite LoadSpriteFromFile(string spritePath)
        {
            // The file is only checked against PngSignature, and the sprite gets a name but no
            // image, where Jotunn loads the picture into a texture.
            bool isPng = File.ReadAllBytes(spritePath).Take(PngSignature.Length).SequenceEqual(PngSignature);
            return isPng ? new Sprite { name = Path.GetFileNameWithoutExtension(spritePath) } : null;
        }
    }
}
