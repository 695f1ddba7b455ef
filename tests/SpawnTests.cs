/*
 * xUnit tests of where, whether and which fish the plugin spawns near a cast float. One test runs
 * whole frames and checks the count, species, distance and depth of the fish. The pick tests call
 * FishPicker.Pick directly and compare the names reachable over many draws against biome, global
 * key, depth window, bait and the ZNetScene fallback. A theory checks that an unsuitable float or
 * spot gets no fish at all.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SmoothFishing.Tests
{
    public class SpawnTests
    {
        [Fact]
        public void StillFloatGetsFishTakingItsBaitWithinDistanceUpToTheCap()
        {
            Host host = new Host();
            host.AddFish("Perch", "Worm");
            host.AddFish("Pike", "Fly");
            Host.Start("[Spawning]\nMaxSpawnsPerCast = 2\n[Cleanup]\nFishLifetime = 1000");
            // Only Pike takes Fly, so with a cap of 2 both spawns must be Pike.
            Host.Cast("Fly");

            Host.Frames(60f);

            Fish[] fish = Host.LiveFish();
            Assert.Equal(2, fish.Length);
            foreach (Fish f in fish)
            {
                Assert.Equal("Pike(Clone)", f.gameObject.name);
                Vector3 p = f.transform.position;
                // This is the horizontal distance from the origin, where the check takes the float
                // to be; it must lie within the default MinDistance 3 and MaxDistance 8.
                double distance = Math.Sqrt(p.x * p.x + p.z * p.z);
                Assert.InRange(distance, 3.0, 8.0);
                // The cases below treat y 30 as the water surface, so the fish must spawn beneath
                // it.
                Assert.True(p.y < 30f);
            }
        }

        private static string[] PickNames(float depth, string bait, int times)
        {
            return Enumerable.Range(0, times).Select(_ => FishPicker.Pick(Vector3.zero, depth, bait).name).ToArray();
        }

        private static string[] Picks(float depth, string bait = "")
        {
            // Sixty draws, reduced to sorted distinct names, stand for the set of fish the picker
            // can return.
            return PickNames(depth, bait, 60).Distinct().OrderBy(n => n).ToArray();
        }

        [Fact]
        public void PickFollowsBiomeGlobalKeyAndDepthWindow()
        {
            Host host = new Host();
            host.AddFish("Swamp", "Worm").m_biome = Heightmap.Biome.Swamp;
            host.AddFish("Keyed", "Worm").m_requiredGlobalKey = "defeated_troll";
            SpawnSystem.SpawnData deep = host.AddFish("Deep", "Worm");
            deep.m_minOceanDepth = 10f;
            deep.m_maxOceanDepth = 20f;
            host.AddFish("Plain", "Worm");
            Host.Start();

            // At depth 5, Swamp fails the biome, Keyed lacks its key and Deep lies outside 10 to
            // 20, which leaves only Plain.
            Assert.Equal(new[] { "Plain" }, Picks(5f));
            Assert.Equal(new[] { "Deep", "Plain" }, Picks(15f));
            ZoneSystem.instance.SetGlobalKey("defeated_troll");
            Assert.Equal(new[] { "Keyed", "Plain" }, Picks(5f));
            Heightmap.s_biome = Heightmap.Biome.Swamp;
            // In the swamp only Swamp remains, so the other fish are not allowed there.
            Assert.Equal(new[] { "Swamp" }, Picks(5f));
        }

        [Fact]
        public void BaitNarrowsAndWeightsThePickUnlessNoFishTakesIt()
        {
            Host host = new Host();
            host.AddFish("Perch", "Worm");
            host.AddFish("Pike", "Fly");
            host.AddFish("Carp", "Worm", 0f);
            Host.Start();

            // No fish takes Cheese, so the bait stops mattering and all three fish are possible.
            Assert.Equal(new[] { "Carp", "Perch", "Pike" }, Picks(5f, "Cheese"));
            // The "(Clone)" suffix of an instantiated bait must not stop Pike from matching Fly.
            Assert.Equal(new[] { "Pike" }, Picks(5f, "Fly(Clone)"));
            string[] worm = PickNames(5f, "Worm", 300);
            Assert.DoesNotContain("Pike", worm);
            // Carp, added with 0f as its third argument, may appear, but at most 30 times in 300
            // Worm picks.
            Assert.InRange(worm.Count(n => n == "Carp"), 0, 30);
        }

        [Fact]
        public void WithoutSpawnDataTheFishPrefabsOfZNetSceneAreUsed()
        {
            Host host = new Host();
            host.AddFish("Perch", "Worm");
            GameObject rock = new GameObject("Rock", true);
            host.Scene.m_prefabs.Add(rock);
            // The only spawner now points at Rock, so Perch can be picked only through the
            // ZNetScene fallback, which the log must name.
            host.Spawns.m_spawners[0].m_prefab = rock;
            Host.Start();

            Assert.Equal(new[] { "Perch" }, Picks(5f));
            Assert.Contains("Fallback", host.Output.ToString());
        }

        [Theory]
        [InlineData("ground between float and spot")]
        [InlineData("water too shallow")]
        [InlineData("float above the water")]
        [InlineData("float keeps moving")]
        [InlineData("float owned by another player")]
        public void NoFishWhereFloatOrSpotDoesNotFit(string situation)
        {
            Host host = new Host();
            host.AddFish("Perch", "Worm");
            Host.Start();
            FishingFloat f = Host.Cast("Worm");
            Action eachFrame = null;
            switch (situation)
            {
                case "ground between float and spot":
                    // The ground rises to 31, above the water, in the ring between radii 1.41 and
                    // 2 around the float, which every spot 3 to 8 away lies beyond. Elsewhere it
                    // stays at 25.
                    Physics.Ground = (x, z) => x * x + z * z > 2f && x * x + z * z < 4f ? 31f : 25f;
                    break;
                case "water too shallow":
                    // Ground at 29 leaves 1 unit of water, below the default MinWaterDepth of 1.5.
                    Physics.Ground = (x, z) => 29f;
                    break;
                case "float above the water":
                    f.transform.position = new Vector3(0f, 31f, 0f);
                    break;
                case "float keeps moving":
                    eachFrame = () => f.transform.position += new Vector3(0.1f, 0f, 0f);
                    break;
                case "float owned by another player":
                    f.GetComponent<ZNetView>().GetZDO().m_owner = 2;
                    break;
            }

            Host.Frames(30f, eachFrame);

            Assert.Empty(Host.LiveFish());
        }
    }
}
