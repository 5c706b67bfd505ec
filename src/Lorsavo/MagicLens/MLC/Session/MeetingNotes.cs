namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// The notes of the running session, written by the user in the meeting notes page and saved in the session
    /// when the next one starts.
    /// </summary>
    public class MeetingNotes
    {
        public MeetingNotesController Controller { get; set; }

        /// <summary>
        /// The notes as the page gives them: URI-escaped.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Whether the page selects all of its text when it opens next (set when the notes were cleared).
        /// </summary>
        public bool SelectAll { get; set; }

        public void Initialize(MagicLensApp magicLensApp)
        {
            Controller.Initialize(this, magicLensApp);
        }

        public void Show()
        {
            Controller.Show();
        }
    }
}
