using System.IO;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.MLC;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // The AR scene through the host: the tracker's input typed as the AR camera would give it, the header's
    // tracker button, the target-lost overlay and the tracker alignment layer.
    public class ARTrackerTests
    {
        /// <summary>
        /// The #3 picks one of several cloned scene buttons; the breadcrumb asserts below expect
        /// "AR Showroom" once it opens.
        /// </summary>
        private const string ARShowroom = "tap MainMenuCanvas/Buttons/SceneButton(Clone)#3";
        /// <summary>
        /// The trailing newline makes the match end at the image line, so a longer line there would
        /// not match.
        /// </summary>
        private const string Overlay = "TargetLostCanvas\n  Custom [image: images/targetlost.png]\n";

        /// <summary>Found: the target's TargetFound model loads, its default view shows in cameras at the tracked
        /// pose with the tracker's projection, and the overlay fades out with its camera; lost: the view hides,
        /// the model is released and the overlay shows again; found again hides it again; the scene shown again
        /// while the overlay still fades out shows it.</summary>
        [Fact]
        public void FoundTargetShowsItsViewInTheTrackedCamerasAndLostShowsTheOverlayAgain()
        {
            using (HostSession host = new HostSession())
            {
                host.Type(ARShowroom);
                host.Type("wait 2");
                // With no target found yet, the overlay must already be up.
                Assert.Contains(Overlay, host.Type("screen"));

                // The three numbers are the tracked position; the camera assert below expects
                // exactly (0, 0.5, -2).
                host.Type("target find poster 0 0.5 -2");
                host.Type("wait 2");
                string screen = host.Type("screen");
                Assert.Contains("Header/Breadcrumbs/Label \"Poster\"", screen);
                Assert.DoesNotContain("TargetLostCanvas", screen);
                // The overlay's own camera is turned off once the overlay has faded out, not only
                // its canvas hidden.
                Assert.False(GameObject.Find("/TargetLost/TargetLostCamera").GetComponent<Camera>().enabled);
                View view = App().Views["poster-view"];
                Assert.Equal(EntityState.Visible, view.Controller.State);
                UnityModel stand = view.Models["stand"].UnityModel;
                // This compares by enum order, so any state from Loaded on passes.
                Assert.True(stand.State >= EntityState.Loaded);
                Camera camera = ((SceneLayer)App().Scenes["showroom"].Controller.Layer).VirtualObjectsCamera;
                // Assert.Equal goes through Equals, which compares exactly, not through the
                // approximate ==.
                Assert.Equal(new Vector3(0f, 0.5f, -2f), camera.transform.position);
                // The virtual-objects camera must take over the tracker's projection; only m00 is
                // checked, to 3 decimals.
                Assert.Equal(IoCContainer.Instance.Resolve<ITracker>().ProjectionMatrix.Value.m00, camera.projectionMatrix.m00, 3);

                host.Type("target lose poster");
                host.Type("wait 2");
                screen = host.Type("screen");
                Assert.Contains(Overlay, screen);
                Assert.Contains("Header/Breadcrumbs/Label \"AR Showroom\"", screen);
                Assert.Equal(EntityState.Hidden, view.Controller.State);
                // Initialized is below Loaded: losing the target must release the model, not only
                // hide the view.
                Assert.Equal(EntityState.Initialized, stand.State);

                host.Type("target find poster");
                host.Type("wait 2");
                Assert.DoesNotContain("TargetLostCanvas", host.Type("screen"));
                Assert.Equal(EntityState.Visible, view.Controller.State);

                host.Type("target lose poster");
                host.Type("key Escape");
                // Re-entering while the overlay is still fading out with the old scene; the new
                // scene must show it anyway.
                host.Type("wait 1.5");
                host.Type(ARShowroom);
                host.Type("wait 3");
                Assert.Contains(Overlay, host.Type("screen"));
            }
        }

        /// <summary>Escape with the target lost: the overlay leaves with the scene.</summary>
        [Fact]
        public void TheTargetLostOverlayLeavesWithTheScene()
        {
            using (HostSession host = new HostSession())
            {
                host.Type(ARShowroom);
                host.Type("wait 2");
                host.Type("key Escape");
                host.Type("wait 1");

                string screen = host.Type("screen");
                Assert.Contains("MainMenuCanvas", screen);
                Assert.DoesNotContain("TargetLostCanvas", screen);
            }
        }

        /// <summary>Without usedefaultviewontargetfound a found target hides the overlay and loads its models
        /// but shows no view.</summary>
        [Fact]
        public void FoundTargetShowsTheDefaultViewOnlyWhenConfigured()
        {
            // The callback rewrites mlc_config.xml in the session's content folder, turning the
            // default-view flag off.
            using (HostSession host = new HostSession(null, content => Replace(content, "usedefaultviewontargetfound=\"true\"", "usedefaultviewontargetfound=\"false\"")))
            {
                host.Type(ARShowroom);
                host.Type("wait 2");
                host.Type("target find poster");
                host.Type("wait 2");

                string screen = host.Type("screen");
                Assert.DoesNotContain("TargetLostCanvas", screen);
                Assert.Contains("Header/Breadcrumbs/Label \"AR Showroom\"", screen);
                View view = App().Views["poster-view"];
                Assert.NotEqual(EntityState.Visible, view.Controller.State);
                // The models still load on target found even though no view is shown.
                Assert.True(view.Models["stand"].UnityModel.State >= EntityState.Loaded);
            }
        }

        /// <summary>The AR header's tracker button pauses tracking (a target found or lost meanwhile is not reported)
        /// and resumes it with what the device tracks then.</summary>
        [Fact]
        public void TrackerButtonPausesAndResumesTracking()
        {
            using (HostSession host = new HostSession())
            {
                host.Type(ARShowroom);
                host.Type("wait 2");
                ITracker tracker = IoCContainer.Instance.Resolve<ITracker>();

                // "ok\n" means the tap hit the button.
                Assert.Equal("ok\n", host.Type("tap UICanvas/Header/Buttons/Tracker"));
                Assert.Equal(TrackerStatus.Paused, tracker.TrackerStatus);
                host.Type("target find poster");
                host.Type("wait 2");
                // A target found while paused is not reported, so the overlay stays.
                Assert.Contains(Overlay, host.Type("screen"));

                host.Type("tap UICanvas/Header/Buttons/Tracker");
                Assert.Equal(TrackerStatus.Tracking, tracker.TrackerStatus);
                host.Type("wait 2");
                // On resume, the target the device still tracks is reported without a new find.
                Assert.Contains("Header/Breadcrumbs/Label \"Poster\"", host.Type("screen"));

                host.Type("tap UICanvas/Header/Buttons/Tracker");
                host.Type("target lose poster");
                host.Type("wait 2");
                // The loss happened while paused, so the overlay must not show until tracking
                // resumes.
                Assert.DoesNotContain("TargetLostCanvas", host.Type("screen"));
                host.Type("tap UICanvas/Header/Buttons/Tracker");
                host.Type("wait 2");
                Assert.Contains(Overlay, host.Type("screen"));
            }
        }

        /// <summary>The trackable data set window opens the alignment layer with the picked target; a drag on each
        /// gizmo moves, turns or scales the target in the layer camera's view (the gizmos keep their size on screen);
        /// closing the window hides the layer, and show/hide rounds past the number of Unity layers work (each hide
        /// releases its Unity layer).</summary>
        [Fact]
        public void TrackableDatasetWindowOpensTheAlignmentLayerWhoseGizmosMoveTurnAndScaleTheTarget()
        {
            using (HostSession host = new HostSession())
            {
                host.Type(ARShowroom);
                host.Type("wait 2");
                host.Type("tap AlignmentCanvas/TrackableDatasetWindow/Targets/poster");
                host.Type("wait 1.5");
                Assert.Contains("TrackerAlignmentWindow/Dataset \"poster (poster: markers, tracking/showroom)\"", host.Type("screen"));

                Transform target = GameObject.Find("/TrackerAlignmentLayer(Clone)/Target").transform;
                // A 100-pixel horizontal drag; the range allows for the layer camera's view rather
                // than a fixed pixel-to-metre ratio.
                host.Type("drag TrackerAlignmentLayer(Clone)/Target/Gizmos/Translate 100 0");
                Assert.InRange(target.position.x, 0.1f, 0.3f);
                Assert.Equal(0f, target.position.y, 3);
                Vector3 moved = target.position;
                host.Type("drag TrackerAlignmentLayer(Clone)/Target/Gizmos/Rotate 100 0");
                // eulerAngles reports 0–360 degrees, so a turn to −50° reads as 310.
                Assert.Equal(310f, target.rotation.eulerAngles.y, 1);
                // Exact Equals: turning must leave the position untouched, not merely close.
                Assert.Equal(moved, target.position);
                Vector3 gizmoScale = target.Find("Gizmos").lossyScale;
                host.Type("drag TrackerAlignmentLayer(Clone)/Target/Gizmos/Scale 0 100");
                Assert.InRange(target.localScale.x, 1.05f, 1.1f);
                // The gizmos counter the target's scale, so their world scale stays within 3
                // decimals.
                Assert.Equal(gizmoScale.x, target.Find("Gizmos").lossyScale.x, 3);

                // Enough rounds to pass the number of Unity layers; each show takes a layer, so a
                // hide that kept its layer makes a later round fail.
                for (int round = 0; round < 22; round++)
                {
                    host.Type("tap TrackerAlignmentCanvas/TrackerAlignmentWindow/Close");
                    host.Type("wait 1.2");
                    string screen = host.Type("screen");
                    Assert.DoesNotContain("TrackerAlignmentCanvas", screen);
                    Assert.Contains("TrackableDatasetWindow/Targets/poster", screen);
                    Assert.Equal("ok\n", host.Type("tap AlignmentCanvas/TrackableDatasetWindow/Targets/poster"));
                    host.Type("wait 1.2");
                }
                // After the last reopen the layer must be shown again.
                Assert.Contains("TrackerAlignmentCanvas", host.Type("screen"));
            }
        }

        private static MagicLensApp App()
        {
            return IoCContainer.Instance.Resolve<IMagicLensSetup>().MagicLensApp;
        }

        private static void Replace(string content, string text, string replacement)
        {
            string config = Path.Combine(content, "mlc_config.xml");
            File.WriteAllText(config, File.ReadAllText(config).Replace(text, replacement));
        }
    }
}
