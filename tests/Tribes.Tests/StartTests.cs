using Xunit;

namespace Tribes.Tests
{
    public class StartTests
    {
        [Fact]
        public void AttractPicturesFollowOneAnotherInTheStandInsFrames()
        {
            using (Game game = new Game())
            {
                ClientGUI1 form = game.Start();
                Game.Until(() => form.Phase == 16 && game.Shows(5));
                Game.Until(() => form.Phase == 17 && game.Shows(6));
                Game.Until(() => form.Phase == 3 && game.Shows(1));
                game.Close();
            }
        }
    }
}
