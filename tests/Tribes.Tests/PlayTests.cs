/*
 * Checks player input and level flow in two ways. A full Game is driven with Game.Tap and
 * Game.PressKey and timed by polling. Offline forms call WorkPlayers, WorkLaser, ReadUserInput,
 * NewLevel and NewGame directly, so each outcome follows from a set number of steps.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace Tribes.Tests
{
    public class PlayTests
    {
        [Fact]
        public void FireKeysStartAGameThePlayersWalkInMoveAndPauseHoldsIt()
        {
            using (Game game = new Game())
            {
                ClientGUI1 form = game.Start();
                Game.Tap(0x39); // player 2's fire: a game for two
                Game.Until(() => form.Phase == 6 && form.PlayerMax == 2);
                Game.Until(() => form.Phase == 10);
                Game.Tap(0xC8);
                Game.Tap(0x11);
                // Both players must reach Modus 3 before the board is checked for a tile value in
                // 63..78.
                Game.Until(() => Game.Player(form, 0).Modus == 3 && Game.Player(form, 1).Modus == 3);
                Game.Until(() => game.Tiles().Any(t => t >= 63 && t < 79));

                // Player 1 has entered the corner (12,6), which is open to the left.
                Game.PressKey(0xCB, 1);
                Game.Until(() => Game.Player(form, 0).x < 12);
                Game.PressKey(0xCB, 0);

                // After this tap bPause is set and Round stays frozen for 300 ms; holding the same
                // key for 700 ms then lets more than 20 rounds run.
                Game.Tap(0x01);
                Game.Until(() => form.bPause);
                int round = form.Round;
                Thread.Sleep(300);
                Assert.Equal(round, form.Round);
                Game.PressKey(0x01, 1);
                Thread.Sleep(700);
                Game.PressKey(0x01, 0);
                Game.Until(() => form.Round > round + 20);
            }
        }

        [Fact]
        public void APlayerMovesOnlyWhereTheWallsLetIt()
        {
            ClientGUI1 form = Game.Offline(1, 0);
            // keys is indexed by dir, so keys[dir] presses toward the same direction that
            // FreeWay(x, y, dir) checks.
            int[] keys = { 0xC8, 0xCD, 0xD0, 0xCB };
            int moves = 0;
            for (int x = 2; x <= 12; x++)
            {
                for (int y = 1; y <= 6; y++)
                {
                    for (int dir = 0; dir < 4; dir++)
                    {
                        // For every cell with x 2..12 and y 1..6 and each direction, the key is
                        // held for four WorkPlayers ticks. Movement (a cell change or a nonzero dx
                        // or dy) must happen exactly when FreeWay returns 0.
                        Game.PutPlayer(form, x, y, dir);
                        bool free = form.FreeWay(x, y, dir, false) == 0;
                        Game.PressKey(keys[dir], 1);
                        for (int tick = 0; tick < 4; tick++)
                            form.WorkPlayers();
                        Game.PressKey(keys[dir], 0);
                        ClientGUI1.PlayerTyp player = Game.Player(form, 0);
                        bool moved = player.x != x || player.y != y || player.dx != 0 || player.dy != 0;
                        Assert.True(free == moved, "(" + x + "," + y + ") dir " + dir);
                        if (moved)
                            moves++;
                        form.ReopenTimer = 1;
                    }
                }
            }
            // More than 66 of the 11 × 6 × 4 = 264 attempts must move.
            Assert.True(moves > 66);
        }

        [Fact]
        public void APlayersShotKillsAMonsterForItsScore()
        {
            ClientGUI1 form = Game.Offline(1, 12);
            // The player faces dir 1 at (4,4), and one walking monster of Typ 1 stands at (8,4).
            Game.PutPlayer(form, 4, 4, 1);
            Game.OnlyMonster(form, monster =>
            {
                monster.Modus = 0;
                monster.Typ = 1;
                monster.x = 8;
                monster.y = 4;
                return monster;
            });
            // One tick with the key held starts the shot. Up to 30 ticks of WorkPlayers and
            // WorkLaser then run until the monster leaves Modus 0; it must end in Modus 1 and give
            // the player 200 points.
            Game.PressKey(0x9D, 1);
            form.WorkPlayers();
            Game.PressKey(0x9D, 0);
            for (int tick = 0; tick < 30 && Game.Monster(form, 0).Modus == 0; tick++)
            {
                form.WorkPlayers();
                form.WorkLaser();
            }
            Assert.Equal(1, Game.Monster(form, 0).Modus);
            Assert.Equal(200, Game.Player(form, 0).Score);
        }

        [Fact]
        public void InFourPlayerModeLeftCtrlFiresOnlyPlayerTwosShot()
        {
            // Three players are set up with Offline's third argument true; players 2 and 3 are set
            // to Modus 3, and one ReadUserInput with left Ctrl held must start only player 2's
            // shot.
            ClientGUI1 form = Game.Offline(3, 0, true);
            for (int i = 1; i < 3; i++)
            {
                ClientGUI1.PlayerTyp player = Game.Player(form, i);
                player.Modus = 3;
                form.Player[i] = player;
            }
            Game.PressKey(0x1D, 1);
            form.ReadUserInput();
            Game.PressKey(0x1D, 0);
            Assert.Equal(1, Game.Player(form, 1).fmode);
            Assert.Equal(0, Game.Player(form, 2).fmode);
        }

        // The layout on the board: the one whose maze rows 1..5 it holds.
        private static int Layout(ClientGUI1 form)
        {
            // Compares ground on columns 2..12, rows 1..5 with each layout, where a nonzero layout
            // value v shows as ground v + 1 and zero as 0; returns the first match or -1. Dungeons
            // is indexed [d, y, x], gameBoard [x, y].
            for (int d = 0; d < form.MAXDUNGEON; d++)
            {
                bool same = true;
                for (int x = 2; x <= 12; x++)
                    for (int y = 1; y <= 5; y++)
                        same &= (int)form.gameBoard[x, y].Ground == (form.Dungeons[d, y, x] > 0 ? form.Dungeons[d, y, x] + 1 : 0);
                if (same)
                    return d;
            }
            return -1;
        }

        [Fact]
        public void TheFirstSevenDungeonsDrawDifferentLayoutsAndASecondGameStarts()
        {
            ClientGUI1 form = Game.Offline(1, 0);
            // Dungeon 0 from Offline plus dungeons 1..6 through NewLevel must give exactly the
            // layouts 0..6; a -1 from Layout would make the sorted set differ.
            var layouts = new System.Collections.Generic.HashSet<int> { Layout(form) };
            for (int dungeon = 1; dungeon < 7; dungeon++)
            {
                form.Dungeon = dungeon;
                form.NewLevel();
                layouts.Add(Layout(form));
            }
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, layouts.OrderBy(d => d));

            // NewGame runs on a background thread with a 5 s Join, so a call that never returns
            // fails the test instead of hanging it; afterwards Dungeon must be 0.
            Thread thread = new Thread(form.NewGame);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(5000), "NewGame returns");
            Assert.Equal(0, form.Dungeon);
        }
    }
}
