/*
 * Wraps the game members this mod uses in reflection calls that return defaults instead of
 * throwing. HarmonyLib's AccessTools looks members up once into static fields, wrapped in Safe, so
 * a missing member leaves a null that each accessor checks. Reads of fields by name go through a
 * cache. On failure, callers get neutral values: null, false, an empty string or fixed fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SmoothFishing
{
    /// <summary>
    /// Zugriffe auf das Spiel, weitgehend ueber Reflection und mit Absicherung,
    /// damit eine geaenderte Game-Version den Mod nicht zum Absturz bringt.
    /// </summary>
    internal static class GameApi
    {
        /// <summary>
        /// Any exception thrown by the delegate becomes null.
        /// </summary>
        internal static T Safe<T>(Func<T> f) where T : class
        {
            try { return f(); }
            catch { return null; }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            return Safe(() => AccessTools.Method(type, name));
        }

        /// <summary>
        /// Keyed by type name plus field name, and a null lookup is cached too, so a missing field
        /// is searched only once per type.
        /// </summary>
        private static readonly Dictionary<string, FieldInfo> FieldCache = new Dictionary<string, FieldInfo>();

        /// <summary>Liest ein (auch privates) Feld per Name, mit Cache.</summary>
        internal static object GetField(object obj, string name)
        {
            if (obj == null) return null;
            try
            {
                // Uses the runtime type, so the same name on different types gets separate
                // entries.
                Type t = obj.GetType();
                string key = t.FullName + "." + name;
                FieldInfo fi;
                if (!FieldCache.TryGetValue(key, out fi))
                {
                    fi = AccessTools.Field(t, name);
                    FieldCache[key] = fi;
                }
                return fi != null ? fi.GetValue(obj) : null;
            }
            catch
            {
                return null;
            }
        }

        private static readonly MethodInfo GetAllFloats =
            Safe(() => AccessTools.Method(typeof(FishingFloat), "GetAllInstances"));

        internal static List<FishingFloat> GetFloats()
        {
            try
            {
                if (GetAllFloats != null)
                {
                    // Invoked as static with no arguments, and a result of any other type falls
                    // through to the scene search below.
                    IEnumerable<FishingFloat> all = GetAllFloats.Invoke(null, null) as IEnumerable<FishingFloat>;
                    if (all != null) return new List<FishingFloat>(all);
                }
            }
            catch
            {
            }
            return new List<FishingFloat>(UnityEngine.Object.FindObjectsOfType<FishingFloat>());
        }

        private static readonly MethodInfo GetCatchMethod =
            Safe(() => AccessTools.Method(typeof(FishingFloat), "GetCatch"));

        internal static bool FloatHasCatch(FishingFloat f)
        {
            if (f == null || GetCatchMethod == null) return false;
            try
            {
                // The cast to UnityEngine.Object makes Unity's overloaded != treat a destroyed
                // object as no catch.
                return GetCatchMethod.Invoke(f, null) as UnityEngine.Object != null;
            }
            catch
            {
                return false;
            }
        }

        private static readonly FieldInfo FloatRange =
            Safe(() => AccessTools.Field(typeof(FishingFloat), "m_range"));

        internal static float BaitRange(FishingFloat f)
        {
            try
            {
                if (FloatRange != null && FloatRange.GetValue(f) is float r)
                {
                    // A range of 2 or less is replaced by the default of 10.
                    if (r > 2f) return r;
                }
            }
            catch
            {
            }
            return 10f; // Standardwert
        }

        private static readonly MethodInfo IsHookedMethod =
            Safe(() => AccessTools.Method(typeof(Fish), "IsHooked"));

        /// <summary>
        /// Returns true or false, or null when the method is missing, throws or gives no bool.
        /// </summary>
        internal static bool? IsFishHooked(Fish fish)
        {
            if (fish == null || IsHookedMethod == null) return null;
            try
            {
                return IsHookedMethod.Invoke(fish, null) as bool?;
            }
            catch
            {
                return null;
            }
        }

        private static readonly FieldInfo WaterLevelField =
            Safe(() => AccessTools.Field(typeof(ZoneSystem), "m_waterLevel"));

        internal static float WaterLevel()
        {
            try
            {
                if (WaterLevelField != null && ZoneSystem.instance != null)
                {
                    if (WaterLevelField.GetValue(ZoneSystem.instance) is float level) return level;
                }
            }
            catch
            {
            }
            // Used when the field or the ZoneSystem instance is missing.
            return 30f; // Fallback
        }

        internal static string GetBait(FishingFloat f)
        {
            try
            {
                ZNetView nv = f.GetComponent<ZNetView>();
                ZDO zdo = nv != null && nv.IsValid() ? nv.GetZDO() : null;
                // Empty when the float has no valid network view or no stored bait.
                return zdo != null ? zdo.GetString("bait", "") : "";
            }
            catch
            {
                return "";
            }
        }

        internal static string Normalize(string name)
        {
            // Example: " ItemA(Clone) " becomes "itema", and null or empty gives "".
            return string.IsNullOrEmpty(name) ? "" : name.Replace("(Clone)", "").Trim().ToLowerInvariant();
        }
    }
}
