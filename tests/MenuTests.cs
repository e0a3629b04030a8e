/*
 * Tests the main menu marker, the in-game menu marker and the touch-version scene buttons by
 * driving a TestHost with fake marker and touch detections. Buttons appear only after the marker
 * has held still for a while, and a touch held on a button for about a second loads that button's
 * scene. The tests check scene loads by counting or reading the host's "scene" output lines.
 */
using System.Linq;
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Passing true includes inactive children, so a hidden button is still found. Single
        /// throws unless exactly one child has the name.
        /// </summary>
        private static Transform MenuButton(TestHost host, string name)
        {
            return host.Find<MenuMarker>().Single().GetComponentsInChildren<Transform>(true).Single(t => t.name == name);
        }

        /// <summary>
        /// Puts id 50 at (0.5, 0.7), waits for the menu marker, then keeps it still for 0.4 seconds
        /// so its buttons show.
        /// </summary>
        private static void PutMenuMarkerDown(TestHost host)
        {
            host.Tracker.SetMarker(1, 50, 0.5f, 0.7f, 0);
            host.Send(() => host.Find<MenuMarker>().Length == 1);
            host.Seconds(0.4f);
            host.Send();
        }

        [Fact]
        public void StillMenuMarkerShowsButtonsAndAHeldButtonLoadsItsGame()
        {
            using (TestHost host = new TestHost(3411))
            {
                PutMenuMarkerDown(host);
                Assert.Contains("text MenuMarker(Clone)/Buttons/Spaceship (touch)/Label: Spaceship (touch)", host.Output);
                Transform button = MenuButton(host, "Spaceship (touch)");
                Assert.True(button.gameObject.activeInHierarchy);

                // Shifting the marker by 0.05 in x hides the buttons. A further 0.4 seconds
                // without motion brings them back.
                host.Tracker.SetMarker(1, 50, 0.55f, 0.7f, 0);
                host.Send(() => !button.gameObject.activeInHierarchy);
                Assert.False(button.gameObject.activeInHierarchy);
                host.Seconds(0.4f);
                host.Send();
                Assert.True(button.gameObject.activeInHierarchy);

                // Holding the touch for 1.1 seconds loads Spaceship. Choosing the touch entry also
                // sets TouchScreenVersion.
                Vector2 touch = host.ToTuio(button.position);
                host.Tracker.SetTouch(1, touch.x, touch.y);
                host.Send();
                host.Seconds(1.1f);
                Assert.Contains("scene Spaceship", host.Output);
                Assert.True(GeneralGameSettings.Instance.TouchScreenVersion);
            }
        }

        [Fact]
        public void ButtonLiftedEarlyLoadsNothingAndGetsItsAlphaBack()
        {
            using (TestHost host = new TestHost(3412))
            {
                PutMenuMarkerDown(host);
                Transform button = MenuButton(host, "Duel");
                Renderer face = button.GetComponent<Renderer>();
                Vector2 touch = host.ToTuio(button.position);
                host.Tracker.SetTouch(1, touch.x, touch.y);
                host.Send();
                // Halfway through the hold, the button's alpha is between 0.3 and 0.7, so the face
                // fades while it is held.
                host.Seconds(0.5f);
                Assert.InRange(face.material.color.a, 0.3f, 0.7f);

                // Releasing early restores alpha 1 within a second and loads nothing, leaving
                // level 0 loaded.
                host.Tracker.ReleaseTouch(1);
                host.Send();
                host.Seconds(1);
                Assert.Equal(1, face.material.color.a);
                Assert.DoesNotContain("scene Duel", host.Output);
                Assert.Equal(0, Application.loadedLevel);
            }
        }
    
        /// <summary>
        /// Gives an already placed marker the same 0.4-second still period that PutMenuMarkerDown
        /// uses, so the in-game buttons appear.
        /// </summary>
        private static void HoldStill(TestHost host)
        {
            host.Send();
            host.Seconds(0.4f);
            host.Send();
        }

        [Theory]
        [InlineData("FingerFlicking")]
        [InlineData("Duel")]
        [InlineData("Spaceship")]
        public void IngameMenuMarkerPausesRestartsAndLeaves(string game)
        {
            using (TestHost host = new TestHost(3413))
            {
                Application.LoadLevel(game);
                host.Step(2);
                // The overlay starts inactive, so it is searched for including inactive children.
                GameObject overlay = host.Find<Overlay>().Single().GetComponentsInChildren<Transform>(true).Single(t => t.name == "Overlay").gameObject;
                Assert.False(overlay.activeSelf);
                // The overlay is shown only while the id-50 detection lies on the table.
                host.Tracker.SetMarker(9, 50, 0.5f, 0.5f, 0);
                host.Send(() => overlay.activeSelf);
                Assert.True(overlay.activeSelf);
                host.Tracker.RemoveMarker(9);
                host.Send(() => !overlay.activeSelf);
                Assert.False(overlay.activeSelf);

                host.Tracker.SetMarker(9, 50, 0.5f, 0.5f, 0);
                HoldStill(host);
                Assert.Contains("text IngameMenuMarker(Clone)/Buttons/Restart/Label: Restart", host.Output);
                // Two "scene" lines for this game are expected: one from the LoadLevel at the
                // start and one from Restart.
                host.Press(host.Find<IngameMenuMarker>().Single().GetComponentsInChildren<Transform>().Single(t => t.name == "Restart"));
                Assert.Equal(2, host.Output.Split('\n').Count(line => line == "scene " + game));

                HoldStill(host);
                host.Press(host.Find<IngameMenuMarker>().Single().GetComponentsInChildren<Transform>().Single(t => t.name == "Menu"));
                Assert.Equal("scene Menu", host.Output.Split('\n').Last(line => line.StartsWith("scene")));
            }
        }

        [Fact]
        public void TouchVersionButtonsRestartTheGameOrGoBackToTheMenu()
        {
            using (TestHost host = new TestHost(3414))
            {
                System.Func<string, Transform> button = name => host.Find<TouchButtonSceneChange>().Single(b => b.name == name).transform;
                System.Func<int> loads = () => host.Output.Split('\n').Count(line => line == "scene Spaceship");
                // The marker version loads no touch buttons and writes no Restart label.
                host.Load("Spaceship", false);
                host.Step();
                Assert.Empty(host.Find<TouchButtonSceneChange>());
                Assert.DoesNotContain("Restart/Label", host.Output);

                // After this second Load, two Spaceship loads have been logged, which is the
                // baseline the later counts start from.
                host.Load("Spaceship", true);
                Assert.Contains("text TouchVirtualMarkerSimulator/Restart/Label: Restart", host.Output);
                // A short press does nothing.
                Vector2 restart = host.ToTuio(button("Restart").position);
                // A 0.3-second touch is too short to trigger Restart, so the count stays at 2.
                host.Tracker.SetTouch(1, restart.x, restart.y);
                host.Send();
                host.Seconds(0.3f);
                host.Tracker.ReleaseTouch(1);
                host.Send();
                host.Seconds(1);
                Assert.Equal(2, loads());

                // A full press reloads the touch scene, which again has its two buttons, and Menu
                // then returns to the menu.
                host.Press(button("Restart"));
                Assert.Equal(3, loads());
                Assert.Equal(2, host.Find<TouchButtonSceneChange>().Length);
                host.Press(button("Menu"));
                Assert.Equal("scene Menu", host.Output.Split('\n').Last(line => line.StartsWith("scene")));
            }
        }
    }
}
