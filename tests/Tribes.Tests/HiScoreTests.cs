/*
 * Drives the hall-of-fame handling end to end. Each test starts a Game or an offline form and
 * forces game over by writing Phase and player records directly. It then taps keys to enter
 * initials and checks the in-memory HiScore and WorldHiScore tables, the saved HallOfFame.txt
 * rows, or the rows a local Python server sends back. Where a HallOfFameServer is used, it is
 * created before the game, so its proxy setting is already in place. Every setting changed with
 * Game.Setting is reset in a finally block, so later tests start from the default.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tribes.Tests
{
    public class HiScoreTests
    {
        // Runs stubs/halloffame.py on a free port of 127.0.0.1 and sends the game's requests there.
        private sealed class HallOfFameServer : IDisposable
        {
            /// <summary>
            /// The Python process; Dispose kills it, so the server lives only as long as the using
            /// block around it.
            /// </summary>
            private readonly Process process;
            /// <summary>
            /// Base URL of the server, also installed as the process-wide default web proxy, so
            /// requests naming any host, such as the example host in Add, reach the stub.
            /// </summary>
            public readonly string Proxy;

            public HallOfFameServer()
            {
                // Binding port 0 lets the OS pick a free loopback port; the listener is stopped
                // right away so the Python script can bind that port itself.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test output folder until a directory holding
                // stubs/halloffame.py is found; at the root GetDirectoryName returns null and
                // Path.Combine then throws.
                while (!File.Exists(Path.Combine(dir, "stubs", "halloffame.py")))
                    dir = Path.GetDirectoryName(dir);
                process = Process.Start(new ProcessStartInfo("python3", Path.Combine(dir, "stubs", "halloffame.py") + " " + port) { UseShellExecute = false });
                Proxy = "http://127.0.0.1:" + port;
                // Every request in this process that uses the default proxy now goes to the stub,
                // whatever host it names.
                WebRequest.DefaultWebProxy = new WebProxy(Proxy);
                // Polls until a TCP connect to the port succeeds, meaning the script is listening,
                // with 10 as Game.Until's limit.
                Game.Until(() =>
                {
                    try { new TcpClient("127.0.0.1", port).Close(); return true; }
                    catch (SocketException) { return false; }
                }, 10);
            }

            /// <summary>
            /// Posts one form-encoded row to the stub. The values are concatenated into the body as
            /// given, so callers pass plain digits or letters.
            /// </summary>
            public void Add(string leader, string tribe, string difficulty, string fame)
            {
                new WebClient().UploadString("http://www.halloffame.example/AddGreatHallOfFame.php",
                    "Leader=" + leader + "&Tribe=" + tribe + "&Difficulty=" + difficulty + "&Fame=" + fame);
            }

            public void Dispose()
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Casts one entry of the untyped ArrayList; an entry of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private static ClientGUI1.HiScoreTyp Row(ArrayList table, int i)
        {
            return (ClientGUI1.HiScoreTyp)table[i];
        }

        // A row of HallOfFame.txt as the game saved it.
        private static string SavedRow(Game game, int i)
        {
            // Reads the file anew on each call, decodes line i with StringEncryption and trims it,
            // so results compare with text such as "9000;0;1;0": the score followed by the three
            // Char values.
            return new StringEncryption().DeCodeString(File.ReadAllLines(Path.Combine(game.Folder, "HallOfFame.txt"))[i]).Trim();
        }

        // Ends the running game with these scores, one a player, and returns the phase that
        // follows game over.
        private static int GameOver(ClientGUI1 form, params int[] scores)
        {
            // Phase 9 is set first, and the sleep gives the game loop time to act on it before the
            // player records are overwritten.
            form.Phase = 9;
            Thread.Sleep(200);
            for (int p = 0; p < scores.Length; p++)
            {
                // Only the first scores.Length players are changed; each gets Modus 5 and a
                // HiScoreRank of -1, and the others keep their records.
                ClientGUI1.PlayerTyp player = Game.Player(form, p);
                player.Score = scores[p];
                player.Modus = 5;
                player.HiScoreRank = -1;
                form.Player[p] = player;
            }
            // Waits with Game.Until's default limit; callers expect 15 when some score ranks and
            // another phase under DeathMatch.
            Game.Until(() => form.Phase != 9);
            return form.Phase;
        }

        // Starts a game for two from the attract pictures and waits until it runs.
        private static void StartTwoPlayers(ClientGUI1 form)
        {
            // Space is tapped only once an attract phase, 16 or 3, is showing; phase 10 means play
            // is running.
            Game.Until(() => form.Phase == 16 || form.Phase == 3);
            Game.Tap(0x39); // Space
            Game.Until(() => form.Phase == 10);
        }

        /// <summary>
        /// Taps the given keys one after another in argument order.
        /// </summary>
        private static void Type(params int[] keys)
        {
            foreach (int key in keys)
                Game.Tap(key);
        }

        /// <summary>
        /// Seeds the world list with one 12000 row, then checks that a 9000 score goes second on
        /// the local table and second on the world list, and that it survives a restart from the
        /// same folder.
        /// </summary>
        [Fact]
        public void AFinishedGameSavesTheInitialsAndUploadsThemToTheWorldList()
        {
            using (HallOfFameServer server = new HallOfFameServer())
            using (Game game = new Game())
            {
                server.Add("3", "3", "3", "012000");
                ClientGUI1 form = game.Start();
                Game.Until(() => form.Phase == 16);

                // Reaching dungeon 6 fetches the world list.
                form.PlayerMax = 1;
                // PlayerMax 1 means the game over below needs only one score.
                form.Dungeon = 4;
                form.Phase = 12;
                // Once bInternetHiScoreLoaded is set, the first world row must be the 12000 seeded
                // through server.Add.
                Game.Until(() => form.bInternetHiScoreLoaded);
                Assert.Equal(12000, Row(form.WorldHiScore, 0).Score);
                Assert.Equal(2, Row(form.WorldHiScore, 0).Char1);

                // Game over with 9000 points: second on the local table, second on the world list.
                Game.Until(() => form.Phase == 10);
                // A single score, so only player 1 enters initials; the six taps that follow step
                // and confirm letters until Char1 = 1, Char2 = 0 and Char3 = 2, as checked below.
                Assert.Equal(15, GameOver(form, 9000));
                Assert.Equal(9000, Row(form.HiScore, 1).Score);

                Game.Tap(0xD0); // next letter: B
                Game.Tap(0x9D);
                Game.Tap(0x9D);
                Game.Tap(0xD0);
                Game.Tap(0xD0);
                Game.Tap(0x9D);
                Game.Until(() => form.Phase == 18);
                // The world list is polled rather than read once, since its second row may change
                // only after phase 18 is reached.
                Game.Until(() => Row(form.WorldHiScore, 1).Score == 9000);
                Assert.Equal(1, Row(form.WorldHiScore, 1).Char1);
                Assert.Equal(2, Row(form.WorldHiScore, 1).Char3);
                game.Close();

                // A second Game on the same folder reads HallOfFame.txt back, so this checks the
                // row on disk and not only the in-memory table.
                using (Game again = new Game(game.Folder))
                {
                    ClientGUI1.HiScoreTyp row = Row(again.Start().HiScore, 1);
                    Assert.Equal(new[] { 9000, 1, 0, 2 }, new[] { row.Score, row.Char1, row.Char2, row.Char3 });
                }
            }
        }

        /// <summary>
        /// Plays two games. In the first, player 1 has the unranked 1500 and player 2 ranks with
        /// 3000; in the second the roles swap and the ranked score is 4000. Both times the ranked
        /// player's row is saved at index 4.
        /// </summary>
        [Fact]
        public void OfTwoPlayersOnlyTheRankedOneTypesInitials()
        {
            using (Game game = new Game())
            {
                ClientGUI1 form = game.Start();
                int[] fire = { 0x9C, 0x1D }; // keypad Enter, left Ctrl
                for (int unranked = 0; unranked < 2; unranked++)
                {
                    StartTwoPlayers(form);

                    // Game over: the unranked player has 1500 points, less than the last row.
                    int score = 3000 + 1000 * unranked;
                    Assert.Equal(15, GameOver(form, unranked == 0 ? 1500 : score, unranked == 1 ? 1500 : score));

                    // The unranked player's fire key is tapped first; had the game taken it, the
                    // saved letters would differ from ;0;1;0.
                    int ranked = fire[1 - unranked];
                    Game.Tap(fire[unranked]);
                    Game.Tap(ranked);
                    // Each player has its own letter key; the ranked one taps it once between
                    // confirms, so the second letter becomes 1.
                    Game.Tap(unranked == 0 ? 0x1F : 0xD0); // next letter: B
                    Game.Tap(ranked);
                    Game.Tap(ranked);
                    Game.Until(() => form.Phase != 15);
                    Assert.Equal(score + ";0;1;0", SavedRow(game, 4));
                }
            }
        }

        [Fact]
        public void APlayerWhoseRowABetterPlayerMovesTypesIntoItsNewRow()
        {
            using (Game game = new Game())
            {
                ClientGUI1 form = game.Start();
                // First player 1's row 3 moves to row 4, then its row 4 falls off the table.
                int[][] scores = { new[] { 5000, 9000 }, new[] { 5500, 9500 } };
                // After round 1 the last row is player 1's own 5000 with letters 1;0;0. In round 2
                // the 5500 and 9500 push that row out, and a 6000 row is last.
                string[] lastRow = { "5000;1;0;0", "6000;0;0;0" };
                for (int round = 0; round < 2; round++)
                {
                    StartTwoPlayers(form);
                    Assert.Equal(15, GameOver(form, scores[round]));
                    Type(0xD0, 0x9C, 0x9C, 0x9C); // player 1: B, A, A
                    Type(0x1D, 0x1D, 0x1D); // player 2: A, A, A
                    Game.Until(() => form.Phase != 15);
                    // Player 2's higher score is expected at index 1 in both rounds.
                    Assert.Equal(scores[round][1] + ";0;0;0", SavedRow(game, 1));
                    Assert.Equal(lastRow[round], SavedRow(game, 4));
                }
            }
        }

        [Fact]
        public void InFourPlayerModePlayerTwosConfirmLeavesPlayerThreesLetter()
        {
            // Game.Setting changes a setting that the next Game reads; the finally block sets it
            // back.
            Game.Setting("Quartett", "true");
            try
            {
                using (Game game = new Game())
                {
                    ClientGUI1 form = game.Start();
                    Game.Until(() => form.Phase == 16);
                    Game.Tap(0x39); // Space: player 3's fire, a game for three
                    // The tapped Space leads to a game for three. Player 1 ends unranked with
                    // 1500, and player 3's 8500 is saved at index 2.
                    Game.Until(() => form.Phase == 10 && form.PlayerMax == 3);
                    Assert.Equal(15, GameOver(form, 1500, 9000, 8500));
                    Type(0x1D, 0x1D, 0x1D); // player 2: A, A, A
                    Type(0x25, 0x39, 0x39, 0x39); // player 3: B, A, A
                    Game.Until(() => form.Phase != 15);
                    // The letters 1;0;0 show that player 2's three confirms did not change player
                    // 3's first letter.
                    Assert.Equal("8500;1;0;0", SavedRow(game, 2));
                }
            }
            finally
            {
                Game.Setting("Quartett", "false");
            }
        }

        [Fact]
        public void ADeathMatchScoreStaysOffTheTable()
        {
            // With DeathMatch on, game over must not lead to phase 15. The 9000 and 3000 are not
            // inserted, so the rows at index 1 and 4 still hold 8000 and 2000.
            Game.Setting("DeathMatch", "true");
            try
            {
                using (Game game = new Game())
                {
                    ClientGUI1 form = game.Start();
                    StartTwoPlayers(form);
                    Assert.NotEqual(15, GameOver(form, 9000, 3000));
                    Assert.Equal(8000, Row(form.HiScore, 1).Score);
                    Assert.Equal(2000, Row(form.HiScore, 4).Score);
                }
            }
            finally
            {
                Game.Setting("DeathMatch", "false");
            }
        }

        [Fact]
        public void AWorldListThatCannotBeReadIsNotLoaded()
        {
            using (HallOfFameServer server = new HallOfFameServer())
            {
                // Uploads a row whose fields are letters rather than digits.
                server.Add("A", "B", "C", "5000");
                // LobbyLooker runs on an offline form whose world list has 24 empty rows; after it
                // returns, neither the loaded nor the loading flag may be set.
                ClientGUI1 form = Game.Offline(1, 0);
                form.WorldHiScore = new ArrayList();
                for (int i = 0; i < 24; i++)
                    form.WorldHiScore.Add(new ClientGUI1.HiScoreTyp());
                form.LobbyLooker();
                Assert.False(form.bInternetHiScoreLoaded);
                Assert.False(form.bInternetHiScoreLoading);
            }
        }
    }
}
