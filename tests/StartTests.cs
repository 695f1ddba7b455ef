/*
 * xUnit test that the first start writes all settings to the file and that a second start reads a
 * value edited there.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SmoothFishing.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWritesAllSettingsAndTheNextStartUsesAnEditedValue()
        {
            new Host();
            Host.Start();
            string[] lines = File.ReadAllLines(Host.ConfigPath);
            // Fourteen key lines are expected, one per ConfigEntry bound in Awake.
            Assert.Equal(14, lines.Count(l => Regex.IsMatch(l, @"^\w+ = ")));

            File.WriteAllLines(Host.ConfigPath, lines.Select(l => l.StartsWith("MaxSpawnsPerCast =") ? "MaxSpawnsPerCast = 1" : l));
            Host.Start();
            Assert.Equal(1, Plugin.MaxSpawnsPerCast.Value);
        }
    }
}
