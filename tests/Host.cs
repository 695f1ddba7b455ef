using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmoothFishing.Tests
{
    /// <summary>
    /// Lays out a fresh world as the host does (water at 30 m over ground 5 m below, the biome
    /// Meadows, the local player, ZNetScene, a SpawnSystem with one list) and starts the plugin in it. Console
    /// output, the log and the stand-in's speaker included, goes to Output.
    /// </summary>
    internal sealed class Host
    {
        internal const string ConfigPath = "BepInEx/config/smoothfishing.cfg";
        internal readonly StringWriter Output = new StringWriter();
        internal readonly ZNetScene Scene;
        internal readonly SpawnSystemList Spawns = new SpawnSystemList();

        internal Host()
        {
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) UnityEngine.Object.Destroy(go);
            FishPicker.Reset();
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.Delete(ConfigPath);
            Console.SetOut(Output);
            Physics.Ground = (x, z) => 25f;
            Heightmap.s_biome = Heightmap.Biome.Meadows;
            new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            Scene = new GameObject("ZNetScene").AddComponent<ZNetScene>();
            new GameObject("SpawnSystem").AddComponent<SpawnSystem>().m_spawnLists.Add(Spawns);
        }

        /// <summary>A fish prefab taking one bait, in ZNetScene's prefabs and the spawn list.</summary>
        internal SpawnSystem.SpawnData AddFish(string name, string bait, float chance = 1f)
        {
            GameObject prefab = new GameObject(name, true);
            prefab.AddComponent<ZNetView>();
            ItemDrop drop = new GameObject(bait, true).AddComponent<ItemDrop>();
            prefab.AddComponent<Fish>().m_baits.Add(new Fish.BaitSetting { m_bait = drop, m_chance = chance });
            Scene.m_prefabs.Add(prefab);
            SpawnSystem.SpawnData data = new SpawnSystem.SpawnData { m_prefab = prefab, m_biome = Heightmap.Biome.Meadows };
            Spawns.m_spawners.Add(data);
            return data;
        }

        /// <summary>Writes the settings file when given, then adds the plugin as BepInEx does.</summary>
        internal static void Start(string config = null)
        {
            if (config != null) File.WriteAllText(ConfigPath, config);
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>A float owned by this client at the surface above the origin, with the bait in its ZDO.</summary>
        internal static FishingFloat Cast(string bait)
        {
            GameObject go = new GameObject("FishingFloat");
            go.transform.position = new Vector3(0f, 30f, 0f);
            go.AddComponent<ZNetView>().GetZDO().Set("bait", bait);
            return go.AddComponent<FishingFloat>();
        }

        internal static void Frames(float seconds, Action eachFrame = null)
        {
            for (float t = 0f; t < seconds; t += 0.1f)
            {
                Time.Frame(0.1f);
                eachFrame?.Invoke();
            }
        }

        internal static Fish[] LiveFish() => UnityEngine.Object.FindObjectsOfType<Fish>();
    }
}
