/*
 * Graph node holding an Id, label, thumbnail and start-level flag, plus an optional action that
 * DoAction runs or, when none is set, only logs a warning.
 */
using System.Collections.Generic;

using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC.Graphs
{
	public class Node : INode
	{
		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

		public Node(string id, string label, bool startLevel, string thumbnail): this(id, label, startLevel, thumbnail, new List<Node>()) { }

		public Node(string id, string label, bool startLevel, string thumbnail, List<Node> neighbours)
		{
			this.Id = id;
			this.Label = label;
			this.IsStartLevel = startLevel;
			this.Thumbnail = thumbnail;
		}
		
		public string Id { get; private set; }
		
		public string Label { get; private set; }
		
		public string Thumbnail { get; private set; }
		public bool IsStartLevel { get; private set; }

		/// <summary>
		/// ActionItem is the only member settable after construction; all other values are fixed by
		/// the constructor.
		/// </summary>
		public IExecutable ActionItem { get; set; }

		public void DoAction()
		{
            // A missing action is not treated as an error: it is logged and the call returns
            // normally.
            if(ActionItem != null)
            {
                ActionItem.Execute();
            }
            else
            {
                Log.Warn("no action item");
            }
		}
	}
}
