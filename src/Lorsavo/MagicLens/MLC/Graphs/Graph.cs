/*
 * Graph of Node objects with its own Id. AddNode builds a Node, adds it, and returns the existing
 * node if that Id is already present.
 */
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC.Graphs
{
	public class Graph : GenericGraph<Node>, IEntity
	{
		public Graph(string id)
		{
			this.Id = id;
		}
		
		public string Id { get; private set; }

		public Node AddNode (string id, string label, bool startlevelNode, string thumbnail)
		{
			Node node = new Node(id, label, startlevelNode, thumbnail);
			return AddNode(node, startlevelNode);
		}
	}
}
