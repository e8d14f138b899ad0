/*
 * Declares the entry points this form calls in the native DXC library for video, a text report,
 * tile batches, sound, keyboard and joystick input, together with the fields that hold game and
 * display state. Most fields are public, so code outside this class can read and write them
 * directly. The native calls fall into groups: an init call paired with a close or free call, and
 * clear calls followed by add and flush calls. Every import uses ANSI marshaling and records the
 * native last error.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using Draw;

namespace Tribes
{
    public partial class ClientGUI1 : Form
    {

        /// <summary>
        /// InitDX receives two window handles as plain ints, plus a width, a height and a
        /// full-screen flag. Because SetLastError is true, the native error code can be read with
        /// Marshal.GetLastWin32Error right after the call.
        /// </summary>
        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void InitDX(int hWnd, int hWnd2, int w, int h, bool bFull);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void CloseDX();

        /// <summary>
        /// A bool return is marshaled by default as a 4-byte Win32 BOOL, so any nonzero native
        /// value becomes true.
        /// </summary>
        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool GetReady();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void SetTest(int t);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetVideoWidth();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetVideoHeight();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void SetVideoBackColor(int r, int g, int b);

        /// <summary>
        /// ClearReport, AddReport and FlushReport form the report group, in which text crosses to
        /// the native side one character per AddReport call.
        /// </summary>
        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void ClearReport();

        /// <summary>
        /// With CharSet.Ansi the char is marshaled as a single ANSI byte, so characters outside the
        /// system code page do not arrive unchanged.
        /// </summary>
        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void AddReport(char c);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void FlushReport(int l);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void SettilesEnabled(bool b);

        /// <summary>
        /// ClearTiles, AddTile and FlushTiles form the tile group: each AddTile passes four ints,
        /// and FlushTiles returns an int result.
        /// </summary>
        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void ClearTiles();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void AddTile(int x, int y, int z, int t);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int FlushTiles();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int InitDirectSound();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void PlayLobbySound(int nr);

        /// <summary>
        /// These sound calls take an x and y position and a sound number, and each returns an int
        /// from the native side.
        /// </summary>
        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int PlayFightSound2(int x, int y, int nr);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int PlayFrequencySound(int x, int y, int nr, int f);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int PlayLoopSound(int x, int y, int nr);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void StopSound(int nr);

        /// <summary>
        /// ControlSound takes the same four arguments as PlayFrequencySound but returns nothing.
        /// </summary>
        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void ControlSound(int x, int y, int nr, int f);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void SoundAffairs();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetSoundlistCount();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void FreeDirectSound();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int InitializeInputDevices();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool ReadImmediateData();

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool CheckKey(int k);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern void FreeDirectInput();

        /// <summary>
        /// Each joystick call is indexed by nr; ReadJoyStick returns an int, while the axis and
        /// fire calls return separate values for the same index.
        /// </summary>
        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int ReadJoyStick(int nr);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetJoyX(int nr);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetJoyY(int nr);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool GetJoyFire1(int nr);

        [DllImport("DXC", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool GetJoyFire2(int nr);

        private int DebugPhase;
        private int MaxTilesOld;
        private int UpdateCtr;
        public bool bDoubleSize;
        public int TEST;
        public int DETAIL;
        public int randctr;
        public int randakt;
        public bool bPause;
        public bool bHighScoreReached;
        public bool bHighScoreCheated;
        public bool bInternetHiScore;
        public bool bInternetHiScoreLoaded;
        public bool bInternetHiScoreLoading;
        public bool bInternetHiScoreHint;
        public int SuperAggro;
        public bool bDeathMatch;

        public Display D;

        public bool WorkerAlive;
        public bool bRunning;
        public int Seed;
        public Random rand;

        /// <summary>
        /// At 32 by 32 pixels, the designer client size of 1019 by 722 holds 31 whole columns and
        /// 22 whole rows.
        /// </summary>
        private const int tileWidth = 32;
        private const int tileHeight = 32;

        /// <summary>
        /// Only the Thread references are held here; these fields do not create or start the
        /// threads.
        /// </summary>
        Thread GameThread;
        Thread VideoThread;
        Thread LobbyThread;

        public int Phase;
        public int Dungeon;
        public bool bGameOver;
        public int ReopenTimer;

        public int PlayerMax;
        public int JoyStickMax;
        /// <summary>
        /// ArrayList stores elements as object, so each read must be cast. A wrong cast fails at
        /// run time rather than at compile time.
        /// </summary>
        public ArrayList Player;
        public ArrayList Monster;
        public ArrayList HiScore;
        public ArrayList WorldHiScore;

        public int MonsterStep;
        public int MonsterRound;
        public int MonsterCtr;

        public int Garwor;
        public int Tohrwor;
        public int Aggro;
        public bool bFastest;
        public bool bDSD;
        public bool bWorluk;
        public int WorlukAggro;
        public bool bWizard;
        public int WizardAggro; 
        public bool bEscaped;
        public int iDoubleScore;
        public bool bWorlord;
        /// <summary>
        /// TileInstance is a nested type of this form. Once this array is allocated, its length is
        /// fixed.
        /// </summary>
        private ClientGUI1.TileInstance[] visibleTiles;
        public int SoundCtr;

        int IconAniCtr;
        private Icon Icon1;
        private Icon Icon2;
        private Icon Icon3;
        int detrigger1;
        int detrigger2;
        int detrigger3;
        int detrigger4;
    }
}
