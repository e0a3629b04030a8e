/*
 * Tests marker tracking through a TestHost whose Tracker fakes marker and touch detections. Send
 * pushes the current detections into the running scene, and Seconds and Step advance the game. The
 * tests cover how an accepted marker follows its detection. They also cover how unknown,
 * duplicate-unique and unaccepted markers set fail-state flags and show labels. Finally, they
 * check how a kept-alive marker and a persistent ship marker are recovered after lifting, by the
 * same id or by another nearby id.
 */
using System.Linq;
using Assets.Scripts.Game.FingerFlicking;
using Assets.Scripts.Game.Spaceship;
using Assets.Scripts.Game.Spaceship.Player;
using Assets.Scripts.General;
using Assets.Scripts.Input;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MarkerTests
    {
        /// <summary>
        /// Gets the MarkerObject of the one MenuMarker in the scene, or null while there is none.
        /// SingleOrDefault throws if two exist, so a second menu marker fails the calling test.
        /// </summary>
        private static MarkerObject MenuMarker(TestHost host)
        {
            return host.Find<MenuMarker>().Select(m => m.GetComponent<MarkerObject>()).SingleOrDefault();
        }

        [Fact]
        public void AcceptedMarkerFollowsItsDetectionAndIsRemovedAfterItsKeepAliveTime()
        {
            using (TestHost host = new TestHost(3451))
            {
                // Id 50 makes the menu marker. Tracker point (0.5, 0.75) lands at world (0, -2.5),
                // so the tracker's y grows downward while world y grows upward.
                host.Tracker.SetMarker(1, 50, 0.5f, 0.75f, 0);
                host.Send(() => MenuMarker(host) != null);
                MarkerObject marker = MenuMarker(host);
                Assert.Equal(new Vector3(0, -2.5f, 0), marker.transform.position);

                // Moving to (0.75, 0.25) at angle 90 gives world (4.44, 2.5) with z rotation 270.
                // A quarter of the tracker's width spans about 4.44 units, and the tracker angle
                // turns the opposite way to Unity's z angle.
                host.Tracker.SetMarker(1, 50, 0.75f, 0.25f, 90);
                host.Send(() => marker.transform.position.x > 0);
                Assert.True(marker.IsMoving);
                Assert.Equal(4.44f, marker.transform.position.x, 2);
                Assert.Equal(2.5f, marker.transform.position.y, 2);
                Assert.Equal(270, marker.transform.eulerAngles.z, 1);

                // Once lifted, the object stays, unrecognized, for its keep-alive time and is gone
                // 0.6 seconds later. Unity's overloaded == reports a destroyed object as null,
                // which is why == is used here.
                host.Tracker.RemoveMarker(1);
                host.Send(() => !marker.CurrentlyRecognized);
                Assert.True(marker != null);
                host.Seconds(0.6f);
                Assert.True(marker == null);
            }
        }

        [Fact]
        public void UnusableMarkersGetTheirLabelAndFailStateUntilLifted()
        {
            using (TestHost host = new TestHost(3452))
            {
                // The reference is reused until the level load below, after which Instance is read
                // again.
                MarkerManager manager = MarkerManager.Instance;
                host.Tracker.SetMarker(1, 7, 0.2f, 0.5f, 0);
                host.Send(() => manager.FailStateAny);
                // One more frame lets the error label be drawn before the output is searched.
                host.Step();
                Assert.Contains("gui: Unknown Marker with ID #7", host.Output);
                Assert.Equal(MarkerManagerFailState.UnknownMarkerId, manager.FailState);

                // A second id-50 marker breaks uniqueness. The flags combine by OR, and
                // UnknownMarkerId stays set because detection 1 is still down.
                host.Tracker.SetMarker(2, 50, 0.5f, 0.5f, 0);
                host.Tracker.SetMarker(3, 50, 0.8f, 0.5f, 0);
                host.Send(() => manager.IsFailStateSet(MarkerManagerFailState.DuplicateUnique));
                host.Step();
                Assert.Contains("gui: Unique Marker with ID #50\nalready created.", host.Output);
                Assert.Equal(MarkerManagerFailState.UnknownMarkerId | MarkerManagerFailState.DuplicateUnique, manager.FailState);

                // Lifting detections 1 and 3 clears every flag and every error object. Detection 2
                // remains as the valid menu marker.
                host.Tracker.RemoveMarker(1);
                host.Tracker.RemoveMarker(3);
                host.Send(() => !manager.FailStateAny);
                Assert.Equal(MarkerManagerFailState.None, manager.FailState);
                Assert.Empty(host.Find<MarkerErrorObject>());

                // A FingerFlicking token outside its start field is known but accepted by no zone.
                Application.LoadLevel("FingerFlicking");
                host.Step(2);
                manager = MarkerManager.Instance;
                // Id 0 is known in this scene, but at the centre no zone takes it, so only
                // NotAccepted is set.
                host.Tracker.SetMarker(4, 0, 0.5f, 0.5f, 0);
                host.Send(() => manager.FailStateAny);
                host.Step();
                Assert.Contains("gui: Marker #0 currently\nnot accepted here", host.Output);
                Assert.Equal(MarkerManagerFailState.NotAccepted, manager.FailState);
                host.Tracker.RemoveMarker(4);
                host.Send(() => !manager.FailStateAny);
                Assert.Empty(host.Find<MarkerErrorObject>());
            }
        }

        /// <summary>
        /// In the Spaceship game the ship's marker is persistent once the game runs.
        /// </summary>
        private static MarkerObject PlayingShip(TestHost host)
        {
            // Forces the marker version, puts ship id 20 and part id 30 side by side, and waits
            // for the part. It then drags the palette piece below y = 0 onto the part with touch 1
            // and starts the game directly instead of through a start button.
            GeneralGameSettings.Instance.TouchScreenVersion = false;
            Application.LoadLevel("Spaceship");
            host.Step(2);
            host.Tracker.SetMarker(1, 20, 0.5f, 0.5f, 0);
            host.Tracker.SetMarker(2, 30, 0.58f, 0.5f, 0);
            host.Send(() => host.Find<SSpaceshipPart>().Length == 1);
            // ToTuio turns world positions into tracker coordinates, so the touch lands on the
            // palette piece and then on the part.
            Vector2 from = host.ToTuio(host.Find<Assets.Scripts.Game.Spaceship.UI.SDragableSpaceshipPartEntity>().First(d => d.transform.position.y < 0).transform.position);
            Vector2 to = host.ToTuio(host.Find<SSpaceshipPart>().Single().transform.position);
            host.Tracker.SetTouch(1, from.x, from.y);
            host.Send();
            host.Tracker.SetTouch(1, to.x, to.y);
            host.Send();
            host.Tracker.ReleaseTouch(1);
            host.Send();
            SGameManager.Instance.StartGame();
            return host.Find<SSpaceship>().Single().GetComponent<MarkerObject>();
        }

        [Fact]
        public void LiftedPersistentMarkerIsLostThenContinuouslyLostAndRecoveredNearby()
        {
            using (TestHost host = new TestHost(3453))
            {
                MarkerObject ship = PlayingShip(host);
                Assert.True(ship.Persistent);
                MarkerManager manager = MarkerManager.Instance;

                host.Tracker.RemoveMarker(1);
                host.Send(() => !ship.CurrentlyRecognized);
                Assert.True(ship != null);
                Assert.False(ship.ContinuouslyLost);
                // After more than two seconds without a detection, the lost ship becomes
                // continuously lost. That sets only its fail flag and spawns the
                // MarkerNotRecognized text.
                host.Seconds(2.1f);
                Assert.True(ship.ContinuouslyLost);
                Assert.Equal(MarkerManagerFailState.PersistentMarkerContinuouslyLost, manager.FailState);
                Assert.Contains("text MarkerNotRecognized(Clone): Marker not recognized", host.Output);

                // Id 20 in a new session at 0.52 is close enough to recover the ship. The flag
                // clears and the text object is destroyed.
                host.Tracker.SetMarker(5, 20, 0.52f, 0.5f, 0);
                host.Send(() => ship.CurrentlyRecognized);
                Assert.Equal(MarkerManagerFailState.None, manager.FailState);
                Assert.False(ship.IsRecoveredFromDifferentId);
                Assert.DoesNotContain(host.Find<Transform>(), t => t.name == "MarkerNotRecognized(Clone)");

                host.Tracker.RemoveMarker(5);
                host.Send(() => !ship.CurrentlyRecognized);
                // Id 35 also recovers the lost ship. CurrentMarkerId stays 20 while RecoveredById
                // records the borrowing id.
                host.Tracker.SetMarker(6, 35, 0.5f, 0.5f, 0);
                host.Send(() => ship.CurrentlyRecognized);
                Assert.True(ship.IsRecoveredFromDifferentId);
                Assert.Equal(35, ship.RecoveredById);
                Assert.Equal(20, ship.CurrentMarkerId);
            }
        }
    
        [Fact]
        public void KeptAliveMarkerIsRecoveredOnlyNearby()
        {
            using (TestHost host = new TestHost(3454))
            {
                host.Tracker.SetMarker(1, 50, 0.5f, 0.5f, 0);
                host.Send(() => MenuMarker(host) != null);
                MarkerObject marker = MenuMarker(host);

                host.Tracker.RemoveMarker(1);
                host.Send(() => !marker.CurrentlyRecognized);
                // The same id in a new session at 0.52 adopts the same object instead of making a
                // new one, and SessionId follows the new detection.
                host.Tracker.SetMarker(2, 50, 0.52f, 0.5f, 0);
                host.Send(() => marker.CurrentlyRecognized);
                Assert.Same(marker, MenuMarker(host));
                Assert.Equal(2, marker.SessionId);

                // Too far for the kept-alive marker: the unique marker is made anew.
                host.Tracker.RemoveMarker(2);
                host.Send(() => !marker.CurrentlyRecognized);
                // At 0.8, the kept-alive object is destroyed and a fresh menu marker is made for
                // session 3.
                host.Tracker.SetMarker(3, 50, 0.8f, 0.5f, 0);
                host.Send(() => marker == null);
                Assert.True(marker == null);
                Assert.Equal(3, MenuMarker(host).SessionId);
            }
        }

        [Fact]
        public void LostPersistentMarkerIsBorrowedByAnotherIdOnlyNearbyAndGivenBackToItsOwnId()
        {
            using (TestHost host = new TestHost(3455))
            {
                MarkerObject ship = PlayingShip(host);
                host.Tracker.RemoveMarker(1);
                host.Send(() => !ship.CurrentlyRecognized);

                // Other ids recover a lost marker only within 2 units.
                host.Tracker.SetMarker(5, 35, 0.75f, 0.5f, 0);
                host.Send();
                host.Send();
                Assert.False(ship.CurrentlyRecognized);
                host.Tracker.RemoveMarker(5);
                // A blocked id recovers nothing, however near.
                MarkerManager.Instance.BlockMarkerId(33);
                host.Tracker.SetMarker(8, 33, 0.55f, 0.5f, 0);
                host.Send();
                host.Send();
                Assert.False(ship.CurrentlyRecognized);
                host.Tracker.RemoveMarker(8);
                host.Tracker.SetMarker(6, 34, 0.55f, 0.5f, 0);
                host.Send(() => ship.CurrentlyRecognized);
                Assert.True(ship.IsRecoveredFromDifferentId);

                // The ship's own id takes it back, and the borrowing detection is unused again.
                host.Tracker.SetMarker(7, 20, 0.45f, 0.5f, 0);
                host.Send(() => !ship.IsRecoveredFromDifferentId);
                host.Step();
                Assert.Equal(7, ship.SessionId);
                Assert.Contains("gui: Marker #34 currently\nnot accepted here", host.Output);
            }
        }
    }
}
