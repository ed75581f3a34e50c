/*
 * Adds troll meat to the game through Jotunn: a raw meat dropped by trolls, a cooked form made on
 * the cooking station, and a soup crafted at a cauldron. Awake reads the config and loads
 * replacement models from an asset bundle, then waits for Jotunn events. RegisterItems clones
 * vanilla meat items, swaps in the new models and icons, adds the cooking conversion, and then
 * calls AddTrollDrop and RegisterSoup. Boolean flags make each registration step a no-op once it
 * has succeeded, and both event handlers unsubscribe themselves after success. The bundle and icon
 * lookups share FindModFile.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace ValdeNor.TrollMeat

{
[BepInPlugin(ModGuid, ModName, ModVersion)]
[BepInDependency(Jotunn.Main.ModGuid)]
public class TrollMeatMod : BaseUnityPlugin
{
    public const string ModGuid = "pl.daldevan.trollmeat";
    public const string ModName = "Daldevan - Troll Meat";
    public const string ModVersion = "1.2.1";

    private const string RawPrefab = "Daldevan_TrollMeat_Raw";
    private const string CookedPrefab = "Daldevan_TrollMeat_Cooked";
    private const string SoupPrefab = "Daldevan_TrollMeat_Soup";


    /// <summary>
    /// Set only after both the soup item and its recipe are added, so a later call cannot add
    /// either of them twice.
    /// </summary>
    private bool soupRegistered;

    private bool itemsRegistered;
    private bool trollDropRegistered;
    /// <summary>
    /// Filled by LoadVisuals in Awake. Each visual stays null if the bundle or that asset is
    /// missing, and InstallVisuals then keeps the cloned vanilla model.
    /// </summary>
    private AssetBundle modelBundle;
    private GameObject rawVisual;
    private GameObject cookedVisual;
    private GameObject soupVisual;
    /// <summary>
    /// These entries are read when registration runs, not at bind time, and their values are
    /// clamped where they are used.
    /// </summary>
    private ConfigEntry<int> minDrop;
    private ConfigEntry<int> maxDrop;
    private ConfigEntry<float> dropChance;
    private ConfigEntry<float> cookSeconds;

    private void Awake()
    {
        minDrop = Config.Bind("Drop", "Minimum", 2, "Minimalna ilosc miesa z trolla.");
        maxDrop = Config.Bind("Drop", "Maximum", 4, "Maksymalna ilosc miesa z trolla.");
        dropChance = Config.Bind("Drop", "Chance", 1f, "Szansa na drop od 0 do 1.");
        cookSeconds = Config.Bind("Cooking", "Seconds", 25f, "Czas pieczenia w sekundach.");
        // Must run before the subscriptions below because RegisterItems reads the visual fields.
        LoadVisuals();
        
        PrefabManager.OnVanillaPrefabsAvailable += RegisterItems;
        // Either handler may fire first. AddTrollDrop returns early until the raw meat prefab
        // exists, and RegisterItems calls it again once it does.
        CreatureManager.OnVanillaCreaturesAvailable += AddTrollDrop;
        Logger.LogInfo("Troll Meat: plugin zaladowany; czekam na prefaby gry.");
    }

    private void RegisterSoup()
    {
        if (soupRegistered) return;

        try
        {
            // Clones the vanilla soup prefab, so only the shared data overridden below differs
            // from it.
            CustomItem soup = new CustomItem(SoupPrefab, "CarrotSoup");
            ItemDrop.ItemData.SharedData soupData = soup.ItemDrop.m_itemData.m_shared;

            soupData.m_name = "Troll meat soup";
            soupData.m_description = "Dense trol soup, providing +40Hp, +30 stamina for 25 minutes.";
            soupData.m_itemType = ItemDrop.ItemData.ItemType.Consumable;

            soupData.m_food = 40f;
            soupData.m_foodStamina = 30f;
            soupData.m_foodBurnTime = 1500; // 25 minut

            soupData.m_maxStackSize = 10;

            SetIcon(soupData, "troll_meat_soup.png");
            InstallVisuals(soup.ItemPrefab, soupVisual, "soup");

            // A rejection is caught below and logged, and soupRegistered stays false.
            if (!ItemManager.Instance.AddItem(soup))
            {
                throw new Exception("Nie udało się zarejestrować zupki.");
            }

            RecipeConfig soupRecipe = new RecipeConfig
            {
                Name = "Recipe_Daldevan_TrollMeat_Soup",
                Item = SoupPrefab,
                Amount = 1,

                // Trzeba postawić kocioł.
                CraftingStation = "piece_cauldron",

                MinStationLevel = 1
            };

            // This requirement depends on the raw item already being registered, which is why
            // RegisterSoup is called only from RegisterItems after that item is added. The third
            // argument, per-level amount, is 0 throughout.
            soupRecipe.AddRequirement(RawPrefab, 2, 0);
            soupRecipe.AddRequirement("Carrot", 3, 0);

            soupRecipe.AddRequirement("Dandelion", 2, 0);

            soupRecipe.AddRequirement("Thistle", 1, 0);

            ItemManager.Instance.AddRecipe(new CustomRecipe(soupRecipe));

            soupRegistered = true;
            Logger.LogInfo("Zupka z trolla i przepis zarejestrowane!");
        }
        catch (Exception ex)
        {
            Logger.LogError("Błąd rejestracji zupki: " + ex);
        }
    }


    private void RegisterItems()
    {
        if (itemsRegistered) return;

        try
        {
            // Cloned from vanilla deer meat, so the prefab keeps that item's components and only
            // the shared data and visuals change.
            var raw = new CustomItem(RawPrefab, "DeerMeat");
            ConfigureRawMeat(raw);
            InstallVisuals(raw.ItemPrefab, rawVisual, "raw");

            if (!ItemManager.Instance.AddItem(raw)) throw new Exception("Jotunn odrzucil surowe mieso.");

            var cooked = new CustomItem(CookedPrefab, "CookedDeerMeat");
            ConfigureCookedMeat(cooked);
            InstallVisuals(cooked.ItemPrefab, cookedVisual, "cooked");

            if (!ItemManager.Instance.AddItem(cooked)) throw new Exception("Jotunn odrzucil pieczone mieso.");

            // The cook time has a floor of one second. A configured 0 or -5 becomes 1, and the
            // default 25 stays 25.
            ItemManager.Instance.AddItemConversion(new CustomItemConversion(new CookingConversionConfig
            {
                FromItem = RawPrefab,
                ToItem = CookedPrefab,
                Station = CookingStations.CookingStation,
                CookTime = Mathf.Max(1f, cookSeconds.Value)
            }));

            itemsRegistered = true;
            // Unsubscribes only after every step above succeeded. A thrown exception leaves the
            // flag false and the handler attached.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterItems;
            Logger.LogInfo("Troll Meat: zarejestrowano surowe/pieczone mieso i przepis na drewniany rozno.");
            // Covers the case where the creature event fired before the raw prefab existed and
            // AddTrollDrop bailed out then.
            AddTrollDrop();
            RegisterSoup();
        }
        catch (Exception ex)
        {
            Logger.LogError("Troll Meat: blad rejestracji przedmiotow: " + ex);
        }
    }

    private void LoadVisuals()
    {

        var bundlePath = FindModFile("trollmeatassets");

        if (string.IsNullOrEmpty(bundlePath))
        {
            Logger.LogWarning("Could not find trollmeatassets.");
        }
        else
        {
            try
            {
                // LoadFromFile returns null on failure instead of throwing, so both outcomes are
                // handled.
                modelBundle = AssetBundle.LoadFromFile(bundlePath);

                if (modelBundle == null)
                {
                    Logger.LogError("AssetBundle could not be loaded: " + bundlePath);
                }
                else
                {
                    // Each asset may be missing independently. The log line below shows which ones
                    // loaded.
                    rawVisual = modelBundle.LoadAsset<GameObject>("TrollMeatRawVisual");
                    cookedVisual = modelBundle.LoadAsset<GameObject>("TrollMeatCookedVisual");
                    soupVisual = modelBundle.LoadAsset<GameObject>("TrollMeatSoupVisual");

                    Logger.LogInfo("Bundle loaded from: " + bundlePath);
                    Logger.LogInfo("Bundle: raw=" + (rawVisual != null) +
                                ", cooked=" + (cookedVisual != null) +
                                ", soup=" + (soupVisual != null));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error loading models: " + ex);
            }
        }
    }


    private void InstallVisuals(GameObject itemPrefab, GameObject visual, string label)
    {
        if (visual == null)
        {
            Logger.LogWarning("Brak nowego modelu " + label + "; zostawiam stary.");
            return;
        }

        // Targets the world model first. When no "model" child exists but the root itself has a
        // MeshRenderer, the root is used instead.
        Transform rootModel = FindChildRecursive(itemPrefab.transform, "model");

        if (rootModel != null)
        {
            ReplaceRenderersIn(rootModel, visual, label + " / swiat");
        }
        else if (itemPrefab.GetComponent<MeshRenderer>() != null)
        {
            ReplaceRenderersIn(itemPrefab.transform, visual, label + " / swiat (root)");
        }
        else
        {
            Logger.LogWarning("Nie odnaleziono 'model' dla " + label + ". Wypisuje hierarchie; nie zmieniam starego modelu.");
            // Leaves the prefab unchanged and dumps its hierarchy so the right child name can be
            // found in the log.
            PrintHierarchy(itemPrefab.transform, "");
        }

        // A second copy goes under "attach", the child used when the item is shown on the cooking
        // spit. It is skipped when "attach" is the same transform as the world model, so no double
        // copy appears there.
        Transform attachedBone = FindChildRecursive(itemPrefab.transform, "attach");

        if (attachedBone != null)
        {
            if (attachedBone != rootModel)
            {
                ReplaceRenderersIn(attachedBone, visual, label + " / rozen");
            }
        }
        else
        {
            Logger.LogWarning("Brak 'attach' dla " + label + ": sprawdz pieczenie na drewnianym roznie.");
        }
    }

    private void ReplaceRenderersIn(Transform destination, GameObject visual, string label)
    {
        // Passing true also collects renderers on inactive children, so hidden variants get
        // disabled too.
        MeshRenderer[] oldMeshes =
            destination.GetComponentsInChildren<MeshRenderer>(true);

        foreach (MeshRenderer oldMesh in oldMeshes)
        {
            // Renderers are only disabled, not destroyed, so the rest of each object stays on the
            // prefab.
            oldMesh.enabled = false;
        }

        SkinnedMeshRenderer[] oldSkins =
            destination.GetComponentsInChildren<SkinnedMeshRenderer>(true);

        foreach (SkinnedMeshRenderer oldSkin in oldSkins)
        {
            oldSkin.enabled = false;
        }

        // Passing false keeps the visual's transform relative to the destination, so the resets
        // below place it at the parent's origin.
        GameObject newModel = UnityEngine.Object.Instantiate(
            visual,
            destination,
            false
        );

        newModel.name = "DaldevanTrollMeat_Visual";

        newModel.transform.localPosition = Vector3.zero;
        newModel.transform.localRotation = Quaternion.identity;

        // Example: under a parent with lossy scale 2, the model ends up at global scale 0.6. The
        // log below prints these values for checking.
        float meatScale = 0.30f;

        newModel.transform.localScale = Vector3.one * meatScale;

        Logger.LogInfo(
            "Model: " + label +
            " | Skala lokalna: " + newModel.transform.localScale +
            " | Skala globalna: " + newModel.transform.lossyScale +
            " | Skala rodzica: " + destination.lossyScale
        );
    }

    /// <summary>
    /// Depth-first pre-order search with case-insensitive names. The root itself is never matched,
    /// and the first hit in child order wins.
    /// </summary>
    private Transform FindChildRecursive(Transform root, string name)
    {
        foreach (Transform child in root)
        {
            if (string.Equals(child.name, name, StringComparison.OrdinalIgnoreCase)) return child;
            Transform found = FindChildRecursive(child, name);
            if (found != null) return found;
        }
        return null;
    }

    private void PrintHierarchy(Transform root, string prefix)
    {
        Logger.LogInfo(prefix + root.name);
        foreach (Transform child in root)
        {
            PrintHierarchy(child, prefix + "  ");
        }
    }

    private void ConfigureRawMeat(CustomItem raw)
    {
        ItemDrop.ItemData.SharedData d = raw.ItemDrop.m_itemData.m_shared;
        d.m_name = "Raw troll meat";
        d.m_description = "Needs to be cooked. So you can eat it.";
        d.m_itemType = ItemDrop.ItemData.ItemType.Material;
        // Zeroed so that no food values carry over from the cloned item.
        d.m_food = 0f;
        d.m_foodStamina = 0f;
        d.m_maxStackSize = 20;
        SetIcon(d, "troll_meat_raw.png");
    }

    private void ConfigureCookedMeat(CustomItem cooked)
    {
        ItemDrop.ItemData.SharedData d = cooked.ItemDrop.m_itemData.m_shared;
        d.m_name = "Cooked troll meat";
        d.m_description = "Yummy and strong!";
        d.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
        d.m_food = 30f;
        d.m_foodStamina = 20f;
        // The value is in seconds, the same unit as the soup's 1500 for 25 minutes, so this is 20
        // minutes.
        d.m_foodBurnTime = 1200;
        d.m_maxStackSize = 20;
        SetIcon(d, "troll_meat_cooked.png");
    }

    private void SetIcon(ItemDrop.ItemData.SharedData data, string fileName)
    {
        string path = FindModFile(fileName);
        if (string.IsNullOrEmpty(path))
        {
            Logger.LogWarning("Could not find icon: " + fileName);
            return;
        }
        Sprite sprite = AssetUtils.LoadSpriteFromFile(path);
        if (sprite != null)
        {
            // Replaces the whole icon array with a single sprite, dropping any variants from the
            // cloned item.
            data.m_icons = new Sprite[] { sprite };
            Logger.LogInfo("Loaded icon: " + path);
        }
        else
        {
            Logger.LogWarning("Failed to load icon: " + path);
        }
    }

    private string FindModFile(string fileName)
    {
        string assemblyDir = Path.GetDirectoryName(
            typeof(TrollMeatMod).Assembly.Location
        );

        if (string.IsNullOrEmpty(assemblyDir))
            return null;

        // Sprawdza folder dll, Assets/ wzgledem dll i kilka folderow wyzej.
        string currentDir = assemblyDir;

        // Checks the DLL folder and up to three parents, each directly and in an Assets subfolder.
        // For a DLL in plugins/TrollMeat, that covers plugins/TrollMeat, plugins and the two
        // levels above.
        for (int i = 0; i < 4; i++)
        {
            if (string.IsNullOrEmpty(currentDir))
                break;

            string directPath = Path.Combine(currentDir, fileName);

            if (File.Exists(directPath))
                return directPath;

            string assetsPath = Path.Combine(currentDir, "Assets", fileName);

            if (File.Exists(assetsPath))
                return assetsPath;

            DirectoryInfo parent = Directory.GetParent(currentDir);

            if (parent == null)
                break;

            currentDir = parent.FullName;
        }

        try
        {
            // Fallback recursive search below the DLL folder only. The API does not define the
            // order of results, so with duplicates it is not fixed which file is taken. An access
            // error is logged and null is returned.
            string[] matches = Directory.GetFiles(
                assemblyDir,
                fileName,
                SearchOption.AllDirectories
            );

            if (matches.Length > 0)
                return matches[0];
        }
        catch (Exception ex)
        {
            Logger.LogWarning("File search failed for " + fileName + ": " + ex.Message);
        }

        return null;
    }

    private void AddTrollDrop()
    {
        if (trollDropRegistered) return;
        try
        {
            GameObject troll = CreatureManager.Instance.GetCreaturePrefab("Troll");
            GameObject meatPrefab = PrefabManager.Instance.GetPrefab(RawPrefab);
            // The flag is not set here, so the next event or the call from RegisterItems retries.
            if (troll == null || meatPrefab == null)
            {
                Logger.LogWarning("Brak prefabu Troll lub miesa; ponowie przy nastepnym wywolaniu.");
                return;
            }
            CharacterDrop drop = troll.GetComponent<CharacterDrop>();
            if (drop == null) throw new Exception("Troll nie ma CharacterDrop.");
            // Matches by reference or by prefab name, so the drop is not added twice even if a
            // differing instance with the same name is already listed.
            bool exists = drop.m_drops.Exists(delegate(CharacterDrop.Drop item)
            {
                return item.m_prefab == meatPrefab || (item.m_prefab != null && item.m_prefab.name == RawPrefab);
            });
            if (!exists)
            {
                // The minimum is raised to 1 and the maximum to at least the minimum. Config 0 and
                // -1 gives 1..1, and the defaults 2 and 4 stay 2..4. A chance of 1.5 is clamped to
                // 1.
                int min = Mathf.Max(1, minDrop.Value);
                int max = Mathf.Max(min, maxDrop.Value);
                drop.m_drops.Add(new CharacterDrop.Drop
                {
                    m_prefab = meatPrefab,
                    m_amountMin = min,
                    m_amountMax = max,
                    m_chance = Mathf.Clamp01(dropChance.Value),
                    m_levelMultiplier = false,
                    m_onePerPlayer = false
                });
            }
            // Also set when the drop was already present, which counts as done.
            trollDropRegistered = true;
            CreatureManager.OnVanillaCreaturesAvailable -= AddTrollDrop;
            Logger.LogInfo("Troll Meat: drop trolla zarejestrowany.");
        }
        catch (Exception ex)
        {
            Logger.LogError("Troll Meat: blad dodania dropu trolla: " + ex);
        }
    }
}
}
