using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace MagicLens.Tests
{
    public class AnimateMaterialPropertyTests
    {
        private readonly ITestOutputHelper output;

        public AnimateMaterialPropertyTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>Sets a serialized field as the scene would.</summary>
        private static void Set(object target, string field, object value)
        {
            // Non-public fields are included because serialized fields need not be public; a
            // misspelled name leaves info null and the next line throws.
            FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // An enum field takes the member's name as a string and is parsed here, so "Float"
            // becomes the type value; any other field gets the value unchanged, and it must match
            // the field's type.
            info.SetValue(target, info.FieldType.IsEnum ? Enum.Parse(info.FieldType, (string)value) : value);
        }

        [Fact]
        public void AnimatedFloatReachesTheChildMaterialsFrameByFrame()
        {
            EngineHost.Reset();
            // At 0.1 s a frame, the 14 steps below cover the 1 s clip plus a few frames after it
            // has ended.
            EngineHost.FrameDuration = 0.1f;
            Material faded = new Material(Shader.Find("Custom/Fade"));
            faded.SetFloat("_Alpha", 1f);
            Material other = new Material(Shader.Find("Standard"));

            GameObject model = new GameObject("Model");
            // A component added to an inactive GameObject does not run Awake or OnEnable until the
            // object is activated, so the fields set below are in place first.
            model.SetActive(false);
            AnimateMaterialProperty animator = model.AddComponent<AnimateMaterialProperty>();
            Set(animator, "parameterName", "_Alpha");
            Set(animator, "type", "Float");
            Set(animator, "floatValue", 1f);
            AnimationClip fadeOut = new AnimationClip { name = "FadeOut", legacy = true };
            // The curve runs from 1 at 0 s to 0 at 1 s and targets floatValue on the component at
            // the root path "".
            fadeOut.SetCurve("", typeof(AnimateMaterialProperty), "floatValue", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            model.AddComponent<Animation>().clip = fadeOut;
            GameObject part = new GameObject("Part", typeof(MeshFilter), typeof(MeshRenderer));
            part.transform.SetParent(model.transform, false);
            // Only the Custom/Fade material has _Alpha; the Standard one is there to show that it
            // does not gain the property.
            part.GetComponent<MeshRenderer>().sharedMaterials = new[] { faded, other };
            EngineHost.LoadScene(model);

            for (int frame = 1; frame <= 14; frame++)
            {
                EngineHost.Step();
                // The clip plays from the first frame; Update copies the value the animation wrote the frame before.
                float expected = Mathf.Clamp01(1f - 0.1f * (frame - 1));
                output.WriteLine("t={0:F1}s _Alpha={1:F2}", Time.time, faded.GetFloat("_Alpha"));
                Assert.Equal(expected, faded.GetFloat("_Alpha"), 4);
            }
            Assert.False(model.GetComponent<Animation>().isPlaying);
            Assert.False(other.HasProperty("_Alpha"));
            // The value is written into the shared material itself, and the renderer still holds
            // that same instance rather than a copy.
            Assert.Same(faded, part.GetComponent<Renderer>().sharedMaterial);
        }

        [Fact]
        public void MatSwitcherSwapsTheRenderersMaterialsAndBack()
        {
            EngineHost.Reset();
            Material original = new Material(Shader.Find("Standard")) { name = "Original" };
            Material highlight = new Material(Shader.Find("Standard")) { name = "Highlight" };
            MatSwitcher switcher = new GameObject("Switcher").AddComponent<MatSwitcher>();
            switcher.mat = highlight;
            GameObject model = new GameObject("Model", typeof(MeshRenderer));
            model.GetComponent<Renderer>().sharedMaterial = original;
            switcher.AddObject(model);

            // Array equality compares element by element, so every slot must hold highlight after
            // the swap and only original after the reset.
            switcher.SetAllMaterials();
            Assert.Equal(new[] { highlight }, model.GetComponent<Renderer>().sharedMaterials);
            switcher.ResetAllMaterials();
            Assert.Equal(new[] { original }, model.GetComponent<Renderer>().sharedMaterials);
        }
    }
}
