using Core.Utils;
using Xunit;

namespace Game.Tests
{
    public class SaveDataTests
    {
        [Fact]
        public void TutorialPlayedSurvivesARestart()
        {
            using (World world = new World())
            {
                world.Start();
                SaveDataManager.SetBool("tutorial_played", true);
                world.Restart();
                Assert.True(SaveDataManager.GetBool("tutorial_played", false));
                Assert.False(World.Find<FTUE>().GetActive());
            }
        }
    }
}
