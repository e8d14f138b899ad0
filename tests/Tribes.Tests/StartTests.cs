/*
 * Starts the full game and checks three things: the order of the attract pictures, the video
 * height under the Quartett setting, and the report panel shown with the TEST setting.
 * GetVideoHeight is read straight from the native DXC library.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace Tribes.Tests
{
    public class StartTests
    {
        [DllImport("DXC")]
        private static extern int GetVideoHeight();

        [Fact]
        public void AttractPicturesFollowOneAnotherInTheStandInsFrames()
        {
            using (Game game = new Game())
            {
                ClientGUI1 form = game.Start();
                // Each attract phase must be reached while game.Shows reports its picture: 16 with
                // 5, 17 with 6, then 3 with 1.
                Game.Until(() => form.Phase == 16 && game.Shows(5));
                Game.Until(() => form.Phase == 17 && game.Shows(6));
                Game.Until(() => form.Phase == 3 && game.Shows(1));
                game.Close();
            }
        }

        [Fact]
        public void TheQuartettSettingGivesTheRendererRoomForFourScores()
        {
            Game.Setting("Quartett", "true");
            try
            {
                using (Game game = new Game())
                {
                    game.Start();
                    // With Quartett on, the height must be 384 once the game has started.
                    Assert.Equal(384, GetVideoHeight());
                }
            }
            finally
            {
                Game.Setting("Quartett", "false");
            }
        }

        [Fact]
        public void TheReportPanelMovesOnToTheNextDungeonAndClearsItsList()
        {
            Game.Setting("TEST", "1");
            try
            {
                using (Game game = new Game())
                {
                    ClientGUI1 form = game.Start();
                    // lst_Report is found by name among all nested controls.
                    ListBox list = (ListBox)form.Controls.Find("lst_Report", true)[0];
                    Game.Until(() => form.Phase == 16);
                    Game.Tap(0x39);
                    Game.Until(() => form.Phase == 10);

                    int dungeon = form.Dungeon;
                    // Clicking button7 must lead to the next dungeon with play back in phase 10;
                    // the list must then be visible and hold the phase 12 line.
                    Game.Click(form, "button7", () => 0);
                    Game.Until(() => form.Phase == 10 && form.Dungeon == dungeon + 1);
                    // The list's properties are read through form.Invoke on the form's UI thread.
                    Assert.True((bool)form.Invoke(new Func<bool>(() => list.Visible && list.Items.Contains("Phase 12: get Ready go"))));
                    // Clicking buttonClean must empty the list; the lambda passed to Click reads
                    // the item count.
                    Assert.Equal(0, Game.Click(form, "buttonClean", () => list.Items.Count));
                }
            }
            finally
            {
                Game.Setting("TEST", "0");
            }
        }
    }
}
