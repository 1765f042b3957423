using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using DirectorLibrary;
using Tests.Director;
using UnityEngine;
using Xunit;

namespace Tests.DirectorLibrary
{
    /// <summary>Store graphs writing named variables, linked to their player's database by id.</summary>
    public class StoreTests : EngineTest
    {
        [Fact]
        public void StoreIntoLinkedVariableWritesThePlayersVariable()
        {
            EffectPlayer player = Timeline.Player(1f);
            NBool flag = (NBool)player.AddVariable(NamedVariableType.Bool, "flag");
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            Timeline.Graph<StoreBool>(track, 0.2f, 0.3f, "{\"variable\":{\"id\":1},\"value\":{\"value\":true}}");
            List<bool> seen = new List<bool>();
            player.gameObject.SetActive(true);
            for (int i = 0; i < 8; i++)
            {
                EngineLoop.Frame(0.1f);
                seen.Add(flag.Value);
            }

            Assert.Equal(new[] { false, false, false, true, true, true, true, true }, seen);
            EngineLoop.Frames(5, 0.1f);
            Assert.False(player.IsPlaying);
            Assert.False(flag.Value);
        }
    }
}
