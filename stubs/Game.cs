// Stand-in for the game's own assembly, which can't be had here: the player, the networked scene
// with ownership, the fishing float and fish, biome, water level, global keys and spawn data, in
// the global namespace as the game has them. Only the members that SmoothFishing and its host
// call, with the field names that SmoothFishing reads by reflection. Not the game's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
}

public class Player : Character
{
    public static Player m_localPlayer;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;

    /// <summary>Removes a networked object from the world; only its owner may.</summary>
    public void Destroy(GameObject go)
    {
        ZNetView nv = go.GetComponent<ZNetView>();
        if (nv != null && nv.IsValid() && !nv.IsOwner()) return;
        UnityEngine.Object.Destroy(go);
    }
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    /// <summary>Entering the scene, the object gets a new ZDO owned by this client.</summary>
    private void Awake() => m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.m_owner == ZDO.LocalUid;
    public void ClaimOwnership() => m_zdo.m_owner = ZDO.LocalUid;
    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    /// <summary>This client's id; any other owner is another player.</summary>
    public const long LocalUid = 1;
    public long m_owner = LocalUid;
    private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();

    public string GetString(string name, string defaultValue = "")
    {
        return m_strings.TryGetValue(name, out string value) ? value : defaultValue;
    }

    public void Set(string name, string value) => m_strings[name] = value;
}

public class FishingFloat : MonoBehaviour
{
    private static readonly List<FishingFloat> s_all = new List<FishingFloat>();
    public float m_range = 10f;
    private Fish m_catch;

    private void Awake() => s_all.Add(this);
    private void OnDestroy() => s_all.Remove(this);

    public static List<FishingFloat> GetAllInstances() => s_all;
    public Fish GetCatch() => m_catch;

    /// <summary>A fish bites: it becomes the float's catch and is hooked on it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Catch(Fish fish, Character owner)
    {
        m_catch = fish;
        fish.m_fishingFloat = this;
    }
}

public class Fish : MonoBehaviour
{
    [Serializable]
    public class BaitSetting
    {
        public ItemDrop m_bait;
        public float m_chance;
    }

    public List<BaitSetting> m_baits = new List<BaitSetting>();
    internal FishingFloat m_fishingFloat;

    /// <summary>Hooked while the float that caught it exists.</summary>
    public bool IsHooked() => m_fishingFloat != null;
}

public class ItemDrop : MonoBehaviour
{
}

public class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Ocean = 4,
    }

    /// <summary>Host side: the biome of the world.</summary>
    public static Biome s_biome = Biome.Meadows;

    public static Biome FindBiome(Vector3 point) => s_biome;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake() => instance = this;

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
    public void SetGlobalKey(string name) => m_globalKeys.Add(name);
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public Heightmap.Biome m_biome;
        public string m_requiredGlobalKey = "";
        public float m_minOceanDepth;
        public float m_maxOceanDepth;
    }

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();
}

public class SpawnSystemList
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}
