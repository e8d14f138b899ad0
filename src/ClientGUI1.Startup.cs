/*
 * Reads the appSettings switches, opens the drawing window sized for two or four players, starts
 * graphics, sound and input, and builds the high-score tables with the saved local rows. It then
 * hands play to a background game thread that starts in phase 16. A form timer draws the scene
 * that the current Phase calls for, services sound and watches the start keys. Closing clears
 * WorkerAlive, then waits for the game thread before the devices are released.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Draw;

namespace Tribes
{
    public partial class ClientGUI1 : System.Windows.Forms.Form
    {
        // Board of MAXX x MAXY cells of 32 pixels: the maze is columns 2..12, rows 1..6; row 7
        // holds the entries, the life columns and the banner; rows 8 and 9 the scores and radar.
        public const int MAXX = 15;
        public const int MAXY = 10;
        /// <summary>
        /// Indexed [x, y], so 15 columns by 10 rows.
        /// </summary>
        public TileLocation[,] gameBoard = new TileLocation[MAXX, MAXY];
        public float zoomFactor = 1.0f;
        // Anzahl der Dungeonbilder: 450 board tiles, then eight pictures of 150 tiles.
        public int TotalTiles = 1650;
        public int MAXDUNGEON = 20;
        public bool[] DungeonsDone = new bool[15];
        public int Round;

        public bool bFull;
        public bool bQuartett;
        public bool bStart;

        // Dead zone of the joystick axes.
        public int joymin = 500;
        // Eight-way steps and angles, clockwise from 0 up; four-way directions read them at dir*2.
        public int[] dirx = { 0, 1, 1, 1, 0, -1, -1, -1 };
        public int[] diry = { -1, -1, 0, 1, 1, 1, 0, -1 };
        public float[] dirz = { 0f, 0.7853982f, 1.5707964f, 2.3561945f, 3.14159274f, 3.926991f, 4.712389f, 5.497787f };

        public int RowMax = 5;
        public int MonsterMax = 6;
        public int MonsterTotal = 10;
        public int Burwor;
        public int WorlukSound = -1;
        public int HiScoreEntry;

        public enum MonsterType
        {
            Worluk = 3,
            Wizard = 4,
        }

        public ClientGUI1()
        {
            InitializeComponent();
        }

        private void ClientGUI1_Load(object sender, EventArgs e)
        {
            // A missing key falls back to its default, but a value Convert cannot parse throws
            // here, inside Load.
            TEST = Convert.ToInt32(ConfigurationManager.AppSettings["TEST"] ?? "0");
            DETAIL = Convert.ToInt32(ConfigurationManager.AppSettings["DETAIL"] ?? "0");
            bFull = Convert.ToBoolean(ConfigurationManager.AppSettings["Full"] ?? "false");
            bDoubleSize = Convert.ToBoolean(ConfigurationManager.AppSettings["DoubleSize"] ?? "false");
            bQuartett = Convert.ToBoolean(ConfigurationManager.AppSettings["Quartett"] ?? "false");
            bDeathMatch = Convert.ToBoolean(ConfigurationManager.AppSettings["DeathMatch"] ?? "false");
            pan_Report.Visible = TEST > 0;
            WorkerAlive = true;

            int scale = bDoubleSize ? 2 : 1;
            D = new Display();
            // 480 is MAXX cells of 32 pixels; with DoubleSize and Quartett the window is 960 by
            // 768.
            D.Width = 480 * scale;
            D.Height = (bQuartett ? 384 : 320) * scale;
            D.Show(this);
            InitDX(D.Handle.ToInt32(), this.Handle.ToInt32(), D.Width, D.Height, bFull);
            SetTest(TEST);
            InitDirectSound();
            // ReadPlayerInput reads a stick only where its number is below this count.
            JoyStickMax = InitializeInputDevices();

            // Rows 0..4 are the local table; rows 5..8 take the world scores that CheckHiScore
            // lists between them.
            HiScore = new ArrayList();
            for (int i = 0; i < 9; i++)
            {
                HiScoreTyp row = new HiScoreTyp();
                // The default local table runs 10000, 8000, 6000, 4000, 2000; world rows start at
                // 0 with characters -1.
                row.Score = i < 5 ? 10000 - 2000 * i : 0;
                row.Char1 = row.Char2 = row.Char3 = i < 5 ? 0 : -1;
                HiScore.Add(row);
            }
            WorldHiScore = new ArrayList();
            for (int i = 0; i < 24; i++)
            {
                HiScoreTyp row = new HiScoreTyp();
                row.Char1 = row.Char2 = row.Char3 = -1;
                WorldHiScore.Add(row);
            }
            ReadHallOfFame();

            // Phase 16 is an attract phase, so ReadStartKeys already accepts fire and the timer
            // draws scene 5.
            Phase = 16;
            bStart = true;
            GameThread = new Thread(new ThreadStart(Game));
            GameThread.Name = "Game Thread";
            // As a background thread it cannot keep the process alive if the Join at closing times
            // out.
            GameThread.IsBackground = true;
            GameThread.Start();
            timer1.Start();
        }

        // Reads back the five local rows that phase 15 saves; a missing or unreadable file
        // leaves the default table.
        private void ReadHallOfFame()
        {
            string fileName = "HallOfFame.txt";
            try
            {
                StringEncryption stringEncryption = new StringEncryption();
                string[] lines = File.ReadAllLines(fileName, System.Text.Encoding.Default);
                // All five rows are parsed before any is copied, so a short or bad file throws
                // first and leaves the whole table as it was.
                HiScoreTyp[] rows = new HiScoreTyp[5];
                for (int i = 0; i < 5; i++)
                {
                    // Each decoded line holds the score and three character indexes, separated by
                    // semicolons.
                    string[] tok = stringEncryption.DeCodeString(lines[i]).Trim().Split(';');
                    rows[i].Score = Convert.ToInt32(tok[0]);
                    rows[i].Char1 = Convert.ToInt32(tok[1]);
                    rows[i].Char2 = Convert.ToInt32(tok[2]);
                    rows[i].Char3 = Convert.ToInt32(tok[3]);
                }
                for (int i = 0; i < 5; i++)
                    HiScore[i] = rows[i];
            }
            catch (Exception ex)
            {
                // Read errors are shown only when TEST is on.
                if (TEST > 0)
                    Report("Error reading " + fileName + " " + ex.Message);
            }
        }

        private void ClientGUI1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cleared first so that loops waiting on WorkerAlive, such as the pause wait in
            // ReadInterludeInput, end before Join.
            WorkerAlive = false;
            timer1.Stop();
            if (GameThread != null)
                GameThread.Join(2000);
            CloseDX();
            FreeDirectSound();
            FreeDirectInput();
        }

        // Pushes the picture that fits the phase, then lets the sound device do its work.
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!GetReady())
                return;
            // For example, phases 7 and 8 both draw scene 2, while phase 10 falls to the default
            // and draws the visible tiles.
            switch (Phase)
            {
                case 2:
                case 3:
                case 6:
                case 15: UpdateScene(1); break;
                case 4: UpdateScene(0); break;
                case 7:
                case 8: UpdateScene(2); break;
                case 13: UpdateScene(3); break;
                case 16: UpdateScene(5); break;
                case 17: UpdateScene(6); break;
                case 18: UpdateScene(7); break;
                default: UpdateVisibleTiles(); break;
            }
            SoundAffairs();
            // Runs on every tick, but ReadStartKeys acts only in attract phases.
            ReadStartKeys();
        }
    }
}
