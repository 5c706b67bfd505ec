/*
 * Tests two rotation scripts frame by frame. Rotator turns its object about its axis at the given
 * speed, and the axis is expected to be normalised. The zoom rotator drives the object's rotation
 * from a layer's transition value. Its fade-out must start from wherever the user's rotation left
 * the object and end back at the identity rotation.
 */
using System.Reflection;
using Lorsavo.MagicLens.Experience.ObjectRotation;
using Lorsavo.MagicLens.MLC;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    public class RotatorTests
    {
        [Fact]
        public void TurnsAboutItsAxisAtItsSpeedFrameByFrame()
        {
            EngineHost.Reset();
            var spinner = new GameObject("Spinner");
            var rotator = spinner.AddComponent<Rotator>();
            // The axis has length 2; the last checks expect it to be normalised to Vector3.up.
            rotator.axis = new Vector3(0f, 2f, 0f);
            rotator.speed = 90f;

            for (int frame = 1; frame <= 30; frame++)
            {
                EngineHost.Step();
                // Each Step is taken as 1/60 s, so at 90°/s the object turns by 90 × frame / 60
                // degrees; for example, frame 30 gives 45°.
                float expected = 90f * frame / 60f;
                Assert.Equal(expected, spinner.transform.localEulerAngles.y, 2);
                Assert.Equal(0f, spinner.transform.localEulerAngles.x, 2);
            }
            Assert.Equal(Vector3.up, rotator.axis);
            Vector3 forward = spinner.transform.forward;
            // At 45° about y, the forward vector is (sin 45°, 0, cos 45°), about (0.707, 0,
            // 0.707).
            Assert.Equal(Mathf.Sin(45f * Mathf.Deg2Rad), forward.x, 3);
            Assert.Equal(Mathf.Cos(45f * Mathf.Deg2Rad), forward.z, 3);
        }

        [Fact]
        public void AZoomRotatorsFadeOutStartsWhereTheObjectIsAfterItsRotationWasOnAndOff()
        {
            using (new HostSession())
            {
                var model = new GameObject("Model");
                var rotator = model.AddComponent<ScreenRelativeObjectRotator>();
                var zoom = model.AddComponent<ScreenRelativeObjectRotatorZoom>();
                // The zoom's private start angle is set to (90, 0). After the fade-in completes,
                // forward is expected to lie 90° from Vector3.forward.
                typeof(ScreenRelativeObjectRotatorZoom).GetField("startEuler", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(zoom, new Vector2(90f, 0f));

                // as a layer's fade steps: the fade-in ends at 1, the fade-out starts one frame below it
                for (int frame = 1; frame <= 60; frame++)
                {
                    zoom.HandleLayerTransition(frame / 60f, true);
                }
                Assert.Equal(90f, Vector3.Angle(Vector3.forward, model.transform.localRotation * Vector3.forward), 1);
                zoom.EnableColliders(true);
                // Colliders are enabled only while the user's rotation is applied, then turned off
                // again before the fade-out.
                rotator.Rotate(new Vector2(30f, 0f));
                zoom.EnableColliders(false);
                Vector3 shown = model.transform.localRotation * Vector3.forward;

                // The fade-out starts at 59/60, one step below the end of the fade-in. The object
                // must stay within 3° of where the user left it, not jump back to the start angle.
                zoom.HandleLayerTransition(59 / 60f, false);
                Assert.True(Vector3.Angle(shown, model.transform.localRotation * Vector3.forward) < 3f);
                for (int frame = 58; frame >= 0; frame--)
                {
                    zoom.HandleLayerTransition(frame / 60f, false);
                }
                // At transition 0 the object is back at its unrotated forward.
                Assert.Equal(0f, Vector3.Angle(Vector3.forward, model.transform.localRotation * Vector3.forward), 1);
            }
        }
    }
}
