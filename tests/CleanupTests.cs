/*
 * xUnit tests of how the plugin removes the fish it spawned: after the line is reeled in and a
 * grace period has run out, and when a fish outlives its lifetime while the float stays.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SmoothFishing.Tests
{
    public class CleanupTests
    {
        [Fact]
        public void ReelingInRemovesTheUnhookedFishAfterTheGraceButNotTheHookedOne()
        {
            Host host = new Host();
            host.AddFish("Perch", "Worm");
            // A lifetime of 1000 keeps expiry out of the way, so only the 3-second grace can
            // remove these fish.
            Host.Start("[Spawning]\nMaxSpawnsPerCast = 2\nSpawnCooldown = 0\n[Cleanup]\nFishLifetime = 1000\nOrphanGrace = 3");
            FishingFloat f = Host.Cast("Worm");
            Host.Frames(60f);
            Fish[] fish = Host.LiveFish();
            Assert.Equal(2, fish.Length);

            f.Catch(fish[0], Player.m_localPlayer);
            Host.Frames(1f);
            UnityEngine.Object.Destroy(f.gameObject);
            Host.Frames(2f);
            // At 2 of the 3 grace seconds both fish remain; after 2 more seconds only the caught
            // one is spared.
            Assert.Equal(2, Host.LiveFish().Length);
            Host.Frames(2f);

            Assert.Equal(new[] { fish[0] }, Host.LiveFish());
        }

        [Fact]
        public void FishExpiresWhileTheFloatStaysAndAnotherClientsFishIsClaimedFirst()
        {
            Host host = new Host();
            host.AddFish("Perch", "Worm");
            Host.Start("[Spawning]\nMaxSpawnsPerCast = 1\n[Cleanup]\nFishLifetime = 10");
            Host.Cast("Worm");
            Fish fish = null;
            ZDO zdo = null;
            float spawnedAt = -1f, goneAt = -1f;
            Host.Frames(40f, () =>
            {
                if (fish is null && (fish = Host.LiveFish().FirstOrDefault()) is object)
                {
                    spawnedAt = Time.time;
                    zdo = fish.GetComponent<ZNetView>().GetZDO();
                    // The fish is handed to another client, and the last assert expects the owner
                    // to be back to this client once the fish is removed.
                    zdo.m_owner = 2;
                }
                else if (fish is object && fish == null && goneAt < 0f) goneAt = Time.time;
            });

            Assert.InRange(goneAt - spawnedAt, 10f, 10.5f);
            Assert.Equal(ZDO.LocalUid, zdo.m_owner);
        }
    }
}
