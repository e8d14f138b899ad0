using System;
using System.Threading;

namespace Tribes
{
    public partial class ClientGUI1 : System.Windows.Forms.Form
    {
        // Each player's keys, as ReadHiScoreInputDuo and ReadHiScoreInputQuartett read them, in
        // the order up, right, down, left, fire.
        private static readonly int[][][] DuoKeys =
        {
            new[] { new[] { 0xc8, 0x48 }, new[] { 0xcd, 0x4d }, new[] { 0xd0, 0x50 }, new[] { 0xcb, 0x4b }, new[] { 0x9d, 0x9c } },
            new[] { new[] { 0x11 }, new[] { 0x20 }, new[] { 0x1f }, new[] { 0x1e }, new[] { 0x39, 0x1d } },
        };
        private static readonly int[][][] QuartettKeys =
        {
            new[] { new[] { 0x48 }, new[] { 0x4d }, new[] { 0x50 }, new[] { 0x4b }, new[] { 0x9c } },
            new[] { new[] { 0x11 }, new[] { 0x20 }, new[] { 0x1f }, new[] { 0x1e }, new[] { 0x1d } },
            new[] { new[] { 0x17 }, new[] { 0x26 }, new[] { 0x25 }, new[] { 0x24 }, new[] { 0x39 } },
            new[] { new[] { 0xc8 }, new[] { 0xcd }, new[] { 0xd0 }, new[] { 0xcb }, new[] { 0x9d } },
        };
        // Escape toggles the pause.
        private const int PauseKey = 0x01;
        private bool bPauseKeyDown;

        /// <summary>
        /// Reads one player's keys and, where JoyStickMax reaches it, its stick (numbered as in
        /// the initials readers). Returns the direction pressed, 0 up to 3 left, or -1.
        /// </summary>
        private int ReadPlayerInput(int idx, out bool fire)
        {
            int[][] keys = bQuartett ? QuartettKeys[idx] : DuoKeys[idx];
            int stick = bQuartett ? 3 - idx : idx;
            int dir = -1;
            fire = false;
            if (JoyStickMax > stick)
            {
                ReadJoyStick(stick);
                int x = GetJoyX(stick);
                int y = GetJoyY(stick);
                // As in the initials readers, the Y axis gives left and right, the X axis up and down.
                if (x < -joymin) dir = 0;
                if (y > joymin) dir = 1;
                if (x > joymin) dir = 2;
                if (y < -joymin) dir = 3;
                fire = GetJoyFire1(stick) || GetJoyFire2(stick);
            }
            for (int k = 0; k < 5; k++)
            {
                foreach (int key in keys[k])
                {
                    if (CheckKey(key))
                    {
                        if (k == 4)
                            fire = true;
                        else
                            dir = k;
                    }
                }
            }
            return dir;
        }

        private void ReadPauseKey()
        {
            bool down = CheckKey(PauseKey);
            if (down && !bPauseKeyDown)
            {
                bPause = !bPause;
                if (TEST > 0)
                    Report("Pause " + bPause);
            }
            bPauseKeyDown = down;
        }

        // Attract phases: a player's fire key starts a game for that many players.
        private void ReadStartKeys()
        {
            switch (Phase)
            {
                case 2:
                case 3:
                case 4:
                case 5:
                case 16:
                case 17:
                case 18:
                    ReadImmediateData();
                    for (int i = 0; i < (bQuartett ? 4 : 2); i++)
                    {
                        bool fire;
                        ReadPlayerInput(i, out fire);
                        if (fire)
                        {
                            PlayerMax = i + 1;
                            HiScoreEntry = ((HiScoreTyp)HiScore[0]).Score;
                            bGameOver = false;
                            Phase = 6;
                            break;
                        }
                    }
                    break;
            }
        }

        public void ReadUserInput()
        {
            ReadImmediateData();
            ReadPauseKey();
            if (bPause)
                return;

            for (int i = 0; i < PlayerMax; i++)
            {
                bool fire;
                int dir = ReadPlayerInput(i, out fire);
                PlayerTyp player = (PlayerTyp)Player[i];
                switch (player.Modus)
                {
                    case 0:
                        // A waiting player walks in on any input, as its countdown does on its own.
                        if (dir >= 0 || fire)
                            player.Modus = 1;
                        break;
                    case 3:
                        if (dir >= 0)
                            player.dir2 = dir == player.dir ? -1 : dir;
                        // On a cell a new direction is taken before the next step, not after it.
                        player.bMove = dir >= 0 && (player.dir2 < 0 || player.dx != 0 || player.dy != 0);
                        if (fire && player.fmode == 0 && player.ShotReload == 0)
                        {
                            player.fmode = 1;
                            player.fdir = player.dir;
                            player.fx = player.x;
                            player.fy = player.y;
                            // The shot moves 8 pixels a step, so it starts on a multiple of 8 and
                            // reaches +-32 exactly.
                            player.fdx = player.dx - player.dx % 8;
                            player.fdy = player.dy - player.dy % 8;
                            player.FireCtr = 4;
                            player.ShotReload = 12;
                            player.ShotFrequency = 48000;
                            player.ShotSound = PlayFightSound(player.x, player.y, 7);
                        }
                        break;
                }
                Player[i] = player;
            }
        }

        // Phases 9, 11, 12 and 13: the pause key, and the pause holds the phase.
        public void ReadInterludeInput()
        {
            ReadImmediateData();
            ReadPauseKey();
            while (bPause && WorkerAlive)
            {
                Thread.Sleep(50);
                ReadImmediateData();
                ReadPauseKey();
            }
        }

        void ReadHiScoreInput()
        {
            if (bQuartett)
                ReadHiScoreInputQuartett();
            else
                ReadHiScoreInputDuo();
        }
    }
}
