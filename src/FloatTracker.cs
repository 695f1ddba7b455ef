/*
 * Spawns extra fish near the local client's fishing floats and removes them again later. Tick runs
 * at most every 0.25 s and calls TickInner, which keeps a FloatState for each float this client
 * owns, keyed by instance ID. For each float, UpdateFloat decides when it has been still long
 * enough to spawn, and the fish of vanished floats are marked as orphaned. Spawned fish are kept
 * in _fish. UpdateFish despawns them after their lifetime or orphan grace, or stops tracking them
 * once they are hooked. Repeated exceptions turn the tracker off for good.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SmoothFishing
{
    /// <summary>
    /// Die eigentliche Mod-Logik. Laeuft in regelmaessigen Zeitintervallen.
    /// </summary>
    internal sealed class FloatTracker
    {
        /// <summary>
        /// Timers for one float, where -1 means a time that is not set.
        /// </summary>
        private sealed class FloatState
        {
            public Vector3 LastPos;
            public float SettledSince = -1f;
            public float NextSpawnAt = -1f;
            public int SpawnCount;
            /// <summary>
            /// Cleared at the start of each tick and set for each float still found, so entries
            /// left unset afterwards belong to floats that are gone.
            /// </summary>
            public bool Seen;
        }

        private sealed class Tracked
        {
            public GameObject Go;
            public Fish Fish;
            public float SpawnTime;
            public int FloatId;
            /// <summary>
            /// Stays -1 while the float exists, and is set to the time its state was dropped.
            /// </summary>
            public float OrphanSince = -1f; // Angelschnur wurde eingeholt
        }

        private const float TickInterval = 0.25f;
        private const float SettleTime = 1f;
        /// <summary>
        /// Horizontal movement of at most 0.08 units between ticks counts as still, since 0.08
        /// squared is 0.0064.
        /// </summary>
        private const float StillThresholdSqr = 0.0064f;

        private readonly Dictionary<int, FloatState> _states = new Dictionary<int, FloatState>();
        private readonly List<Tracked> _fish = new List<Tracked>();
        /// <summary>
        /// Reused buffer, so states are removed after the dictionary enumeration and not during it.
        /// </summary>
        private readonly List<int> _goneBuffer = new List<int>();

        private float _nextTick;
        private float _cooldownUntil;
        private int _errors;
        private bool _disabled;
        /// <summary>
        /// -1 means the mask has not been looked up yet, and TryPickSpot fills it on first use.
        /// </summary>
        private int _groundMask = -1;

        internal void Tick()
        {
            if (_disabled) return;

            float now = Time.time;
            if (now < _nextTick) return;
            // The next time is set before the work, so a tick that throws still waits 0.25 s
            // before the next try.
            _nextTick = now + TickInterval;

            try
            {
                TickInner(now);
            }
            catch (Exception ex)
            {
                _errors++;
                // Only the first three errors are logged, and from the tenth on Tick returns at
                // once.
                if (_errors <= 3) Plugin.Log.LogError("Fehler im FloatTracker: " + ex);
                if (_errors >= 10)
                {
                    _disabled = true;
                    Plugin.Log.LogError("Zu viele Fehler - Fisch-Spawning wird zur Sicherheit deaktiviert "
                        + "(Spiel laeuft normal weiter).");
                }
            }
        }

        private void TickInner(float now)
        {
            Player player = Player.m_localPlayer;
            if (player == null || ZNetScene.instance == null)
            {
                // With no player or scene, all tracking is dropped without destroying any fish,
                // and FishPicker is reset so spawn data is read again later.
                if (_states.Count > 0 || _fish.Count > 0)
                {
                    _states.Clear();
                    _fish.Clear();
                    FishPicker.Reset();
                }
                return;
            }

            foreach (FloatState st in _states.Values) st.Seen = false;

            foreach (FishingFloat f in GameApi.GetFloats())
            {
                if (f == null) continue;
                ZNetView nv = f.GetComponent<ZNetView>();
                // Floats without a valid network view, or owned by another client, are skipped.
                if (nv == null || !nv.IsValid() || !nv.IsOwner()) continue;

                int id = f.GetInstanceID();
                FloatState st;
                if (!_states.TryGetValue(id, out st))
                {
                    st = new FloatState { LastPos = f.transform.position };
                    _states[id] = st;
                }
                st.Seen = true;

                UpdateFloat(f, id, st, now);
            }

            _goneBuffer.Clear();
            foreach (KeyValuePair<int, FloatState> kv in _states)
                if (!kv.Value.Seen) _goneBuffer.Add(kv.Key);
            foreach (int id in _goneBuffer)
            {
                _states.Remove(id);
                // Schnur wurde eingeholt: eigene Fische nach kurzer Schonfrist entfernen.
                foreach (Tracked t in _fish)
                    if (t.FloatId == id && t.OrphanSince < 0f) t.OrphanSince = now;
            }

            UpdateFish(now);
        }

        private void UpdateFloat(FishingFloat f, int id, FloatState st, float now)
        {
            Vector3 pos = f.transform.position;
            float dx = pos.x - st.LastPos.x;
            float dz = pos.z - st.LastPos.z;
            st.LastPos = pos;

            // Only x and z count, so bobbing up and down does not reset the timers.
            bool still = dx * dx + dz * dz <= StillThresholdSqr;
            if (!still)
            {
                // Schnur wird gerade eingeholt/bewegt -> Timer zurueck
                st.SettledSince = -1f;
                st.NextSpawnAt = -1f;
                return;
            }

            if (st.SettledSince < 0f) st.SettledSince = now;
            if (now - st.SettledSince < SettleTime) return;

            // Ist schon ein Biss da, spawnt der Mod nichts dazu
            if (GameApi.FloatHasCatch(f))
            {
                st.NextSpawnAt = -1f;
                return;
            }

            // SpawnCount only grows while this FloatState exists, so the cap holds for as long as
            // the float does.
            if (st.SpawnCount >= Plugin.MaxSpawnsPerCast.Value) return;

            if (st.NextSpawnAt < 0f)
            {
                // The first due time is only set here, so the first spawn comes one random delay
                // after the float settles.
                st.NextSpawnAt = now + RandomDelay();
                return;
            }
            if (now < st.NextSpawnAt) return;

            // Faellig: naechsten Termin setzen, auch wenn der Versuch scheitert
            st.NextSpawnAt = now + RandomDelay();
            // The next time is set before the attempt, so a failure waits a full delay and does
            // not retry on each tick, and only a success counts toward the cap.
            if (TrySpawn(f, id, now)) st.SpawnCount++;
        }

        private static float RandomDelay()
        {
            // Example: MinDelay 0.2 and MaxDelay 4 give a range of 0.5..4, and MinDelay 6 with
            // MaxDelay 3 gives lo = hi = 3.
            float lo = Mathf.Max(0.5f, Mathf.Min(Plugin.MinDelay.Value, Plugin.MaxDelay.Value));
            float hi = Mathf.Max(lo, Plugin.MaxDelay.Value);
            return UnityEngine.Random.Range(lo, hi);
        }

        private bool TrySpawn(FishingFloat f, int floatId, float now)
        {
            if (now < _cooldownUntil) return false;
            if (_fish.Count >= Plugin.MaxPendingFish.Value) return false;

            Vector3 pos = f.transform.position;
            float water = GameApi.WaterLevel();

            // Schwimmer nicht auf Hoehe der Wasseroberflaeche -> keine eigenen Fische
            if (pos.y > water + 0.8f || pos.y < water - 3f) return false;

            // Any Fish in the scene counts, not only the ones spawned here, but hooked fish are
            // left out.
            if (CountNearbyFish(pos, Plugin.NearbyRadius.Value) >= Plugin.MaxFishNearFloat.Value)
                return false;

            string bait = GameApi.GetBait(f);
            float baitRange = GameApi.BaitRange(f);
            // nie weiter weg als die Reichweite des Koeders
            float maxDist = Mathf.Min(Plugin.MaxDistance.Value, baitRange - 1f);
            // Example: bait range 10 and MaxDistance 12 give a maxDist of 9, with MinDistance
            // clamped to 2..8, and requiring 3 keeps the clamp's upper bound at or above 2.
            if (maxDist < 3f) return false;
            float minDist = Mathf.Clamp(Plugin.MinDistance.Value, 2f, maxDist - 1f);

            for (int attempt = 0; attempt < 10; attempt++)
            {
                // Each attempt tries up to 8 spots, so up to 80 spots are tried per spawn.
                if (!TryPickSpot(pos, water, minDist, maxDist, out Vector3 spot, out float depth)) continue;

                // The biome is taken at the float and the depth at the chosen spot.
                GameObject prefab = FishPicker.Pick(pos, depth, bait);
                if (prefab == null) continue;

                Vector3 toFloat = pos - spot;
                toFloat.y = 0f;
                // The fish faces the float horizontally, and when the two nearly coincide it keeps
                // the default rotation.
                Quaternion rot = toFloat.sqrMagnitude > 0.01f
                    ? Quaternion.LookRotation(toFloat) : Quaternion.identity;

                GameObject go = UnityEngine.Object.Instantiate(prefab, spot, rot);
                if (go == null) return false;

                _fish.Add(new Tracked
                {
                    Go = go,
                    Fish = go.GetComponent<Fish>(),
                    SpawnTime = now,
                    FloatId = floatId,
                });
                // A negative cooldown setting counts as zero.
                _cooldownUntil = now + Mathf.Max(0f, Plugin.SpawnCooldown.Value);
                Plugin.Debug("Fisch gespawnt: " + prefab.name + " (Tiefe " + depth.ToString("0.0")
                    + " m, Koeder '" + bait + "')");
                return true;
            }

            return false;
        }

        /// <summary>Waehlt einen Punkt im Ring um den Schwimmer, prueft per Raycast die
        /// Wassertiefe und ob die Sichtlinie vom Schwimmer bis zum Punkt frei ist.</summary>
        private bool TryPickSpot(Vector3 floatPos, float water, float minD, float maxD, out Vector3 spot, out float depth)
        {
            if (_groundMask == -1)
                _groundMask = LayerMask.GetMask("terrain", "static_solid", "Default");

            float minDepthAllowed = Mathf.Max(0.5f, Plugin.MinWaterDepth.Value);

            for (int i = 0; i < 8; i++)
            {
                float angle = UnityEngine.Random.value * Mathf.PI * 2f;
                float dist = UnityEngine.Random.Range(minD, maxD);
                float x = floatPos.x + Mathf.Cos(angle) * dist;
                float z = floatPos.z + Mathf.Sin(angle) * dist;

                float ground = water - 200f;
                // The ray starts 5 above the water and reaches 200 down, and with no hit the
                // ground is taken 200 below the water, so open water counts as deep.
                if (Physics.Raycast(new Vector3(x, water + 5f, z), Vector3.down,
                    out RaycastHit hit, 200f, _groundMask, QueryTriggerInteraction.Ignore))
                    ground = hit.point.y;

                depth = water - ground;
                if (depth < minDepthAllowed) continue;

                // The fish sits at half the depth in shallow water and at most 0.8 below the
                // surface: depth 1 gives 0.5 below, and depth 4 gives 0.8.
                spot = new Vector3(x, water - Mathf.Min(0.8f, depth * 0.5f), z);

                // Sichtlinie vom Schwimmer zum Fisch frei? (kein Land/Steg dazwischen)
                Vector3 fromFloat = new Vector3(floatPos.x, water - 0.2f, floatPos.z);
                // Any collider on the ground layers between a point just under the float and the
                // spot rejects the spot.
                if (Physics.Linecast(fromFloat, spot, _groundMask, QueryTriggerInteraction.Ignore)) continue;

                return true;
            }

            spot = Vector3.zero;
            depth = 0f;
            return false;
        }

        private static int CountNearbyFish(Vector3 pos, float radius)
        {
            float r2 = radius * radius;
            int count = 0;
            foreach (Fish fish in UnityEngine.Object.FindObjectsOfType<Fish>())
            {
                if (fish == null) continue;
                if ((fish.transform.position - pos).sqrMagnitude > r2) continue;
                // Comparing with true means an unknown hook state still counts the fish.
                if (GameApi.IsFishHooked(fish) == true) continue; // gerade am Haken -> zaehlt nicht
                count++;
            }
            return count;
        }

        private void UpdateFish(float now)
        {
            float lifetime = Mathf.Max(10f, Plugin.FishLifetime.Value);
            float orphanGrace = Mathf.Max(0f, Plugin.OrphanGrace.Value);

            // Going backwards keeps the indices valid while RemoveAt shortens the list.
            for (int i = _fish.Count - 1; i >= 0; i--)
            {
                Tracked t = _fish[i];
                // Unity's null check also catches fish that were destroyed elsewhere.
                if (t.Go == null)
                {
                    _fish.RemoveAt(i);
                    continue;
                }

                // Am Haken oder Zustand unbekannt? Dann in Ruhe lassen.
                if (GameApi.IsFishHooked(t.Fish) != false)
                {
                    // Hooked fish, or fish in an unknown state, are only dropped from tracking and
                    // not destroyed, so this tracker never despawns them later.
                    _fish.RemoveAt(i);
                    continue;
                }

                bool expired = now - t.SpawnTime > lifetime;
                // Example: a fish orphaned at 100 s with a grace of 5 s is removed on the first
                // tick after 105 s.
                bool orphaned = t.OrphanSince >= 0f && now - t.OrphanSince > orphanGrace;
                if (!expired && !orphaned) continue;

                Despawn(t.Go);
                _fish.RemoveAt(i);
            }
        }

        private static void Despawn(GameObject go)
        {
            // Falls noetig den Besitz holen, dann ueber ZNetScene entfernen.
            try
            {
                ZNetView nv = go.GetComponent<ZNetView>();
                if (nv != null && nv.IsValid())
                {
                    // Ownership is claimed before the destroy through ZNetScene, and objects
                    // without a valid view are destroyed locally by Unity.
                    if (!nv.IsOwner()) nv.ClaimOwnership();
                    ZNetScene.instance.Destroy(go);
                }
                else
                {
                    UnityEngine.Object.Destroy(go);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Fisch konnte nicht entfernt werden: " + ex.Message);
            }
        }
    }
}
