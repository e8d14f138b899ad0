using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Tribes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tribes.Tests
{
    /// <summary>
    /// Runs the game as ClientProgram.Main does, presses keys through the DXC stand-in and reads
    /// the frames that the stand-in writes.
    /// </summary>
    public sealed class Game : IDisposable
    {
        [DllImport("DXC")]
        public static extern void PressKey(int k, int down);

        public readonly string Folder;
        public ClientGUI1 Form;
        private Thread thread;

        public Game(string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "tribes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            Environment.SetEnvironmentVariable("DXC_FRAMES", Path.Combine(Folder, "frame.txt"));
        }

        // Starts ClientProgram.Main on its own thread and waits until the game thread runs.
        public ClientGUI1 Start()
        {
            MethodInfo main = typeof(ClientGUI1).Assembly.GetType("Tribes.ClientProgram")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            thread = new Thread(() => main.Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Until(() => Application.OpenForms.OfType<ClientGUI1>().Any());
            Form = Application.OpenForms.OfType<ClientGUI1>().First();
            Until(() => Form.WorkerAlive && Form.Player != null);
            return Form;
        }

        public void Close()
        {
            if (thread == null)
                return;
            Form.BeginInvoke(new Action(Form.Close));
            Assert.True(thread.Join(10000), "closing the window ends the program");
            thread = null;
        }

        public void Dispose()
        {
            Close();
        }

        // The tiles of the last frame that reached the stand-in.
        public int[] Tiles()
        {
            try
            {
                return File.ReadAllLines(Path.Combine(Folder, "frame.txt")).Skip(1)
                    .Select(l => int.Parse(l.Split(' ')[0])).ToArray();
            }
            catch (IOException)
            {
                return new int[0];
            }
        }

        // A full-screen picture Nr is the tiles 450 + 150 * Nr and up.
        public bool Shows(int picture)
        {
            return Tiles().Count(t => t >= 450 + 150 * picture && t < 600 + 150 * picture) >= 100;
        }

        // A game that no thread runs: the test calls the rounds itself.
        public static ClientGUI1 Offline(int players, int dungeon, bool quartett = false)
        {
            ClientGUI1 form = new ClientGUI1();
            form.bQuartett = quartett;
            form.PlayerMax = players;
            form.InitGameData();
            form.rand = new Random(7);
            form.NewGame();
            if (dungeon > 0)
            {
                form.Dungeon = dungeon;
                form.NewLevel();
            }
            form.Phase = 10;
            return form;
        }

        // Player 1 in play (Modus 3) standing on a cell.
        public static void PutPlayer(ClientGUI1 form, int x, int y, int dir)
        {
            ClientGUI1.PlayerTyp player = Player(form, 0);
            player.Modus = 3;
            player.x = x;
            player.y = y;
            player.dx = player.dy = 0;
            player.dir = dir;
            form.Player[0] = player;
        }

        // The first monster slot as the test sets it up; the others out (Modus 5).
        public static void OnlyMonster(ClientGUI1 form, Func<ClientGUI1.MonsterTyp, ClientGUI1.MonsterTyp> setUp)
        {
            for (int i = 0; i < form.MonsterMax; i++)
            {
                ClientGUI1.MonsterTyp monster = Monster(form, i);
                monster.Modus = 5;
                form.Monster[i] = i == 0 ? setUp(monster) : monster;
            }
        }

        public static ClientGUI1.PlayerTyp Player(ClientGUI1 form, int i)
        {
            return (ClientGUI1.PlayerTyp)form.Player[i];
        }

        public static ClientGUI1.MonsterTyp Monster(ClientGUI1 form, int i)
        {
            return (ClientGUI1.MonsterTyp)form.Monster[i];
        }

        public static void Until(Func<bool> condition, int seconds = 20,
            [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out, line " + line);
                Thread.Sleep(20);
            }
        }

        // Sets one appSettings entry of the config file that ClientGUI1_Load reads.
        public static void Setting(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's RefreshSection does nothing: it keeps the configuration that it read first
            // until this field is emptied.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            FieldInfo cached = system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance);
            if (cached != null)
                cached.SetValue(system, null);
        }

        // Clicks a button of the form on its own thread, then runs after() there too.
        public static T Click<T>(ClientGUI1 form, string button, Func<T> after)
        {
            return (T)form.Invoke(new Func<T>(() =>
            {
                ((Button)form.Controls.Find(button, true)[0]).PerformClick();
                return after();
            }));
        }

        public static void Tap(int key)
        {
            PressKey(key, 1);
            Thread.Sleep(200);
            PressKey(key, 0);
            Thread.Sleep(200);
        }
    }
}
