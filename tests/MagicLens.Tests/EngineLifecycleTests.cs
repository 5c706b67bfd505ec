/*
 * Checks the engine host the other tests run on. It covers the order of MonoBehaviour messages,
 * deferred Destroy, Instantiate copies with remapped references, coroutine timing in frames, and
 * what LoadScene fills in. Every test calls EngineHost.Reset first. The message and coroutine
 * tests also clear the static log, because the nested behaviours write their events there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace MagicLens.Tests
{
    // The lifecycle rules of the engine stand-in that the jobs rest on.
    public class EngineLifecycleTests
    {
        /// <summary>
        /// Shared by all nested behaviours. xUnit runs the tests of one class one after another, so
        /// clearing it at the start of a test is enough.
        /// </summary>
        private static readonly List<string> log = new List<string>();

        /// <summary>
        /// Awake is declared privately on a base class. The recorded log shows that the engine
        /// finds messages declared on base types too.
        /// </summary>
        private class RecorderBase : MonoBehaviour
        {
            private void Awake() { log.Add("Awake"); }
        }

        private class Recorder : RecorderBase
        {
            protected void OnEnable() { log.Add("OnEnable"); }
            private void Start() { log.Add("Start"); }
            private void Update() { log.Add("Update"); }
            private void LateUpdate() { log.Add("LateUpdate"); }
            private void OnDisable() { log.Add("OnDisable"); }
            private void OnDestroy() { log.Add("OnDestroy"); }
        }

        [Serializable]
        public class Settings
        {
            public string label;
            public List<int> values = new List<int>();
        }

#pragma warning disable 649 // filled by the scene loader
        /// <summary>
        /// The fields cover each kind LoadScene handles when null: a Transform, a GameObject, a
        /// component, a serializable class and a string.
        /// </summary>
        private class Holder : MonoBehaviour
        {
            public Transform inside;
            public GameObject outside;
            public Recorder recorder;
            public Settings settings;
            public string title;
        }
#pragma warning restore 649

        [Fact]
        public void MessagesComeInUnityOrderAndDestroyTakesEffectAtTheEndOfTheFrame()
        {
            EngineHost.Reset();
            log.Clear();
            var gameObject = new GameObject("Recorder");
            var recorder = gameObject.AddComponent<Recorder>();
            // Awake and OnEnable run inside AddComponent. Start waits for the first Step and runs
            // before Update and LateUpdate.
            Assert.Equal(new[] { "Awake", "OnEnable" }, log);

            EngineHost.Step();
            Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate" }, log);

            log.Clear();
            Object.Destroy(gameObject);
            // Destroy is deferred: the object still compares as not null until the frame ends.
            Assert.True(gameObject != null);
            EngineHost.Step();
            // The destroyed object still gets Update and LateUpdate in that frame. OnDisable and
            // OnDestroy follow, and afterwards both the object and its component compare as null.
            Assert.Equal(new[] { "Update", "LateUpdate", "OnDisable", "OnDestroy" }, log);
            Assert.True(gameObject == null);
            Assert.False(recorder);
        }

        [Fact]
        public void InstantiateDeepCopiesTheHierarchyAndRemapsReferencesInsideIt()
        {
            EngineHost.Reset();
            var outside = new GameObject("Outside");
            var prefab = new GameObject("Prefab");
            var child = new GameObject("Child");
            child.transform.SetParent(prefab.transform);
            child.transform.localPosition = new Vector3(1f, 2f, 3f);
            var holder = prefab.AddComponent<Holder>();
            holder.inside = child.transform;
            holder.outside = outside;
            holder.settings = new Settings { label = "a", values = new List<int> { 1, 2 } };

            // Child local position (1,2,3) under a copy placed at (10,0,0) gives the world
            // position (11,2,3) asserted below.
            var copy = Object.Instantiate(holder, new Vector3(10f, 0f, 0f), Quaternion.identity);

            Assert.Equal("Prefab(Clone)", copy.name);
            Assert.NotSame(holder, copy);
            // A reference into the copied hierarchy now points at the copy's child. The GameObject
            // outside it is still shared.
            Assert.Same(copy.transform.GetChild(0), copy.inside);
            Assert.Equal(new Vector3(11f, 2f, 3f), copy.inside.position);
            Assert.Same(outside, copy.outside);
            // The serializable class and its list are new instances holding the same values.
            Assert.NotSame(holder.settings, copy.settings);
            Assert.NotSame(holder.settings.values, copy.settings.values);
            Assert.Equal(new[] { 1, 2 }, copy.settings.values);
        }

        private class Runner : MonoBehaviour
        {
            public IEnumerator Run()
            {
                log.Add("begin " + Time.frameCount);
                yield return null;
                log.Add("null " + Time.frameCount);
                yield return new WaitForSeconds(0.5f);
                log.Add("seconds " + Time.frameCount);
                yield return Nested();
                log.Add("end " + Time.frameCount);
            }

            private IEnumerator Nested()
            {
                yield return new WaitForEndOfFrame();
                log.Add("nested " + Time.frameCount);
            }
        }

        [Fact]
        public void CoroutinesWaitForFramesSecondsAndNestedRoutines()
        {
            EngineHost.Reset();
            log.Clear();
            var runner = new GameObject("Runner").AddComponent<Runner>();
            runner.StartCoroutine(runner.Run());
            EngineHost.RunFrames(40);
            // begin runs inside StartCoroutine at frame 0, and the null yield resumes at frame 1.
            // The half second ends at frame 31. WaitForEndOfFrame in Nested and the code after it
            // resume in that same frame 31.
            Assert.Equal(new[] { "begin 0", "null 1", "seconds 31", "nested 31", "end 31" }, log);
        }

        /// <summary>
        /// LoadScene on an inactive root does several things. A null component field gets a new
        /// child object named after the field, and that object gets Awake and OnEnable. Null class
        /// and string fields become empty. A null GameObject field gets an object that is not among
        /// the root objects.
        /// </summary>
        [Fact]
        public void SceneLoaderFillsNullSerializedFieldsThenActivates()
        {
            EngineHost.Reset();
            log.Clear();
            var root = new GameObject("Root");
            root.SetActive(false);
            var holder = root.AddComponent<Holder>();

            EngineHost.LoadScene(root);

            Assert.Same(root.transform, holder.recorder.transform.parent);
            Assert.Equal("recorder", holder.recorder.name);
            Assert.Equal(new[] { "Awake", "OnEnable" }, log);
            Assert.NotNull(holder.settings);
            Assert.Equal("", holder.settings.label);
            Assert.Equal("", holder.title);
            Assert.NotNull(holder.outside);
            Assert.DoesNotContain(holder.outside, EngineHost.RootObjects);
        }
    }
}
