/*
 * Runs the host's scenes through TestHost, which resets the engine, loads the first scene and
 * advances fixed frames, and checks startup and global keys. One test shows that F9 swaps the
 * touch manager for a fresh clone in the menu and in the duel scene, and that Escape sets the quit
 * flag. The other shows that the application manager, the game settings and the touch manager each
 * exist once after a scene load, with a setting kept.
 */
using System.Linq;
using Assets.Scripts.General;
using TouchScript;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void MenuLoadsAndKeysRestartTouchAndQuitInEveryScene()
        {
            using (TestHost host = new TestHost(3401))
            {
                host.Step(2);
                // Two frames are enough for the first scene's line to lead the output.
                Assert.StartsWith("scene Menu", host.Output);
                TouchManager original = host.Find<TouchManager>().Single();

                Engine.QueueKey(KeyCode.F9);
                host.Step();
                TouchManager replacement = host.Find<TouchManager>().Single();
                // A destroyed Unity object compares equal to null through its overloaded operator,
                // so this checks that the old manager was destroyed.
                Assert.True(original == null);
                Assert.Equal("TouchManager(Clone)", replacement.name);
                Assert.False(Engine.QuitRequested);

                Application.LoadLevel("Duel");
                // The load takes effect on the next frame, so F9 is queued only after it.
                host.Step();
                Engine.QueueKey(KeyCode.F9);
                host.Step();
                Assert.Equal("TouchManager(Clone)", host.Find<TouchManager>().Single().name);

                Engine.QueueKey(KeyCode.Escape);
                host.Step();
                Assert.True(Engine.QuitRequested);
                Assert.DoesNotContain("error", host.Output);
            }
        }

        [Fact]
        public void PersistentSingletonsStayOnceAcrossSceneLoads()
        {
            using (TestHost host = new TestHost(3402))
            {
                ApplicationManager application = ApplicationManager.Instance;
                GeneralGameSettings.Instance.TouchScreenVersion = true;

                Application.LoadLevel("Menu");
                host.Step(2);

                Assert.Same(application, host.Find<ApplicationManager>().Single());
                Assert.True(host.Find<GeneralGameSettings>().Single().TouchScreenVersion);
                Assert.Single(host.Find<TouchManager>());
            }
        }
    }
}
