/*
 * Runs the same emote command without and with the emote API. In-process the API is absent, while
 * a separate process started with --emotes builds an armature and toggles only the player's sticky
 * bomb visuals.
 */
using EmotesAPI;
using Xunit;

namespace Tests
{
    public class EmoteTests : Game
    {
        [Fact]
        public void Without_the_emote_api_nothing_is_imported_and_emotes_are_unavailable()
        {
            Assert.Null(player.GetComponentInChildren<BoneMapper>(true));
            Assert.StartsWith("emote unavailable", Run("emote=Dance"));
        }

        [Fact]
        public void With_the_emote_api_an_emote_hides_the_players_sticky_bombs_until_none()
        {
            string output = Start(NewFolder(), "--emotes", "emote=Dance", "emote=none");
            Assert.Contains("Emote armature: DragonBomberBody", output);
            Assert.Contains("emote Dance: player StickyBombs hidden, enemy StickyBombs shown", output);
            Assert.Contains("emote none: player StickyBombs shown, enemy StickyBombs shown", output);
        }
    }
}
