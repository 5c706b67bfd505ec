/*
 * Tracks one object's transform against a saved snapshot and pushes its current position and
 * rotation to a remote experience service. Each instance is listed in the static listAll from
 * Awake until OnDestroy. Init must supply the server, token, experience id and the scene and model
 * refs before doUpdate is called. doUpdate starts a coroutine that downloads the experience's
 * scenes, rewrites the transform of each matching model instance in the matching scene, and posts
 * that scene back. The www field marks a request in flight, so overlapping updates are skipped,
 * and a successful post refreshes the snapshot.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.OnlineSync
{
    public class ObjectOnline : MonoBehaviour
    {
        public bool initialSaveDone = false;
        public Vector3 Position, Rotation;

        public static List<ObjectOnline> listAll = new List<ObjectOnline>();
        public WWW www;

        private int state = 0;

        public void Awake()
        {
            listAll.Add(this);
        }

        public void OnDestroy()
        {
            listAll.Remove(this);
        }

        public bool hasChanges()
        {
            // A change counts only after initialSave has taken the first snapshot; until then this
            // returns false whatever the transform is.
            return (transform.position != Position || transform.eulerAngles != Rotation) && initialSaveDone;
        }

        /// <summary>
        /// Restores the transform to the last snapshot, taken by initialSave or by a successful
        /// upload.
        /// </summary>
        public void resetChanges()
        {
            transform.position = Position;
            transform.eulerAngles = Rotation;
        }

        private int experienceId;
        private string token, server;

        // sceneRef is the origin - UUID generated for the mlc experience
        private string sceneRef, modelRef;

        public void Init(string server, string token, int experienceId, string sceneRef, string modelRef)
        {
            this.server = server;
            this.token = token;
            this.experienceId = experienceId;
            this.sceneRef = sceneRef;
            this.modelRef = modelRef;
        }

        /// <summary>
        /// The snapshot is taken only once; later calls do nothing.
        /// </summary>
        public void initialSave()
        {
            if (!initialSaveDone)
            {
                initialSaveDone = true;
                saveInternal();
            }
        }

        private void saveInternal()
        {
            Position = transform.position;
            Rotation = transform.eulerAngles;
        }

        public void doUpdate()
        {
            // A request is still in flight, so this call is ignored.
            if (www != null)
                return;

            state = 0;
            StartCoroutine(download());
        }

        public string SavedInfo
        {
            get { return string.Empty + Position + "  " + Rotation; }
        }

        private IEnumerator download()
        {
            // Download scene list from server
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("token", token);
            headers.Add("Content-Type", "application/json");

            Debug.LogWarning("Retrieve scenes for experience " + experienceId + " from:" + server + "/experience/scenesForExperience/" + experienceId);
            // WWW with no post data sends a GET with the given headers.
            this.www = new WWW(server + "/experience/scenesForExperience/" + experienceId, null, headers);

            yield return www;

            // On a download error the coroutine logs it and stops without touching the snapshot.
            if (www.error != null)
            {
                Debug.LogError(www.error);
                www = null;
                yield break;
            }

            // Find which scene has my ref
            string text = www.text;
            www = null;
            JObject response = JObject.Parse(text);

            // First part is always "result"
            JToken scenes = response["result"];
            JToken foundScene = null;

            foreach (JToken s in scenes.Children())
            {
                var currentRef = s.SelectToken("sceneRef").Value<string>();
                if (currentRef == this.sceneRef)
                {
                    foundScene = s;
                    break;
                }
            }

            if (foundScene == null)
            {
                Debug.LogError("unable to find matching remote scene with ref=" + this.sceneRef);
                www = null;
                yield break;
            }

            // Each group is a view of the scene; a model may appear in several views
            int foundModels = 0;
            // Every instance of the model in every view is updated, and foundModels counts them.
            foreach (JToken group in foundScene.SelectToken("views").Children())
            {
                foreach (JToken jChild in group.SelectToken("modelInstances").Children())
                {
                    string nextRef = jChild.SelectToken("modelRef").Value<string>();
                    if (nextRef == this.modelRef)
                    {
                        foundModels++;

                        Debug.LogWarning("Found model with ref=" + this.modelRef);
                        RemoteTransform remoteTransform = jChild.SelectToken("transform").ToObject<RemoteTransform>();

                        // The transform is overwritten with this object's world position and Euler
                        // angles, then written back into the same JSON node, so the rest of the
                        // scene stays as downloaded.
                        ChangeModel(ref remoteTransform);

                        jChild.SelectToken("transform").Replace(JToken.FromObject(remoteTransform));
                    }
                }
            }

            // Now we have the updated json - push to server -  one POST per scene
            if (foundModels > 0)
            {
                // The whole scene JSON, including its id, is sent as the UTF-8 body of a POST.
                string output = foundScene.ToString();
                int sceneId = foundScene["id"].Value<int>();
                Debug.LogWarning("OUT" + output);
                Debug.LogWarning("Push changed scene " + sceneId +" to server @ " + server + "/experience/scenes");
                this.www = new WWW(server + "/experience/scenes", System.Text.Encoding.UTF8.GetBytes(output), headers);

                yield return www;

                if (www.error != null)
                {
                    Debug.LogError(www.error);
                    this.www = null;
                    yield break;
                }

                // Only after the server accepts the scene does the snapshot move to the current
                // transform, which makes hasChanges false.
                saveInternal();
            }
            else
            {
                Debug.LogWarning("Unable to find model with ref=" + this.modelRef);
            }

            this.www = null;
        }

        // Update json
        private void ChangeModel(ref RemoteTransform remoteTransform)
        {
            remoteTransform.positionX = transform.position.x;
            remoteTransform.positionY = transform.position.y;
            remoteTransform.positionZ = transform.position.z;

            remoteTransform.rotationX = transform.eulerAngles.x;
            remoteTransform.rotationY = transform.eulerAngles.y;
            remoteTransform.rotationZ = transform.eulerAngles.z;
        }
    }
}
