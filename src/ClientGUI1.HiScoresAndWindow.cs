/*
 * Lets each player enter three initials for a high-score entry, writes debug text to the form's
 * list box from any thread, lays out the window around the game surface D, and swaps a 24-entry
 * world high-score list with a web server. The two input readers poll keys and joysticks on each
 * call. Per-player detrigger counters slow a held input down to one step every five calls. Choices
 * go into both the player's PlayerTyp and the HiScore entry at its rank. LobbyLooker and
 * LobbyAdder run as worker threads that raise bInternetHiScoreLoading while they work. Both end in
 * GetInternetHighScores, which fills WorldHiScore from the reply of HttpPost and can move Phase
 * on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;






namespace Tribes
{
    public partial class ClientGUI1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// One high-score row: the score and three character codes. Locally chosen codes run 0 to
        /// 29, and codes read from the server end up 0 to 26 or higher.
        /// </summary>
        public struct HiScoreTyp
        {
            public int Score;
            public int Char1;
            public int Char2;
            public int Char3;
        }
        

        /// <summary>
        /// Per-monster record with the same position, direction, animation and shot fields as
        /// PlayerTyp, plus Typ, FireCtr and StealthCtr; this part of the class never reads it.
        /// </summary>
        public struct MonsterTyp
        {
            public int x;
            public int y;
            public int dx;
            public int dy;
            public int OldDir;
            public int dir;
            public int dir2;
            public int Modus;
            public int Typ;
            public int Animat;
            public bool bMove;
            public int FireCtr;
            public int fx;
            public int fy;
            public int fdx;
            public int fdy;
            public int fdir;
            public int fmode;
            public int CountDown;
            public int StealthCtr;
        }

        /// <summary>
        /// Per-player record. It is a struct, so code here edits a local copy and must store it
        /// back into Player for the change to last.
        /// </summary>
        public struct PlayerTyp
        {
            public int x;
            public int y;
            public int dx;
            public int dy;
            public int OldDir;
            public int dir;
            public int dir2;
            public int Modus;
            public int Live;
            public int CountDown;
            public int Score;
            public int Animat;
            public bool bMove;
            public int FireCtr;
            public int fx;
            public int fy;
            public int fdx;
            public int fdy;
            public int fdir;
            public int fmode;
            public int ShotSound;
            public int ShotSoundCtrCtr;
            public int ShotReload;
            public int ShotFrequency;
            public int PvsPImunCtr;
            /// <summary>
            /// Index into HiScore of this player's new entry; a negative value means the player has
            /// no entry and cannot confirm characters.
            /// </summary>
            public int HiScoreRank;
            /// <summary>
            /// Which of the three characters is being chosen: 0, 1 or 2, and 3 once all three are
            /// confirmed.
            /// </summary>
            public int HiScorePos;
            /// <summary>
            /// The character code currently shown for selection, kept in 0..29 by wrapping: 29 plus
            /// one gives 0, and 0 minus one gives 29.
            /// </summary>
            public int HiScoreValue;
            /// <summary>
            /// c1..c3 keep the confirmed codes, so LobbyAdder can upload them after entry ends.
            /// </summary>
            public int c1;
            public int c2;
            public int c3;
        }


        /// <summary>
        /// Four-player initials entry. Players 1 to 4 read sticks 3, 2, 1 and 0, each only if
        /// JoyStickMax counts enough sticks. Player 1 is handled whenever it has a rank. Player 2
        /// needs PlayerMax of at least 2. Players 3 and 4 also need bQuartett.
        /// </summary>
        void ReadHiScoreInputQuartett()
        {
            ReadImmediateData();

            bool WLeft = false;
            bool WRight = false;
            bool WUp = false;
            bool WDown = false;
            bool WFire = false;
            bool WFire2 = false;

            // The stick's y axis sets left and right, and its x axis sets up and down. A reading
            // must pass joymin in either direction to count, so small movements near centre set no
            // flag.
            if (JoyStickMax > 3)
            {
                ReadJoyStick(3);
                int x = GetJoyX(3);
                int y = GetJoyY(3);
                if (y < -joymin) WLeft = true;
                if (y > joymin) WRight = true;
                if (x < -joymin) WUp = true;
                if (x > joymin) WDown = true;
                WFire = GetJoyFire1(3);
                WFire2 = GetJoyFire2(3);
            }

            // P is a copy of player 1's record, and every branch below that changes it writes it
            // back into Player[0].
            PlayerTyp P = (PlayerTyp)Player[0];
            {
                {
                    if (P.HiScoreRank >= 0)
                    {
                        // The debounce counts down once per call. The branches below fire only
                        // when it is 0 and then reset it to 5, so a held input repeats every fifth
                        // call.
                        if (detrigger1 > 0) detrigger1--;
                        // Stepping down wraps. From HiScoreValue 0, one press gives -1, which
                        // becomes 29.
                        if (CheckKey(77) || CheckKey(72) || WDown || WLeft)
                        {
                            // The same counter guards down, up and confirm. If down and up are
                            // both held, down acts first and sets the counter to 5, so up does
                            // nothing in that call.
                            if (detrigger1 == 0)
                            {
                                detrigger1 = 5;
                                P.HiScoreValue--;
                                if (P.HiScoreValue < 0) P.HiScoreValue = 29;
                            }
                            Player[0] = P;
                        }
                        if (CheckKey(75) || CheckKey(80) || WUp || WRight)
                        {
                            if (detrigger1 == 0)
                            {
                                detrigger1 = 5;
                                P.HiScoreValue++;
                                if (P.HiScoreValue > 29) P.HiScoreValue = 0;
                            }
                            Player[0] = P;
                        }
                        // Confirming is gated by the same counter as movement. A confirm in the
                        // same call as a step only happens if neither direction branch has acted
                        // first.
                        if (CheckKey(0x9c) || WFire || WFire2)
                        {
                            if (detrigger1 == 0)
                            {
                                detrigger1 = 5;
                                PlayLobbySound(2);
                                // P2 is a copy of the HiScore row at this player's rank. The
                                // chained assignments below set both the row's character and the
                                // player's c field, and then the row is stored back.
                                HiScoreTyp P2 = (HiScoreTyp)HiScore[P.HiScoreRank];
                                // Positions 0 and 1 store the value, reset the selection to 0 and
                                // move on. Position 2 stores the last character and moves to 3
                                // without a reset. At 3 or above no case matches, so a press only
                                // plays the sound and stores the row unchanged.
                                switch (P.HiScorePos)
                                {
                                    case 0: P.c1 = P2.Char1 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                                    case 1: P.c2 = P2.Char2 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                                    case 2: P.c3 = P2.Char3 = P.HiScoreValue; P.HiScorePos++; break;
                                }
                                HiScore[P.HiScoreRank] = P2;
                            }
                            Player[0] = P;
                        }
                    }
                }
            }

            // Player 2's joystick flags are cleared first, so when no second stick exists, player
            // 1's stick readings cannot leak into this player.
            P = (PlayerTyp)Player[1];
            {
                {
                    if (PlayerMax >= 2 && P.HiScoreRank >= 0)
                    {
                        WLeft = false;
                        WRight = false;
                        WUp = false;
                        WDown = false;
                        WFire = false;
                        WFire2 = false;

                        if (JoyStickMax > 2)
                        {
                            ReadJoyStick(2);
                            int x = GetJoyX(2);
                            int y = GetJoyY(2);
                            if (y < -joymin) WLeft = true;
                            if (y > joymin) WRight = true;
                            if (x < -joymin) WUp = true;
                            if (x > joymin) WDown = true;
                            WFire = GetJoyFire1(2);
                            WFire2 = GetJoyFire2(2);
                        }

                        if (detrigger2 > 0) detrigger2--;
                        // For this player, confirm is tested before the two directions. With a
                        // shared counter, a confirm press wins over a step made in the same call.
                        if (CheckKey(0x1d) || (WFire | WFire2))
                        {
                            if (detrigger2 == 0)
                            {
                                PlayLobbySound(2);
                                detrigger2 = 5;
                                HiScoreTyp P2 = (HiScoreTyp)HiScore[P.HiScoreRank];
                                switch (P.HiScorePos)
                                {
                                    case 0: P.c1 = P2.Char1 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                                    case 1: P.c2 = P2.Char2 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                                    case 2: P.c3 = P2.Char3 = P.HiScoreValue; P.HiScorePos++; break;
                                }
                                HiScore[P.HiScoreRank] = P2;
                            }
                            Player[1] = P;
                        }
                        if (CheckKey(0x11) || CheckKey(0x20) || WLeft || WUp)
                        {
                            if (detrigger2 == 0)
                            {
                                detrigger2 = 5;
                                P.HiScoreValue--;
                                if (P.HiScoreValue < 0) P.HiScoreValue = 29;
                            }
                            Player[1] = P;
                        }
                        if (CheckKey(0x1f) || CheckKey(0x1e) || WRight || WDown)
                        {
                            if (detrigger2 == 0)
                            {
                                detrigger2 = 5;
                                P.HiScoreValue++;
                                if (P.HiScoreValue > 29) P.HiScoreValue = 0;
                            }
                            Player[1] = P;
                        }


                    }
                }
            }
            // Players 3 and 4 take input only in four-player mode, and each also needs PlayerMax
            // to reach its own number.
            if (bQuartett)
            {
                P = (PlayerTyp)Player[2];
                {
                    {
                        if (PlayerMax >= 3 && P.HiScoreRank >= 0)
                        {
                            WLeft = false;
                            WRight = false;
                            WUp = false;
                            WDown = false;
                            WFire = false;
                            WFire2 = false;

                            // Player 3 uses stick 1. JoyStickMax must be at least 2 for that stick
                            // to be read.
                            if (JoyStickMax > 1)
                            {
                                ReadJoyStick(1);
                                int x = GetJoyX(1);
                                int y = GetJoyY(1);
                                if (y < -joymin) WLeft = true;
                                if (y > joymin) WRight = true;
                                if (x < -joymin) WUp = true;
                                if (x > joymin) WDown = true;
                                WFire = GetJoyFire1(1);
                                WFire2 = GetJoyFire2(1);
                            }

                            // Player 3 has its own counter, detrigger3, so its input timing does
                            // not depend on players 1 and 2.
                            if (detrigger3 > 0) detrigger3--;
                            // Key 0x1d is player 2's confirm key in four-player mode, so only
                            // Space confirms for this player.
                            if (CheckKey(0x39) || (WFire | WFire2))
                            {
                                if (detrigger3 == 0)
                                {
                                    PlayLobbySound(2);
                                    detrigger3 = 5;
                                    HiScoreTyp P2 = (HiScoreTyp)HiScore[P.HiScoreRank];
                                    switch (P.HiScorePos)
                                    {
                                        case 0: P.c1 = P2.Char1 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                                        case 1: P.c2 = P2.Char2 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                                        case 2: P.c3 = P2.Char3 = P.HiScoreValue; P.HiScorePos++; break;
                                    }
                                    HiScore[P.HiScoreRank] = P2;
                                }
                                Player[2] = P;
                            }
                            if (CheckKey(0x17) || CheckKey(0x26) || WLeft || WUp)
                            {
                                if (detrigger3 == 0)
                                {
                                    detrigger3 = 5;
                                    P.HiScoreValue--;
                                    if (P.HiScoreValue < 0) P.HiScoreValue = 29;
                                }
                                Player[2] = P;
                            }
                            if (CheckKey(0x24) || CheckKey(0x25) || WRight || WDown)
                            {
                                if (detrigger3 == 0)
                                {
                                    detrigger3 = 5;
                                    P.HiScoreValue++;
                                    if (P.HiScoreValue > 29) P.HiScoreValue = 0;
                                }
                                Player[2] = P;
                            }
                        }
                    }
                }

                // Player 4 takes the lowest stick, 0, which is read whenever at least one stick
                // exists, and uses detrigger4.
                P = (PlayerTyp)Player[3];
                {
                    {
                        if (PlayerMax >= 4 && P.HiScoreRank >= 0)
                        {
                            WLeft = false;
                            WRight = false;
                            WUp = false;
                            WDown = false;
                            WFire = false;
                            WFire2 = false;

                            if (JoyStickMax > 0)
                            {
                                ReadJoyStick(0);
                                int x = GetJoyX(0);
                                int y = GetJoyY(0);
                                if (y < -joymin) WLeft = true;
                                if (y > joymin) WRight = true;
                                if (x < -joymin) WUp = true;
                                if (x > joymin) WDown = true;
                                WFire = GetJoyFire1(0);
                                WFire2 = GetJoyFire2(0);
                            }

                            if (detrigger4 > 0) detrigger4--;
                            // Confirm again comes before the two directions, as for players 2 and
                            // 3.
                            if (CheckKey(0x9d) || (WFire | WFire2))
                            {
                                if (detrigger4 == 0)
                                {
                                    PlayLobbySound(2);
                                    detrigger4 = 5;
                                    HiScoreTyp P2 = (HiScoreTyp)HiScore[P.HiScoreRank];
                                    switch (P.HiScorePos)
                                    {
                                        case 0: P.c1 = P2.Char1 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                                        case 1: P.c2 = P2.Char2 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                                        case 2: P.c3 = P2.Char3 = P.HiScoreValue; P.HiScorePos++; break;
                                    }
                                    HiScore[P.HiScoreRank] = P2;
                                }
                                Player[3] = P;
                            }
                            if (CheckKey(0xcb) || CheckKey(0xd0) || WLeft || WUp)
                            {
                                if (detrigger4 == 0)
                                {
                                    detrigger4 = 5;
                                    P.HiScoreValue--;
                                    if (P.HiScoreValue < 0) P.HiScoreValue = 29;
                                }
                                Player[3] = P;
                            }
                            if (CheckKey(0xc8) || CheckKey(0xcd) || WRight || WDown)
                            {
                                if (detrigger4 == 0)
                                {
                                    detrigger4 = 5;
                                    P.HiScoreValue++;
                                    if (P.HiScoreValue > 29) P.HiScoreValue = 0;
                                }
                                Player[3] = P;
                            }
                        }
                    }
                }
            }
        }






        /// <summary>
        /// Two-player version of initials entry. Here player 1 reads stick 0 and player 2 reads
        /// stick 1. Player 1 is always read but confirms a letter only with a rank; player 2 is
        /// read only when PlayerMax is exactly 2 and it has a rank.
        /// </summary>
        void ReadHiScoreInputDuo()
        {
            // Unlike the four-player version, player 1's movement here does not check HiScoreRank.
            // Only confirming requires a rank.
            ReadImmediateData();

            bool WLeft = false;
            bool WRight = false;
            bool WUp = false;
            bool WDown = false;
            bool WFire = false;
            bool WFire2 = false;
            
            
            
            // In two-player mode, player 1 takes stick 0, the stick that player 4 uses in
            // ReadHiScoreInputQuartett.
            if (JoyStickMax > 0)
            {
                ReadJoyStick(0);
                int x = GetJoyX(0);
                int y = GetJoyY(0);
                if (y < -joymin) WLeft = true;
                if (y > joymin) WRight = true;
                if (x < -joymin) WUp = true;
                if (x > joymin) WDown = true;
                WFire = GetJoyFire1(0);
                WFire2 = GetJoyFire2(0);
            }

            // One counter guards all three of player 1's actions. Each direction branch below
            // reads its own fresh copy of Player[0] and stores it back.
            if (detrigger1 > 0) detrigger1--;
            // Each direction accepts two keys per arrow plus two stick flags, so several different
            // inputs step the same way.
            if (CheckKey(0xc8) || CheckKey(0x48) || CheckKey(0xcd) || CheckKey(0x4d) || WDown || WLeft)
            {
                PlayerTyp P = (PlayerTyp)Player[0];
                if (detrigger1 == 0)
                {
                    detrigger1 = 5;
                    P.HiScoreValue--;
                    if (P.HiScoreValue < 0) P.HiScoreValue = 29;
                }
                Player[0] = P;
            }
            if (CheckKey(0xd0) || CheckKey(0x50) || CheckKey(0xcb) || CheckKey(0x4b) || WUp || WRight)
            {
                PlayerTyp P = (PlayerTyp)Player[0];
                if (detrigger1 == 0)
                {
                    detrigger1 = 5;
                    P.HiScoreValue++;
                    if (P.HiScoreValue > 29) P.HiScoreValue = 0;
                }
                Player[0] = P;
            }
            // The record is written back even when nothing changed, which is harmless because P is
            // an unchanged copy.
            if (CheckKey(0x9d) || CheckKey(0x9c) || WFire || WFire2)
            {
                PlayerTyp P = (PlayerTyp)Player[0];
                // As in ReadHiScoreInputQuartett, a player without a rank types no initials.
                if (detrigger1 == 0 && P.HiScoreRank >= 0)
                {
                    detrigger1 = 5;
                    PlayLobbySound(2);
                    HiScoreTyp P2 = (HiScoreTyp)HiScore[P.HiScoreRank];
                    switch (P.HiScorePos)
                    {
                        case 0: P.c1 = P2.Char1 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                        case 1: P.c2 = P2.Char2 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                        case 2: P.c3 = P2.Char3 = P.HiScoreValue; P.HiScorePos++; break;
                    }
                    HiScore[P.HiScoreRank] = P2;
                }
                Player[0] = P;
            }


            // Player 2 is handled only when PlayerMax is exactly 2. Its rank is checked once here,
            // so the confirm branch below does not test it again.
            if (PlayerMax == 2 && ((PlayerTyp)Player[1]).HiScoreRank >= 0)
            {
                WLeft = false;
                WRight = false;
                WUp = false;
                WDown = false;
                WFire = false;
                WFire2 = false;

                if (JoyStickMax > 1)
                {
                    ReadJoyStick(1);
                    int x = GetJoyX(1);
                    int y = GetJoyY(1);
                    if (y < -joymin) WLeft = true;
                    if (y > joymin) WRight = true;
                    if (x < -joymin) WUp = true;
                    if (x > joymin) WDown = true;
                    WFire = GetJoyFire1(1);
                    WFire2 = GetJoyFire2(1);
                }

                if (detrigger2 > 0) detrigger2--;
                // Space and key 0x1d both confirm here, because in two-player mode no third player
                // shares key 0x1d.
                if (CheckKey(0x39) || CheckKey(0x1d) || (WFire | WFire2))
                {
                    PlayerTyp P = (PlayerTyp)Player[1];
                    if (detrigger2 == 0)
                    {
                        PlayLobbySound(2);
                        detrigger2 = 5;
                        HiScoreTyp P2 = (HiScoreTyp)HiScore[P.HiScoreRank];
                        switch (P.HiScorePos)
                        {
                            case 0: P.c1 = P2.Char1 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                            case 1: P.c2 = P2.Char2 = P.HiScoreValue; P.HiScoreValue = 0; P.HiScorePos++; break;
                            case 2: P.c3 = P2.Char3 = P.HiScoreValue; P.HiScorePos++; break;
                        }
                        HiScore[P.HiScoreRank] = P2;
                    }
                    Player[1] = P;
                }
                // A step down from 0 wraps to 29, the same rule every player follows.
                if (CheckKey(0x11) || CheckKey(0x20) || WLeft || WUp)
                {
                    PlayerTyp P = (PlayerTyp)Player[1];
                    if (detrigger2 == 0)
                    {
                        detrigger2 = 5;
                        P.HiScoreValue--;
                        if (P.HiScoreValue < 0) P.HiScoreValue = 29;
                    }
                    Player[1] = P;
                }
                if (CheckKey(0x1f) || CheckKey(0x1e) || WRight || WDown)
                {
                    PlayerTyp P = (PlayerTyp)Player[1];
                    if (detrigger2 == 0)
                    {
                        detrigger2 = 5;
                        P.HiScoreValue++;
                        if (P.HiScoreValue > 29) P.HiScoreValue = 0;
                    }
                    Player[1] = P;
                }
            }
        }


        #region Report()

        /// <summary>
        /// Has the same signature as Report, so Report can pass itself to Invoke.
        /// </summary>
        delegate void  SetTextCallback(string text);


        // (cross-thread) Debug output to display form..
        public void Report(String text)
        {
            // Logs only while WorkerAlive is set and TEST is positive. The empty catch discards
            // any exception, so Report never throws to its caller, on any thread.
            try
            {
                if (WorkerAlive)
                {
                    if (TEST > 0)
                    {
                        // From a worker thread, Invoke runs Report again on the list box's UI
                        // thread. There InvokeRequired is false, so the else branch adds the text.
                        if (lst_Report.InvokeRequired)
                        {
                            SetTextCallback d = new SetTextCallback(Report);
                            lst_Report.Invoke(d, new object[] { text });
                        }
                        else
                        {
                            // Inserting at index 0 puts the newest message at the top. When
                            // checkBox_List is unchecked, the message is dropped.
                            if (checkBox_List.Checked)
                                lst_Report.Items.Insert(0, text);
                        }
                    }
                }

            }
            catch
            {
            }
        }
        #endregion
        #region ButtonClean & Button7

        // Clean listbox
        private void buttonClean_Click(object sender, System.EventArgs e)
        {
            lst_Report.Items.Clear();
        }

        private void button7_Click(object sender, System.EventArgs e)
        {
            // Only changes the shared Phase value; the handler does nothing else.
            Phase = 12;

        }
        #endregion
        #region ClientGUI1_Resize & ClientGUI1_Activated & ClientGUI1_FormClosed

        // Maximize: black borderless window
        // otherwise: form window with title border
        private void ClientGUI1_Resize(object sender, System.EventArgs e)
        {
            // Borderless when maximized, and a fixed 3D border with the icon in every other state.
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.ShowIcon = false;
            }
            else
            {
                this.FormBorderStyle = FormBorderStyle.Fixed3D;
                this.ShowIcon = true;
            }
            // The size is appended with no separator after the word, for example "Resized540x380".
            Report("Resized" + this.Width + "x" + this.Height);
        }

        private void ClientGUI1_Activated(object sender, System.EventArgs e)
        {
        }



        #endregion




        // Grab entries from internet server
        public void GetInternetHighScores()
        {
            // Returns without change if HttpPost gives null. It expects a reply of at least three
            // lines, whose third line holds the records.
            String ret = HttpPost("http://www.halloffame.example/GetGreatHallOfFame.php", "benutzer=USER_PLACEHOLDER&pass=PASSWORD_PLACEHOLDER");
            if (ret != null)
            {
                 // Splits on '\n' only. Any '\r' before a line break stays at the end of that
                 // line.
                 String[] ret0 = ret.Split('\n');
                if (ret0.Length >= 3)
                {
                    // Records are separated by commas, and each record is
                    // "char1;char2;char3;score".
                    String text = ret0[2];
                    if (text != null)
                    {
                        if (text.Length > 0)
                        {
                            String[] tok = text.Split(',');
                            if (tok.Length >= 1)
                            {
                                // Only the first 24 records are used, filling WorldHiScore[0..23].
                                // Extra records are ignored. If fewer arrive, the later entries
                                // keep their old values.
                                for (int i = 0; i < tok.Length; i++)
                                {
                                    if (i < 24)
                                    {
                                        String[] tok2 = tok[i].Split(';');
                                        // A record with fewer than four fields is skipped, and
                                        // that slot keeps its previous contents.
                                        if (tok2.Length >= 4)
                                        {
                                            HiScoreTyp HS = (HiScoreTyp)WorldHiScore[i];
                                            Report(tok[i]);

                                            // Convert.ToInt32 throws on text that is not a number.
                                            // The exception leaves this method and is caught and
                                            // reported by LobbyLooker or LobbyAdder.
                                            HS.Score = Convert.ToInt32(tok2[3]);

                                            // A server code of n > 0 becomes n - 1, and 0 becomes
                                            // 26. For example, "3;0;12;054000" gives Char1 2,
                                            // Char2 26, Char3 11 and Score 54000.
                                            HS.Char1 = Convert.ToInt32(tok2[0]);
                                            if (HS.Char1 > 0)
                                                HS.Char1--;
                                            else
                                                HS.Char1 = 26;
                                            
                                            HS.Char2 = Convert.ToInt32(tok2[1]);
                                            if (HS.Char2 > 0)
                                                HS.Char2--;
                                            else
                                                HS.Char2 = 26;
                                            
                                            HS.Char3 = Convert.ToInt32(tok2[2]);
                                            if (HS.Char3 > 0)
                                                HS.Char3--;
                                            else
                                                HS.Char3 = 26;

                                            WorldHiScore[i] = HS;
                                        }
                                    }
                                }
                            }
                        }
                        // Set even when the third line is empty, so "loaded" means a reply of
                        // three or more lines came back, not that any record was parsed.
                        bInternetHiScoreLoaded = true;
                        PlayLobbySound(25);
                        // From Phase 2, 3, 4, 16 or 17, a successful load moves Phase to 18. Any
                        // other phase stays as it is.
                        if (Phase == 2 ||
                            Phase == 3 ||
                            Phase == 4 ||
                            Phase == 16 ||
                            Phase == 17)
                        {
                            Phase = 18;
                        }
                    }
                }
            }
        }



        // Thread: get world hi score from internet server
        public void LobbyLooker()
        {
            // Thread body for a read-only fetch. bInternetHiScoreLoading is set for the duration
            // and is cleared on both the normal and the exception path.
            try
            {
                Report("-PHP Lobby Thread started.");
                Report("Connecting InterNet..");
                bInternetHiScoreLoading = true;
                GetInternetHighScores();
                bInternetHiScoreLoading = false;
            }
            catch (Exception e)
            {
                // The flag must be cleared here too; otherwise a failed fetch would leave it set.
                bInternetHiScoreLoading = false;
                Report("Exception: " + e.Message);
            }
            Report("-PHP Lobby Thread ended.");
        }



        // Thread: upload hiscore to internet server
        public void LobbyAdder()
        {
            // Thread body that uploads each qualifying player's score and then reloads the world
            // list, with the same loading flag and error handling as LobbyLooker.
            try
            {
                Report("-PHP Lobby Thread started.");
                bInternetHiScoreLoading = true;
                // Upload hiscore
                for (int i = 0; i < PlayerMax; i++)
                {
                    PlayerTyp P = (PlayerTyp)Player[i];
                    // The threshold is the 24th and lowest list entry. The list is not updated
                    // inside the loop, so every player is compared against the same value.
                    HiScoreTyp PP = (HiScoreTyp)WorldHiScore[23];
                    if (P.Score > PP.Score)
                    {
                        // The score is padded with zeros to six digits: 4500 becomes "004500".
                        // Longer scores are sent as they are.
                        String SC = "" + P.Score;
                        while (SC.Length < 6) 
                            SC = "0" + SC;

                        // Each code is sent plus one, which GetInternetHighScores undoes by
                        // subtracting one. A code of 5 goes up as 6 and comes back as 5. The reply
                        // is ignored.
                        HttpPost("http://www.halloffame.example/AddGreatHallOfFame.php", "Leader=" + (P.c1 + 1) + 
                                                                                          "&Tribe=" + (P.c2 + 1) + 
                                                                                          "&Difficulty=" + (P.c3 + 1) + 
                                                                                          "&Fame=" + SC );
                    }
                }

                // Get hiscore
                GetInternetHighScores();

                bInternetHiScoreLoading = false;
            }
            catch (Exception e)
            {
                bInternetHiScoreLoading = false;
                Report("Exception: " + e.Message);
            }
            Report("-PHP Lobby Thread ended.");
        }


        /// <summary>
        /// Sends parameters as a form-encoded POST body and returns the trimmed reply text, or null
        /// on a WebException. Other exception types reach the caller.
        /// </summary>
        private string HttpPost(string uri, string parameters)
        {
            // parameters: name1=value1&name2=value2	
            WebRequest webRequest = WebRequest.Create(uri);
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Method = "POST";
            // Parameters are not URL-encoded here, so callers must pass ready-made name=value
            // pairs. Encoding.ASCII turns any non-ASCII character into '?'.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(parameters);
            System.IO.Stream os = null;
            // A WebException while sending is swallowed. The finally block still closes the
            // request stream, and the code goes on to ask for a response anyway.
            try
            { // send the Post
                webRequest.ContentLength = bytes.Length;   //Count bytes to send
                os = webRequest.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);         //Send it
            }
            catch (WebException)
            {
            }
            finally
            {
                if (os != null)
                {
                    os.Close();
                }
            }
            try
            { // get the response
                // A failure at this point, such as an HTTP error status raised as a WebException,
                // ends in the catch below and the method returns null.
                WebResponse webResponse = webRequest.GetResponse();
                if (webResponse == null)
                { return null; }
                System.IO.StreamReader sr =
                 new System.IO.StreamReader(webResponse.GetResponseStream());
                // Trim removes leading and trailing whitespace, including a final line break,
                // before the caller splits the reply into lines.
                string reply = sr.ReadToEnd().Trim();
                // Closing the response frees its connection for the next request.
                webResponse.Close();
                return reply;
            }
            catch (WebException)
            {
            }
            return null;
        }




        /// <summary>
        /// Posts 24 entries with all three codes at 0, which GetInternetHighScores later reads back
        /// as 26, 26, 26.
        /// </summary>
        void FillWorldHiScore()
        {
            for (int i = 0; i < 24; i++)
            {
                // Scores climb by 2500 from 50000 (i = 0) to 107500 (i = 23). Each already has
                // five or more digits, so the padding turns 50000 into "050000".
                String SC = "" + (50000 + i * 2500);
                while (SC.Length < 6) 
                    SC = "0" + SC;
                HttpPost("http://www.halloffame.example/AddGreatHallOfFame.php", "Leader=0&Tribe=0&Difficulty=0&Fame=" + SC);
            }
        }

        private void ClientGUI1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }


        // on initially showing this form, fit window and display monitor border and game inside
        private void ClientGUI1_Shown(object sender, EventArgs e)
        {
            // Sizes the form once when it is first shown and places D inside it. Nothing happens
            // while D is null.
            if (D != null)
            {
                
                // In full mode the form is set to 400x300 and D is not moved.
                if (bFull)
                {
                    this.Width = 400;
                    this.Height = 300;
                }
                else
                {
                    if (bDoubleSize)
                    {
                        this.Width = 1020;
                        this.Height = 720; // 320 * 2
                        Point P2 = new Point(0, 0);
                        // D is centred vertically below a 20-pixel band at the top. With a D 640
                        // high, Y is Top + 20 + (720 - 20 - 640) / 2 = Top + 50.
                        P2.Y = (this.Top + 20 + (this.Height - 20 - D.Height) / 2);
                        if (TEST > 0)
                        {
                            // With TEST above zero, D sits 245 pixels from the left edge instead
                            // of being centred.
                            P2.X = (this.Left + (245));
                        }
                        else
                        {
                            P2.X = (this.Left + (this.Width - D.Width) / 2);
                        }
                        D.Location = P2;
                    }
                    else
                    {
                        // Four-player mode adds 64 pixels of height, making the form 444 high
                        // instead of 380.
                        this.Width = 540;
                        if (bQuartett)
                            this.Height = 380 + 64;
                        else
                            this.Height = 380;
                        Point P2 = new Point(0, 0);
                        // The extra 64 pixels are taken out of the centring, so both modes give Y
                        // = Top + 40: (380 - 20 - 320) / 2 = 20 and (444 - 20 - 320 - 64) / 2 =
                        // 20.
                        if (bQuartett)
                            P2.Y = (this.Top + 20 + (this.Height - 20 - (320 ) - 64) / 2);
                        else
                            P2.Y = (this.Top + 20 + (this.Height - 20 - (320 )) / 2);
                        if (TEST > 0)
                        {
                            P2.X = (this.Left + (245));
                        }
                        else
                        {
                            // The 480-wide area is centred: X is Left + (540 - 480) / 2 = Left +
                            // 30.
                            P2.X = (this.Left + (this.Width - (480)) / 2);
                        }
                        D.Location = P2;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same sizing and placement as ClientGUI1_Shown on every move so that D follows
        /// the form. Because there is no bFull branch, the windowed sizes are applied even in full
        /// mode.
        /// </summary>
        private void ClientGUI1_Move(object sender, EventArgs e)
        {
            if (D != null)
            {
                if (bDoubleSize)
                {
                    this.Width = 1020;
                    this.Height = 720; // 320 * 2
                    Point P2 = new Point(0, 0);
                    P2.Y = (this.Top + 20 + (this.Height - 20 - D.Height) / 2);
                    if (TEST > 0)
                    {
                        P2.X = (this.Left + (245));
                    }
                    else
                    {
                        P2.X = (this.Left + (this.Width - D.Width) / 2);
                    }
                    D.Location = P2;
                }
                else
                {
                    this.Width = 540;
                    if (bQuartett)
                        this.Height = 380 + 64;
                    else
                        this.Height = 380;
                    Point P2 = new Point(0, 0);
                    if (bQuartett)
                        P2.Y = (this.Top + 20 + (this.Height - 20 - (320) - 64) / 2);
                    else
                        P2.Y = (this.Top + 20 + (this.Height - 20 - (320)) / 2);
                    if (TEST > 0)
                    {
                        P2.X = (this.Left + (245));
                    }
                    else
                    {
                        P2.X = (this.Left + (this.Width - (480)) / 2);
                    }
                    D.Location = P2;
                }
            }
        }




        /// <summary>
        /// Named tile indices; the numbering has gaps, and None is -1.
        /// </summary>
        public enum TileIndex
        {
            None = -1,
            Stern1 = 0,
            Stern2 = 1,
            DoppelStern = 2,
            // Ground values are wall codes plus one (FreeWay reads Ground - 1). A corner a player
            // has just entered is closed again: Free1..Free4 at (12,6), (2,6), (2,1), (12,1).
            Free2 = 9,
            Free4 = 10,
            Free1 = 11,
            Free3 = 12,
            // While a player walks in, its corner opens toward the entry cell: one wall, left
            // in column 2 and right in column 12.
            Bridge1_5 = 14,
            Bridge2_6 = 16,
            // The open west and east gates at (1,3) and (13,3).
            Gittertor = 17,
            Gittertor2 = 19,
            // Life markers of players 2 and 1.
            PfeilLauf1_h = 21,
            PfeilLauf1_v = 22,
            Questionmark = 44,
            Sphinx = 45,
        }

        /// <summary>
        /// A tile placed at a three-dimensional position with a colour. TileIndex is a plain int
        /// here, not the enum.
        /// </summary>
        public struct TileInstance
        {
            public int TileIndex;
            public float X;
            public float Y;
            public float Z;
            public Color Color;
        }

        /// <summary>
        /// One map cell, with a tile index for each of its three layers.
        /// </summary>
        public struct TileLocation
        {
            public TileIndex Ground;
            public TileIndex Middle;
            public TileIndex Foreground;
        }

    }
}
