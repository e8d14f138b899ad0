using System;

namespace Tribes
{
    public partial class ClientGUI1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs the monsters every round of phase 10. Modus 0 walks, shoots and kills; 1 runs the
        /// explosion, then the slot comes back as the next type (0, 1, 2) or stays out (5); 2 is a
        /// killed Worluk that comes back as the Wizard; 3 materialises at a new cell; 4 counts
        /// down and ends the dungeon. When every slot is out, the Worluk comes.
        /// </summary>
        public void WorkMonsters()
        {
            // Faster with every kill; at the top speed the step doubles.
            MonsterRound = Math.Max(2, 8 - MonsterCtr / 2);
            MonsterStep = MonsterCtr >= 14 ? 2 : 1;
            bFastest = MonsterStep == 2;
            // The beat keeps pace with the monsters.
            if (++SoundCtr >= MonsterRound * 24)
            {
                SoundCtr = 0;
                PlayFightSound2(7, 0, 8);
            }

            bool allOut = true;
            for (int i = 0; i < MonsterMax; i++)
            {
                MonsterTyp monster = (MonsterTyp)Monster[i];
                switch (monster.Modus)
                {
                    case 0:
                        if (Round % (monster.Typ == (int)MonsterType.Worluk ? 2 : MonsterRound) == 0)
                            MoveMonster(ref monster);
                        if (Round % 4 == 0)
                        {
                            if (monster.StealthCtr > 0)
                                monster.StealthCtr--;
                            MonsterShot(ref monster);
                        }
                        break;
                    case 1:
                        if (Round % 4 == 0 && ++monster.CountDown >= 29)
                        {
                            switch (monster.Typ)
                            {
                                case 0: Burwor--; Garwor++; break;
                                case 1: Garwor--; Tohrwor++; break;
                                case 2: Tohrwor--; break;
                            }
                            monster.Modus = 5;
                            if (monster.Typ < 2)
                            {
                                monster.Typ++;
                                PlaceMonster(ref monster);
                            }
                        }
                        break;
                    case 2:
                        monster.Typ = (int)MonsterType.Wizard;
                        PlaceMonster(ref monster);
                        if (TEST > 0)
                            Report("Wizard");
                        break;
                    case 3:
                        if (Round % 4 == 0 && ++monster.CountDown >= 30)
                        {
                            monster.Modus = 0;
                            monster.dir = MonsterDir(monster);
                        }
                        break;
                    case 4:
                        if (Round % 4 == 0 && --monster.CountDown <= 0 && Phase == 10)
                        {
                            if (TEST > 0)
                                Report("Dungeon " + (Dungeon + 1) + " done");
                            Phase = 11;
                        }
                        break;
                }
                if (monster.Modus != 5)
                    allOut = false;
                Monster[i] = monster;
            }

            if (allOut && !bWorluk)
            {
                MonsterTyp worluk = (MonsterTyp)Monster[0];
                worluk.Typ = (int)MonsterType.Worluk;
                PlaceMonster(ref worluk);
                Monster[0] = worluk;
                bWorluk = true;
                WorlukSound = PlayLoopSound(worluk.x, worluk.y, 11);
                if (TEST > 0)
                    Report("Worluk");
            }
        }

        // A monster comes back at a random cell of the maze and materialises there (Modus 3).
        private void PlaceMonster(ref MonsterTyp monster)
        {
            monster.x = RandNext(2, 13);
            monster.y = RandNext(1, 7);
            monster.dx = 0;
            monster.dy = 0;
            monster.fmode = 0;
            monster.StealthCtr = 0;
            monster.CountDown = 0;
            monster.Modus = 3;
        }

        // Free to leave (x, y) in dir toward a cell of the maze or a gate.
        private bool MonsterWay(int x, int y, int dir)
        {
            return FreeWay(x, y, dir, false) == 0
                   && FreeWay(x + dirx[dir * 2], y + diry[dir * 2], dir, false) != 4
                   && y + diry[dir * 2] >= 1;
        }

        // Mostly straight on, now and then a random free way; the Worluk makes for the gate on
        // its side, first to row 3, then outward.
        private int MonsterDir(MonsterTyp monster)
        {
            int dir = monster.dir;
            if (monster.Typ == (int)MonsterType.Worluk && RandNext(3) != 0)
                dir = monster.y > 3 ? 0 : monster.y < 3 ? 2 : monster.x < 7 ? 3 : 1;
            else if (RandNext(4) == 0)
                dir = -1;
            while (dir < 0 || !MonsterWay(monster.x, monster.y, dir))
                dir = GetFreeDir(monster.x, monster.y);
            return dir;
        }

        private void MoveMonster(ref MonsterTyp monster)
        {
            if (monster.dx == 0 && monster.dy == 0)
            {
                monster.dir = MonsterDir(monster);
                if ((monster.Typ == 1 || monster.Typ == 2) && monster.StealthCtr == 0 && RandNext(6) == 0)
                    monster.StealthCtr = 100;
                MonsterFire(ref monster);

                int way = FreeWay(monster.x + dirx[monster.dir * 2], monster.y + diry[monster.dir * 2], monster.dir, false);
                if (way == 2 || way == 3)
                {
                    if (monster.Typ == (int)MonsterType.Worluk)
                    {
                        // Through the gate: the dungeon ends without double score.
                        bEscaped = true;
                        bDSD = false;
                        if (WorlukSound >= 0 && GetSoundlistCount() > WorlukSound)
                            StopSound(WorlukSound);
                        WorlukSound = -1;
                        monster.Modus = 4;
                        monster.CountDown = 100;
                        if (TEST > 0)
                            Report("Worluk escaped");
                    }
                    else
                        monster.x = way == 2 ? monster.x + 10 : monster.x - 10;
                    return;
                }
            }

            // Steps divide 32, so a cell is crossed at +-32 exactly.
            int step = monster.Typ == (int)MonsterType.Worluk ? 2 : MonsterStep;
            if (monster.dx % step != 0 || monster.dy % step != 0)
                step = 1;
            monster.dx += dirx[monster.dir * 2] * step;
            monster.dy += diry[monster.dir * 2] * step;
            CrossCell(ref monster.x, ref monster.dx);
            CrossCell(ref monster.y, ref monster.dy);
            monster.Animat = (Math.Abs(monster.dx) + Math.Abs(monster.dy)) / 11 % 3;
        }

        // An offset that reaches +-32 moves on to the next cell.
        private static void CrossCell(ref int cell, ref int offset)
        {
            if (Math.Abs(offset) == 32)
            {
                cell += offset / 32;
                offset = 0;
            }
        }

        // Fires at a player in its line ahead, one shot at a time; the Worluk does not fire.
        private void MonsterFire(ref MonsterTyp monster)
        {
            if (monster.fmode > 0 || monster.Typ == (int)MonsterType.Worluk)
                return;
            for (int j = 0; j < PlayerMax; j++)
            {
                PlayerTyp player = (PlayerTyp)Player[j];
                if (player.Modus == 3 && (player.x == monster.x || player.y == monster.y)
                    && GetDir4(monster.x, monster.y, player.x, player.y) == monster.dir * 2 && RandNext(4) == 0)
                {
                    monster.fmode = 1;
                    monster.fdir = monster.dir;
                    monster.fx = monster.x;
                    monster.fy = monster.y;
                    monster.fdx = 0;
                    monster.fdy = 0;
                    PlayFightSound(monster.x, monster.y, 9);
                    return;
                }
            }
        }

        // Moves the monster's shot 8 pixels, as WorkLaser moves the players' shots; the shot or
        // the monster's touch kills a player in Modus 3 that PvsPImunCtr does not protect.
        private void MonsterShot(ref MonsterTyp monster)
        {
            if (monster.fmode > 0)
            {
                if (FreeWay(monster.fx, monster.fy, monster.fdir, false) == 0
                    && FreeWay(monster.fx + dirx[monster.fdir * 2], monster.fy + diry[monster.fdir * 2], monster.fdir, false) < 2)
                {
                    monster.fdx += dirx[monster.fdir * 2] * 8;
                    monster.fdy += diry[monster.fdir * 2] * 8;
                    CrossCell(ref monster.fx, ref monster.fdx);
                    CrossCell(ref monster.fy, ref monster.fdy);
                }
                else
                    monster.fmode = 0;
            }

            for (int j = 0; j < PlayerMax; j++)
            {
                PlayerTyp player = (PlayerTyp)Player[j];
                if (player.Modus != 3 || player.PvsPImunCtr > 0)
                    continue;
                int px = player.x * tileWidth + player.dx;
                int py = player.y * tileHeight + player.dy;
                int sx = monster.fx * tileWidth + monster.fdx + 16;
                int sy = monster.fy * tileHeight + monster.fdy + 16;
                bool shot = monster.fmode > 0 && sx >= px + 3 && sx <= px + 28 && sy >= py + 3 && sy <= py + 28;
                bool touch = Math.Abs(monster.x * tileWidth + monster.dx - px) < 26 && Math.Abs(monster.y * tileHeight + monster.dy - py) < 26;
                if (shot || touch)
                {
                    if (shot)
                        monster.fmode = 0;
                    player.Modus = 4;
                    player.CountDown = 0;
                    if (!bDeathMatch)
                        player.Live = player.Live - 1;
                    player.fmode = 0;
                    PlayFightSound(player.x, player.y, 6);
                    if (TEST > 0)
                        Report("Player " + (j + 1) + " killed");
                    Player[j] = player;
                }
            }
        }
    }
}
