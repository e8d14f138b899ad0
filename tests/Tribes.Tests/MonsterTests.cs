/*
 * Tests monster movement, shots and dungeon endings by stepping the game loop by hand on offline
 * forms. Each step increments form.Round and calls WorkMonsters. Tests either compare monster
 * records before and after a step or step until a condition holds. Records are read through Game
 * helpers, changed, and written back into form.Monster and form.Player.
 */
using System;
using Xunit;

namespace Tribes.Tests
{
    public class MonsterTests
    {
        /// <summary>
        /// Checks until before each step and runs at most `most` steps; a condition that is already
        /// true runs none, and one still false afterwards fails with "timed out".
        /// </summary>
        private static void Rounds(ClientGUI1 form, int most, Func<bool> until)
        {
            for (int i = 0; i < most && !until(); i++)
            {
                form.Round++;
                form.WorkMonsters();
            }
            Assert.True(until(), "timed out");
        }

        [Fact]
        public void MonstersWalkOnlyWhereTheWallsLetThemAndFireAtAPlayerInLine()
        {
            ClientGUI1 form = Game.Offline(1, 0);
            Game.PutPlayer(form, 7, 3, 0);
            ClientGUI1.PlayerTyp player = Game.Player(form, 0);
            player.PvsPImunCtr = int.MaxValue; // never killed here
            form.Player[0] = player;
            int crossings = 0;
            int shots = 0;
            for (int round = 0; round < 20000; round++)
            {
                // Monster records from before the round, so each can be compared with its state
                // after WorkMonsters.
                ClientGUI1.MonsterTyp[] before = (ClientGUI1.MonsterTyp[])form.Monster.ToArray(typeof(ClientGUI1.MonsterTyp));
                form.Round++;
                form.WorkMonsters();
                for (int i = 0; i < form.MonsterMax; i++)
                {
                    ClientGUI1.MonsterTyp a = before[i];
                    ClientGUI1.MonsterTyp b = Game.Monster(form, i);
                    // Movement is never diagonal: dx or dy is zero.
                    Assert.True(b.dx == 0 || b.dy == 0);
                    // A shot that starts this round (fmode 0 to 1) must point where the monster
                    // faces, and GetDir from the shot to the player at (7,3) must be twice fdir.
                    if (a.fmode == 0 && b.fmode == 1)
                    {
                        Assert.Equal(b.dir, b.fdir);
                        Assert.Equal(form.GetDir(b.fx, b.fy, 7, 3), b.fdir * 2);
                        shots++;
                    }
                    // Only monsters that were walking (Modus 0) and changed cell are checked
                    // against the walls.
                    if (a.Modus != 0 || (a.x == b.x && a.y == b.y))
                        continue;
                    Assert.InRange(b.x, 2, 12);
                    Assert.InRange(b.y, 1, 6);
                    // A jump of ten columns is the wrap between x 2 and x 12, allowed only from
                    // row 3.
                    if (Math.Abs(b.x - a.x) == 10)
                    {
                        Assert.Equal(3, a.y); // through a gate
                        continue;
                    }
                    // Recovers the step's direction index: 0 for y - 1, 1 for x + 1, 2 for y + 1,
                    // 3 for x - 1. FreeWay must return 0 for that direction from the old cell.
                    int dir = Array.FindIndex(new[] { a.y - 1 == b.y, a.x + 1 == b.x, a.y + 1 == b.y, a.x - 1 == b.x }, m => m);
                    Assert.Equal(0, form.FreeWay(a.x, a.y, dir, false));
                    crossings++;
                }
            }
            // More than 100 checked steps and at least one shot confirm that the checks above ran.
            Assert.True(crossings > 100);
            Assert.True(shots > 0);
        }

        [Fact]
        public void AMonstersShotKillsAPlayerAndCostsALifeButNotInDeathMatch()
        {
            // Runs the same setup without and with bDeathMatch; the shot starts at (5,4) with fdir
            // 1, on the player's row 4.
            foreach (bool deathMatch in new[] { false, true })
            {
                ClientGUI1 form = Game.Offline(1, 12);
                form.bDeathMatch = deathMatch;
                Game.PutPlayer(form, 9, 4, 0);
                int lives = Game.Player(form, 0).Live;
                // A monster far off in a corner, its shot in flight toward the player.
                Game.OnlyMonster(form, monster =>
                {
                    monster.Modus = 0;
                    monster.x = 2;
                    monster.y = 1;
                    monster.fmode = 1;
                    monster.fx = 5;
                    monster.fy = 4;
                    monster.fdir = 1;
                    return monster;
                });
                // Once the player reaches Modus 4, the shot must be spent (fmode 0), and a life is
                // lost only outside DeathMatch.
                Rounds(form, 200, () => Game.Player(form, 0).Modus == 4);
                Assert.Equal(0, Game.Monster(form, 0).fmode);
                Assert.Equal(deathMatch ? lives : lives - 1, Game.Player(form, 0).Live);
            }
        }

        [Fact]
        public void ADungeonClearedOfTheCommonTypesBringsTheWorlukAndThenPhase11()
        {
            ClientGUI1 form = Game.Offline(1, 1);
            int kills = 0;
            // The condition also does the killing. Each walking monster is set to Modus 1 with
            // CountDown 0, and stepping stops once bWorluk is set. Exactly 18 kills must empty the
            // Burwor, Garwor and Tohrwor counts and put the Worluk in slot 0.
            Rounds(form, 100000, () =>
            {
                for (int i = 0; i < form.MonsterMax && !form.bWorluk; i++)
                {
                    ClientGUI1.MonsterTyp monster = Game.Monster(form, i);
                    if (monster.Modus == 0)
                    {
                        // as WorkLaser leaves a monster that a shot has hit
                        monster.Modus = 1;
                        monster.CountDown = 0;
                        form.Monster[i] = monster;
                        kills++;
                    }
                }
                return form.bWorluk;
            });
            Assert.Equal(18, kills);
            Assert.Equal(0, form.Burwor + form.Garwor + form.Tohrwor);
            Assert.Equal((int)ClientGUI1.MonsterType.Worluk, Game.Monster(form, 0).Typ);
            // Waits until the Worluk is walking before it is killed.
            Rounds(form, 1000, () => Game.Monster(form, 0).Modus == 0);

            // as WorkLaser leaves a Worluk that a shot has killed
            ClientGUI1.MonsterTyp worluk = Game.Monster(form, 0);
            worluk.Modus = 4;
            worluk.CountDown = 100;
            form.Monster[0] = worluk;
            // Modus 4 with CountDown 100 must end the dungeon, reaching phase 11 within 1000
            // rounds.
            Rounds(form, 1000, () => form.Phase == 11);
        }

        [Fact]
        public void TheWorlukEscapesThroughAGateAndTheDungeonEndsWithoutDoubleScore()
        {
            // A lone walking Worluk at (7,5) with bDSD set; reaching bEscaped must clear bDSD, and
            // phase 11 still follows.
            ClientGUI1 form = Game.Offline(1, 1);
            Game.OnlyMonster(form, monster =>
            {
                monster.Modus = 0;
                monster.Typ = (int)ClientGUI1.MonsterType.Worluk;
                monster.x = 7;
                monster.y = 5;
                return monster;
            });
            form.bWorluk = true;
            form.bDSD = true;
            Rounds(form, 50000, () => form.bEscaped);
            Assert.False(form.bDSD);
            Rounds(form, 1000, () => form.Phase == 11);
        }
    }
}
