/*
 * xUnit tests of the bite sound. A valid file beside the mod plays once per Catch at a volume
 * clamped to 1, and a missing or unreadable file gives a warning and no audio.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace SmoothFishing.Tests
{
    public class SoundTests
    {
        /// <summary>
        /// This is the plugin assembly's folder, where a relative SoundFile such as "test-bite.wav"
        /// is expected to be found.
        /// </summary>
        private static readonly string ModFolder = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);

        /// <summary>Starts with the sound file named in the settings and lets a fish bite twice.</summary>
        private static string BiteTwice(string soundFile, string volume = "0.5")
        {
            Host host = new Host();
            Host.Start("[Sound]\nSoundFile = " + soundFile + "\nSoundVolume = " + volume);
            FishingFloat f = Host.Cast("Worm");
            Fish fish = new GameObject("Fish").AddComponent<Fish>();
            f.Catch(fish, Player.m_localPlayer);
            f.Catch(fish, Player.m_localPlayer);
            return host.Output.ToString();
        }

        [Fact]
        public void EachBitePlaysTheWavBesideTheModOnceAtTheClampedVolume()
        {
            // Only a 44-byte header is written: the RIFF and WAVE marker text at the start, with
            // the rest left zero.
            byte[] wav = new byte[44];
            "RIFF----WAVEfmt "u8.ToArray().CopyTo(wav, 0);
            File.WriteAllBytes(Path.Combine(ModFolder, "test-bite.wav"), wav);

            // A volume of 3 lies above the 0..1 range, so the expected audio line shows 1.00.
            string output = BiteTwice("test-bite.wav", "3");

            Assert.Equal(2, Regex.Matches(output, @"\[Audio\] test-bite 1\.00").Count);
        }

        [Theory]
        [InlineData("missing.wav", null, "nicht gefunden")]
        [InlineData("not-audio.wav", "just text", "ist kein gueltiges Audioformat")]
        public void AMissingOrBrokenFileWarnsAndStaysSilent(string soundFile, string content, string warning)
        {
            // This removes a file left by an earlier run; File.Delete does nothing when the file
            // is absent, and null content keeps it missing.
            File.Delete(Path.Combine(ModFolder, soundFile));
            if (content != null) File.WriteAllText(Path.Combine(ModFolder, soundFile), content);

            string output = BiteTwice(soundFile);

            Assert.Contains("[Warning:SmoothFishing] Sounddatei " + warning, output);
            Assert.DoesNotContain("[Audio]", output);
        }
    }
}
