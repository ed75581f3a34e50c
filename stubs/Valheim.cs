// Stand-in for Valheim: ItemDrop, CharacterDrop, and World.Load, which hands the game's items, then creatures, to Jotunn.
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public enum ItemType
        {
            Material,
            Consumable
        }

        public class SharedData
        {
            public string m_name;
            public string m_description;
            public ItemType m_itemType;
            public float m_food;
            public float m_foodStamina;
            public float m_foodBurnTime;
            public int m_maxStackSize;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin;
        public int m_amountMax;
        public float m_chance;
        public bool m_onePerPlayer;
        public bool m_levelMultiplier;
    }
}

public static class World
{
    public static void Load()
    {
        PrefabManager.Instance = new PrefabManager();
        CreatureManager.Instance = new CreatureManager();
        ItemManager.Instance = new ItemManager();

        // Only three of the game's items exist here, and below only one creature.
        PrefabManager.Instance.vanillaPrefabs.AddRange(new[]
        {
            Item("DeerMeat", "$item_deer_meat", ItemType.Material, 0f, 0f, 0f, 20, true),
            Item("CookedDeerMeat", "$item_deer_meat_cooked", ItemType.Consumable, 35f, 12f, 1200f, 20, true),
            Item("CarrotSoup", "$item_carrotsoup", ItemType.Consumable, 15f, 45f, 1500f, 10, false)
        });
        PrefabManager.RaiseVanillaPrefabsAvailable();

        GameObject troll = new GameObject("Troll");
        CharacterDrop.Drop hide = new CharacterDrop.Drop { m_prefab = new GameObject("TrollHide"), m_amountMin = 5, m_amountMax = 5, m_chance = 1f };
        troll.AddComponent<CharacterDrop>().m_drops.Add(hide);
        CreatureManager.Instance.vanillaCreatures.Add(troll);
        CreatureManager.RaiseVanillaCreaturesAvailable();
    }

    private static GameObject Item(string prefabName, string name, ItemType type, float food, float stamina, float burnTime, int stack, bool hasAttach)
    {
        GameObject prefab = new GameObject(prefabName);
        ItemDrop.ItemData.SharedData shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = name;
        shared.m_itemType = type;
        shared.m_food = food;
        shared.m_foodStamina = stamina;
        shared.m_foodBurnTime = burnTime;
        shared.m_maxStackSize = stack;
        foreach (string partName in hasAttach ? new[] { "model", "attach" } : new[] { "model" })
        {
            GameObject part = new GameObject(partName);
            part.AddComponent<MeshRenderer>();
            part.transform.SetParent(prefab.transform);
        }
        return prefab;
    }
}
