/*
 * Chooses a fish prefab to spawn for a float, using spawn data read by reflection from the scene's
 * SpawnSystem. Build makes one Entry per enabled fish spawner, holding its biome mask, required
 * global key, depth range and the bait chances from the prefab's Fish component. If it finds none,
 * it makes one Entry per fish prefab in ZNetScene, with no limits. Pick builds the list on first
 * use, filters it by biome, key and depth, prefers fish that take the given bait, and draws one at
 * random by weight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SmoothFishing
{
    /// <summary>
    /// Waehlt geeignete Fisch-Prefabs fuer eine Position aus: nach Biom, Tiefe,
    /// Zone-Schluessel und Koederliste - gelesen aus den Spawnern des SpawnSystems.
    /// Gibt es keine passenden Daten, wird null zurueckgegeben.
    /// </summary>
    internal static class FishPicker
    {
        /// <summary>
        /// One spawn candidate, and any field left at its default puts no limit on the match.
        /// </summary>
        private sealed class Entry
        {
            public GameObject Prefab;
            /// <summary>
            /// -1 has every bit set, so an entry without biome data matches any biome.
            /// </summary>
            public int Biomes = -1; // alle Bitmasken
            public string RequiredKey; // optionaler globaler Schluessel
            public float MinDepth;
            public float MaxDepth;
            /// <summary>
            /// Keys are normalized bait names, and values are the chances read from the prefab's
            /// bait list.
            /// </summary>
            public readonly Dictionary<string, float> Baits = new Dictionary<string, float>();
        }

        /// <summary>
        /// null means not built yet, and an empty list means built with nothing to offer, so Pick
        /// returns null without retrying until Reset.
        /// </summary>
        private static List<Entry> _entries;

        internal static void Reset()
        {
            _entries = null;
        }

        /// <summary>Liefert null, wenn keine Spawndaten vorhanden sind.</summary>
        internal static GameObject Pick(Vector3 floatPos, float depth, string bait)
        {
            // Build leaves the list null while no SpawnSystem exists yet, which the next check
            // covers.
            if (_entries == null) Build();
            if (_entries == null || _entries.Count == 0) return null;

            int biome = (int)Heightmap.FindBiome(floatPos);
            List<Entry> fits = new List<Entry>();
            foreach (Entry e in _entries)
            {
                // The biome is a bit flag, so an entry matches when its mask shares any bit with
                // the biome at the float.
                if ((e.Biomes & biome) == 0) continue;
                // The key check is skipped while no ZoneSystem instance exists.
                if (!string.IsNullOrEmpty(e.RequiredKey) &&
                    ZoneSystem.instance != null &&
                    !ZoneSystem.instance.GetGlobalKey(e.RequiredKey)) continue;
                // A depth range applies only when MaxDepth is greater than MinDepth, so 0..0
                // accepts any depth, and 10..30 rejects 5 and 40 but accepts 10 and 30.
                if (e.MaxDepth > e.MinDepth && (depth < e.MinDepth || depth > e.MaxDepth)) continue;
                fits.Add(e);
            }

            if (fits.Count == 0) return null;

            // Koeder bevorzugen, wenn passende Fische vorhanden sind
            string baitKey = GameApi.Normalize(bait);
            bool baitFilter = false;
            // If no candidate lists this bait, the bait is ignored and every fit stays in with
            // weight 1.
            if (baitKey.Length > 0)
            {
                List<Entry> baited = fits.FindAll(e => e.Baits.ContainsKey(baitKey));
                if (baited.Count > 0)
                {
                    fits = baited;
                    baitFilter = true;
                }
            }

            float total = 0f;
            float[] weights = new float[fits.Count];
            for (int i = 0; i < fits.Count; i++)
            {
                // Bait chances act as relative weights, with a floor of 0.01 so that a zero chance
                // can still be drawn.
                float w = baitFilter ? Mathf.Max(0.01f, fits[i].Baits[baitKey]) : 1f;
                weights[i] = w;
                total += w;
            }

            // Weighted draw: with weights 0.5 and 0.25 the total is 0.75, and a roll of 0.6 leaves
            // 0.1 after the first entry and drops below zero on the second, which is returned.
            float roll = UnityEngine.Random.value * total;
            for (int i = 0; i < fits.Count; i++)
            {
                roll -= weights[i];
                if (roll <= 0f) return fits[i].Prefab;
            }
            // Reached only if rounding leaves roll above zero after the last weight.
            return fits[fits.Count - 1].Prefab;
        }

        /// <summary>Liest die Spawndaten aus SpawnSystem.m_spawnLists (alle Felder per Reflection).</summary>
        private static void Build()
        {
            try
            {
                SpawnSystem[] systems = UnityEngine.Object.FindObjectsOfType<SpawnSystem>();
                // This leaves _entries null, so the next Pick calls Build again.
                if (systems.Length == 0) return; // noch nicht bereit -> naechster Aufruf versucht es erneut

                List<Entry> entries = new List<Entry>();

                // m_spawnLists enthaelt Listen mit m_spawners; jeder Spawner traegt
                // m_prefab, m_biome usw. direkt
                IEnumerable lists = GameApi.GetField(systems[0], "m_spawnLists") as IEnumerable;
                if (lists != null)
                {
                    foreach (object spawnList in lists)
                    {
                        IEnumerable spawners = GameApi.GetField(spawnList, "m_spawners") as IEnumerable;
                        if (spawners == null) continue;

                        foreach (object spawnData in spawners)
                        {
                            GameObject prefab = GameApi.GetField(spawnData, "m_prefab") as GameObject;
                            if (prefab == null || prefab.GetComponent<Fish>() == null) continue;

                            // A missing m_enabled field, or one that is not a bool, counts as
                            // enabled.
                            if (GameApi.GetField(spawnData, "m_enabled") is bool enabled && !enabled) continue;

                            Entry entry = new Entry { Prefab = prefab };
                            object biome = GameApi.GetField(spawnData, "m_biome");
                            // Convert.ToInt32 turns the boxed biome flags into the int mask that
                            // Pick compares.
                            if (biome != null) entry.Biomes = Convert.ToInt32(biome);
                            entry.RequiredKey = GameApi.GetField(spawnData, "m_requiredGlobalKey") as string;
                            if (GameApi.GetField(spawnData, "m_minOceanDepth") is float minDepth) entry.MinDepth = minDepth;
                            if (GameApi.GetField(spawnData, "m_maxOceanDepth") is float maxDepth) entry.MaxDepth = maxDepth;

                            ReadBaits(prefab, entry);
                            entries.Add(entry);
                        }
                    }
                }

                // Keine Spawndaten: auf alle Fisch-Prefabs der Szene zurueckfallen
                if (entries.Count == 0)
                {
                    Plugin.Log.LogWarning("Keine Fisch-Spawndaten gefunden - nutze Fallback ueber alle Fisch-Prefabs.");
                    // Fallback entries carry only bait data, with no biome, key or depth limits.
                    IEnumerable prefabsList = ZNetScene.instance != null
                        ? GameApi.GetField(ZNetScene.instance, "m_prefabs") as IEnumerable
                        : null;
                    if (prefabsList != null)
                    {
                        foreach (object o in prefabsList)
                        {
                            GameObject go = o as GameObject;
                            if (go == null || go.GetComponent<Fish>() == null) continue;
                            Entry e = new Entry { Prefab = go };
                            ReadBaits(go, e);
                            entries.Add(e);
                        }
                    }
                }

                _entries = entries;
                Plugin.Debug("FishPicker: " + entries.Count + " Fisch-Eintraege geladen.");
            }
            catch (Exception ex)
            {
                // An empty list instead of null stops Pick from running a failing Build again on
                // every call.
                _entries = new List<Entry>();
                Plugin.Log.LogError("FishPicker.Build fehlgeschlagen: " + ex);
            }
        }

        private static void ReadBaits(GameObject prefab, Entry entry)
        {
            // On any error, reading stops quietly, and the entry keeps the baits read so far and
            // is still added by the caller.
            try
            {
                Fish fish = prefab.GetComponent<Fish>();
                IEnumerable baits = GameApi.GetField(fish, "m_baits") as IEnumerable;
                if (baits == null) return;
                foreach (object b in baits)
                {
                    Component bait = GameApi.GetField(b, "m_bait") as Component;
                    if (bait == null) continue;
                    // A missing chance defaults to 1, and a bait that appears twice keeps the
                    // later chance.
                    float chance = GameApi.GetField(b, "m_chance") is float f ? f : 1f;
                    // Keys are normalized the same way as the float's bait in Pick, so that the
                    // two match.
                    entry.Baits[GameApi.Normalize(bait.gameObject.name)] = chance;
                }
            }
            catch
            {
            }
        }
    }
}
