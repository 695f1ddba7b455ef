// The start: does the host's part that BepInEx and the game do (the world, loading the plugin,
// frames, a cast, a bite, reeling in) and prints what the mod does at each step.
// Usage: dotnet run --project example -- [bait], e.g. Worm or Fly.
using System;
using System.Collections.Generic;
using System.Linq;
using SmoothFishing;
using UnityEngine;

string bait = args.Length > 0 ? args[0] : "Worm";

// The world: water at 30 m over ground that rises to the east, 8 m deep at x = 0, the shore at x = 8.
ZoneSystem zone = new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
Physics.Ground = (x, z) => 22f + x;
Heightmap.s_biome = Heightmap.Biome.Meadows;
Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
ZNetScene scene = new GameObject("ZNetScene").AddComponent<ZNetScene>();
SpawnSystemList spawnList = new SpawnSystemList();
new GameObject("SpawnSystem").AddComponent<SpawnSystem>().m_spawnLists.Add(spawnList);
foreach ((string fishName, string baitName) in new[] { ("Perch", "Worm"), ("Pike", "Fly") })
{
    GameObject prefab = new GameObject(fishName, true);
    prefab.AddComponent<ZNetView>();
    GameObject baitPrefab = new GameObject(baitName, true);
    prefab.AddComponent<Fish>().m_baits.Add(new Fish.BaitSetting { m_bait = baitPrefab.AddComponent<ItemDrop>(), m_chance = 1f });
    scene.m_prefabs.Add(prefab);
    spawnList.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = prefab, m_biome = Heightmap.Biome.Meadows });
}
Console.WriteLine("Welt bereit: Wasser auf " + zone.m_waterLevel + " m, Fische Perch (Worm) und Pike (Fly)");

// BepInEx's part: the plugin on its own GameObject.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Console.WriteLine("Plugin geladen, Einstellungen in BepInEx/config/smoothfishing.cfg");

// The cast: a float at the surface, owned by this client, with the bait in its ZDO.
GameObject floatObject = new GameObject("FishingFloat");
floatObject.transform.position = new Vector3(0f, zone.m_waterLevel, 0f);
floatObject.AddComponent<ZNetView>().GetZDO().Set("bait", bait);
FishingFloat fishingFloat = floatObject.AddComponent<FishingFloat>();
Console.WriteLine("Wurf mit Koeder '" + bait + "'");

HashSet<int> seen = new HashSet<int>();
void Frames(float seconds)
{
    for (float t = 0f; t < seconds; t += 0.1f)
    {
        Time.Frame(0.1f);
        foreach (Fish fish in UnityEngine.Object.FindObjectsOfType<Fish>().Where(f => seen.Add(f.GetInstanceID())))
        {
            Vector3 d = fish.transform.position - floatObject.transform.position;
            float depth = zone.m_waterLevel - Physics.Ground(fish.transform.position.x, fish.transform.position.z);
            Console.WriteLine("t=" + Time.time.ToString("0.0") + " s: " + fish.gameObject.name + " gespawnt, "
                + Math.Sqrt(d.x * d.x + d.z * d.z).ToString("0.0") + " m vom Schwimmer, " + depth.ToString("0.0") + " m tief");
        }
    }
}

Frames(20f);
Fish[] spawned = UnityEngine.Object.FindObjectsOfType<Fish>();
Console.WriteLine(spawned.Length + " Fische nach 20 s");
if (spawned.Length > 0)
{
    fishingFloat.Catch(spawned[0], Player.m_localPlayer);
    Console.WriteLine("Biss: " + spawned[0].gameObject.name + " (" + spawned[0].GetInstanceID() + ") haengt am Haken");
}
Frames(1f);

UnityEngine.Object.Destroy(floatObject);
Console.WriteLine("Schnur eingeholt");
Frames(10f);
Console.WriteLine("Nach der Schonfrist uebrig: "
    + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Fish>().Select(f => f.gameObject.name + " (" + f.GetInstanceID() + ")")));
