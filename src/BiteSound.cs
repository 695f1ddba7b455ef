/*
 * Loads an optional bite sound from a file beside the plugin assembly and plays it on request.
 * Init attaches a non-positional AudioSource to the plugin's GameObject and starts the Load
 * coroutine, which fills _clip asynchronously. Until loading finishes, or if the file is missing
 * or cannot be decoded, Play does nothing. Every failure only logs a warning.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace SmoothFishing
{
    /// <summary>
    /// Optionaler Biss-Sound: spielt eine Audiodatei ab, die lokal aus dem Mod-Ordner geladen wird.
    /// </summary>
    internal static class BiteSound
    {
        /// <summary>
        /// Stays null until Load succeeds, and Play checks it on each call.
        /// </summary>
        private static AudioClip _clip;
        private static AudioSource _source;
        private static string _loadedFile;

        internal static void Init(Plugin plugin)
        {
            // Clearing the clip first means that after a repeated Init nothing plays until the new
            // load completes.
            _clip = null;
            _source = plugin.gameObject.AddComponent<AudioSource>();
            _source.playOnAwake = false;
            _source.spatialBlend = 0f; // 2D
            plugin.StartCoroutine(Load(plugin));
        }

        private static IEnumerator Load(Plugin plugin)
        {
            string fileName = Plugin.SoundFile.Value;
            if (string.IsNullOrWhiteSpace(fileName)) yield break;

            // The configured file name is resolved against the folder of the plugin's assembly, so
            // a bare name points beside the DLL.
            string dir = Path.GetDirectoryName(plugin.Info.Location);
            string path = Path.Combine(dir ?? "", fileName);
            if (!File.Exists(path))
            {
                Plugin.Log.LogWarning("Sounddatei nicht gefunden: " + path + " (Mod laeuft ohne Ton weiter)");
                yield break;
            }

            AudioType type = TypeFor(path);
            // UnityWebRequest needs a URL, so the local path is turned into a file URI.
            string url = new Uri(path).AbsoluteUri;
            using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip(url, type))
            {
                // Yielding suspends the coroutine until the request completes, so loading does not
                // block the frame.
                yield return req.SendWebRequest();
                if (req.result != UnityWebRequest.Result.Success)
                {
                    Plugin.Log.LogWarning("Sounddatei konnte nicht geladen werden: " + req.error);
                    yield break;
                }
                try
                {
                    // GetContent can throw when the data is not usable audio, and the catch below
                    // then leaves _clip null.
                    _clip = DownloadHandlerAudioClip.GetContent(req);
                    _loadedFile = fileName;
                    Plugin.Debug("Sound geladen: " + fileName);
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Sounddatei ist kein gueltiges Audioformat: " + ex.Message);
                }
            }
        }

        private static AudioType TypeFor(string path)
        {
            // The match ignores case, so "Bite.OGG" gives OGGVORBIS, and any unlisted extension
            // gives UNKNOWN.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".wav": return AudioType.WAV;
                case ".ogg": return AudioType.OGGVORBIS;
                case ".mp3": return AudioType.MPEG;
                default: return AudioType.UNKNOWN;
            }
        }

        internal static void Play()
        {
            if (_clip == null || _source == null) return;
            try
            {
                // The volume is clamped to 0..1, so a setting of 1.5 plays at full volume and -0.2
                // plays silent.
                _source.PlayOneShot(_clip, Mathf.Clamp01(Plugin.SoundVolume.Value));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Sound konnte nicht abgespielt werden: " + ex.Message);
            }
        }
    }
}
