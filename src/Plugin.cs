/*
 * BepInEx loads this plugin, which on Awake binds fourteen settings from its config file, hands
 * itself to BiteSound and attaches a Harmony postfix to FishingFloat.Catch so that every bite
 * plays the sound. After that, Unity's Update ticks a FloatTracker owned by this instance once per
 * frame. The settings sit in static fields, so other code reads them without a plugin reference.
 * They hold null until Awake has bound them.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace SmoothFishing
{
    /// <summary>
    /// The entry point that BepInEx loads: the settings, the bite sound, the bite hook and the
    /// FloatTracker, ticked every frame.
    /// </summary>
    [BepInPlugin(Guid, "SmoothFishing", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// This is both the BepInPlugin GUID, which also names the settings file, and the Harmony
        /// ID of the Catch patch.
        /// </summary>
        internal const string Guid = "smoothfishing";

        internal static ManualLogSource Log;

        /// <summary>
        /// Each entry is assigned only in Awake, so reading it before the plugin has woken gives
        /// null.
        /// </summary>
        internal static ConfigEntry<string> SoundFile;
        internal static ConfigEntry<float> SoundVolume;
        internal static ConfigEntry<int> MaxSpawnsPerCast;
        internal static ConfigEntry<int> MaxPendingFish;
        internal static ConfigEntry<int> MaxFishNearFloat;
        internal static ConfigEntry<float> MinDelay;
        internal static ConfigEntry<float> MaxDelay;
        internal static ConfigEntry<float> NearbyRadius;
        internal static ConfigEntry<float> MinDistance;
        internal static ConfigEntry<float> MaxDistance;
        internal static ConfigEntry<float> MinWaterDepth;
        internal static ConfigEntry<float> SpawnCooldown;
        internal static ConfigEntry<float> FishLifetime;
        internal static ConfigEntry<float> OrphanGrace;

        /// <summary>
        /// Set once per process, so a second Awake does not patch Catch again.
        /// </summary>
        private static Harmony _harmony;

        /// <summary>
        /// The tracker belongs to this instance, not to the statics, so each plugin object would
        /// tick a tracker of its own.
        /// </summary>
        private readonly FloatTracker _tracker = new FloatTracker();

        private void Awake()
        {
            Log = Logger;

            // SoundFile defaults to empty, and its description says that an empty value means no
            // bite sound.
            SoundFile = Config.Bind("Sound", "SoundFile", "",
                "Audiodatei fuer den Biss-Sound, relativ zum Mod-Ordner oder absolut; leer = kein Ton");
            SoundVolume = Config.Bind("Sound", "SoundVolume", 0.8f, "Lautstaerke des Biss-Sounds (0..1)");
            MaxSpawnsPerCast = Config.Bind("Spawning", "MaxSpawnsPerCast", 3, "Hoechstens so viele Fische pro Wurf");
            MaxPendingFish = Config.Bind("Spawning", "MaxPendingFish", 6, "Hoechstens so viele eigene Fische zugleich");
            MaxFishNearFloat = Config.Bind("Spawning", "MaxFishNearFloat", 4, "Kein Spawn, wenn so viele Fische nahe am Schwimmer sind");
            MinDelay = Config.Bind("Spawning", "MinDelay", 2f, "Kuerzeste Wartezeit bis zum Spawn (Sekunden)");
            MaxDelay = Config.Bind("Spawning", "MaxDelay", 6f, "Laengste Wartezeit bis zum Spawn (Sekunden)");
            NearbyRadius = Config.Bind("Spawning", "NearbyRadius", 12f, "Radius, in dem Fische am Schwimmer gezaehlt werden");
            MinDistance = Config.Bind("Spawning", "MinDistance", 3f, "Kleinster Abstand des Fisches zum Schwimmer");
            MaxDistance = Config.Bind("Spawning", "MaxDistance", 8f, "Groesster Abstand des Fisches zum Schwimmer");
            MinWaterDepth = Config.Bind("Spawning", "MinWaterDepth", 1.5f, "Mindesttiefe des Wassers am Spawnpunkt");
            SpawnCooldown = Config.Bind("Spawning", "SpawnCooldown", 3f, "Pause nach jedem Spawn (Sekunden)");
            FishLifetime = Config.Bind("Cleanup", "FishLifetime", 60f, "Eigene Fische verschwinden nach so vielen Sekunden (mind. 10)");
            OrphanGrace = Config.Bind("Cleanup", "OrphanGrace", 5f, "Schonfrist nach dem Einholen der Schnur (Sekunden)");

            // Both steps run after the binds, so the static settings are already set when the
            // sound code or the hook first runs.
            BiteSound.Init(this);
            PatchCatch();
        }

        /// <summary>
        /// Hooks FishingFloat.Catch so that each bite plays the sound. Without the method the mod
        /// runs on silently.
        /// </summary>
        private static void PatchCatch()
        {
            // _harmony is assigned just before Patch, so once that point is reached, even by a
            // Patch that then throws, later calls stop here. When Catch was not found, _harmony
            // stays null and the next call searches again.
            if (_harmony != null) return;
            MethodInfo catchMethod = GameApi.FindMethod(typeof(FishingFloat), "Catch");
            if (catchMethod == null)
            {
                Log.LogWarning("FishingFloat.Catch nicht gefunden - Mod laeuft ohne Biss-Sound weiter.");
                return;
            }
            try
            {
                _harmony = new Harmony(Guid);
                // A Harmony postfix runs only after Catch returns without throwing. AfterCatch
                // takes no parameters, so it fires once per completed Catch, whatever fish or
                // player was passed.
                _harmony.Patch(catchMethod, postfix: new HarmonyMethod(typeof(Plugin), nameof(AfterCatch)));
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so the plugin still loads and the tracker
                // keeps running.
                Log.LogWarning("Biss-Hook konnte nicht gesetzt werden: " + ex.Message);
            }
        }

        private static void AfterCatch()
        {
            BiteSound.Play();
        }

        private void Update()
        {
            // Unity calls this once per frame, and it is the only place where the tracker
            // advances.
            _tracker.Tick();
        }

        internal static void Debug(string message)
        {
            // The null check lets Debug run before Awake has set Log; it writes nothing then.
            Log?.LogDebug(message);
        }
    }
}
