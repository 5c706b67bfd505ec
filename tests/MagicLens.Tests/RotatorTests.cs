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
            rotator.axis = new Vector3(0f, 2f, 0f);
            rotator.speed = 90f;

            for (int frame = 1; frame <= 30; frame++)
            {
                EngineHost.Step();
                float expected = 90f * frame / 60f;
                Assert.Equal(expected, spinner.transform.localEulerAngles.y, 2);
                Assert.Equal(0f, spinner.transform.localEulerAngles.x, 2);
            }
            Assert.Equal(Vector3.up, rotator.axis);
            Vector3 forward = spinner.transform.forward;
            Assert.Equal(Mathf.Sin(45f * Mathf.Deg2Rad), forward.x, 3);
            Assert.Equal(Mathf.Cos(45f * Mathf.Deg2Rad), forward.z, 3);
        }
    }
}
