using System;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// Modal dialog of the UI layer asking whether the running session is to be saved. It answers its caller
    /// with true (save) or false (cancel); the back button and the back key cancel it while it is open, the key
    /// before the layer stack (MagicLensSetup) sees it.
    /// </summary>
    [DefaultExecutionOrder(-1)]
    public class SaveDialog : MonoBehaviourWithLogger
    {
        #region ActionCancel
        private class ActionCancel : IExecutable
        {
            private readonly SaveDialog dialog;

            public ActionCancel(SaveDialog dialog)
            {
                this.dialog = dialog;
            }

            public void Execute()
            {
                dialog.Close(false);
            }
        }
        #endregion

        [SerializeField] private Button saveButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private RawImage backgroundImage;

        private Action<bool> done;
        private HistoryStack historyStack;
        private ActionCancel cancelAction;

        public void Show(Action<bool> done, ISessionManager sessionManager, LayerStackManager layerStackManager, HistoryStack historyStack)
        {
            Log.Info("Show save dialog for session " + sessionManager.CurrentSession.Id);

            this.done = done;
            this.historyStack = historyStack;

            cancelAction = new ActionCancel(this);
            historyStack.Push(cancelAction);

            gameObject.SetActive(true);
        }

        public void SetBackground(Texture background)
        {
            backgroundImage.texture = background;
        }

        private void Awake()
        {
            saveButton.onClick.AddListener(() => Close(true));
            cancelButton.onClick.AddListener(() => Close(false));
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Close(false);
                Input.ResetInputAxes();
            }
        }

        private void Close(bool isSave)
        {
            gameObject.SetActive(false);

            if (historyStack.Peek() == cancelAction)
            {
                historyStack.Pop();
            }

            Action<bool> callback = done;
            done = null;
            if (callback != null)
            {
                callback(isSave);
            }
        }
    }
}
