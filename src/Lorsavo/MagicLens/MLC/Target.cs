/*
 * Holds a tracking target of an AR scene: its id, enabled flag, views and optional default view.
 * IsTracking asks the tracker on each read whether this id is found. TargetEventArgs passes a
 * target through events.
 */
using System;
using Lorsavo.MagicLens.Core.Tracker;

namespace Lorsavo.MagicLens.MLC
{
    public class Target : IEntity
    {
        public Target(string id, ARScene scene, ITracker tracker)
        {
            this.Id = id;
            this.Scene = scene;
            this.tracker = tracker;
            this.Views = new EntityCollection<View>();
        }

        public string Id { get; private set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Not cached; every read queries the tracker.
        /// </summary>
        public bool IsTracking { get { return tracker.IsTargetFound(Id); } }
        public ARScene Scene { get; private set; }
        public View DefaultView { get; set; }
        public bool UseDefaultViewOnTargetFound { get; set; }
        public EntityCollection<View> Views { get; private set; }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void Initialize()
        {
            // Overwrite in specific implementation
        }
        #region Fields

        private ITracker tracker;
        #endregion
    }


    public class TargetEventArgs : EventArgs
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Lorsavo.MagicLens.MLC.TargetEventArgs"/> class.
        /// </summary>
        public TargetEventArgs(Target target)
        {
            this.Target = target;
        }
        #endregion

        #region Properties
        public Target Target { get; private set; }


        #endregion
    }

}
