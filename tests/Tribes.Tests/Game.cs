using System;
using System.Collections;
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
        public static ClientGUI1 Offline(int players, int dungeon)
        {
            ClientGUI1 form = new ClientGUI1();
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

        public static void Tap(int key)
        {
            PressKey(key, 1);
            Thread.Sleep(200);
            PressKey(key, 0);
            Thread.Sleep(200);
        }
    }
}
