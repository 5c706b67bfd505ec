using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;


namespace Lorsavo.MagicLens.MLC.Graphs
{
	/// <summary>
	/// A directed graph kept as a node list plus an edge list. An edge with a null parent marks a
	/// start level node. Lookups match by Id, and edges compare by reference.
	/// </summary>
	public class GenericGraph<T> where T : class, INode
	{
		private struct Edge
		{
			public readonly T parent;
			public readonly T child;
			
			public Edge(T from, T to)
			{
				parent = from;
				child = to;
			}
			
			/// <summary>
			/// Compares parent and child by reference. It is only called from AddEdge with Edge
			/// values.
			/// </summary>
			public override bool Equals(object obj)
			{
				Edge o = (Edge)obj;
				return parent == o.parent && child == o.child;
			}
		}

		protected static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

		List<T> nodes;
		List<Edge> edges;
		
		public GenericGraph()
		{
			nodes = new List<T>();
			edges = new List<Edge>();
		}

		/// <summary>
		/// Adds a node in the graph.
		/// Should only be called by the Graph class.
		/// </summary>
		/// <param name="node"> Node to add. </param>
		/// <param name="startlevelNode"> If true, it is a start level node (not connected to any parent). </param>
		/// <returns> The node added. </returns>
		public T AddNode(T node, bool startlevelNode = false)
		{
			// On a duplicate Id the stored node is kept and returned and the passed node is
			// dropped, so callers must use the return value.
			T nodeFound = GetNode(node.Id);
			if(nodeFound == null)
			{
				nodes.Add(node);
			}
			else
			{
				Log.InfoFormat("Node \"{0}\" already exists", node.Id);
				node = nodeFound;
			}

			if(startlevelNode)
			{
				// The null-parent edge is the start level marker. AddEdge skips duplicates, so
				// repeated calls leave a single marker.
				AddEdge(null, node);
			}

			return node;
		}

		/// <summary>
		/// Deletes a node from the graph and all of its connections.
		/// </summary>
		/// <param name="id"> The node ID </param>
		public void DestroyNode(string id)
		{
			T nodeToDestroy = GetNode(id);
			if(nodeToDestroy == null)
			{
				Log.WarnFormat("Node \"{0}\" is not part of the graph. Cannot destroy it", id);
				return;
			}

			nodes.Remove(nodeToDestroy);

			// Removes incoming edges, including the start marker, and outgoing ones. Children left
			// with no parent are not made start level.
			edges.RemoveAll(e => e.parent == nodeToDestroy || e.child == nodeToDestroy);
		}

		/// <summary>
		/// Deletes a node from the graph and remove all its connections.
		/// </summary>
		/// <param name="node"> The node to destroy. </param>
		public void DestroyNode(T node)
		{
			Log.InfoFormat("Trying to destroy node \"{0}\".", node.Id);
			DestroyNode(node.Id);
		}

		/// <summary>
		/// Add a connection between two nodes.
		/// </summary>
		/// <param name="nodeAId"> The parent node ID. </param>
		/// <param name="nodeBId"> The child node ID. </param>
		public void AddConnection(string nodeAId, string nodeBId)
		{
			// Both ends are resolved by Id, so the stored instances are connected even if other
			// instances with the same Id were passed.
			T nodeA = GetNode(nodeAId);
			T nodeB = GetNode(nodeBId);
			if(nodeA != null && nodeB != null)
			{
				AddEdge(nodeA, nodeB);
			}
			else
			{
				Log.WarnFormat("Connection could not be added. node \"{0}\" {1}, node \"{2}\" {3}. ",
				                nodeAId, nodeA != null ? "exists" : "does not exist",
				                nodeBId, nodeB != null ? "exists" : "does not exist");
			}
		}

		/// <summary>
		/// Add a connection between two nodes.
		/// </summary>
		/// <param name="nodeA"> The parent node. </param>
		/// <param name="nodeB"> The child node. </param>
		public void AddConnection(T nodeA, T nodeB)
		{
			// A null argument throws on .Id. Use AddNode with startlevelNode to connect from the
			// null root.
			AddConnection(nodeA.Id, nodeB.Id);
		}

		/// <summary>
		/// Remove a connection between two nodes.
		/// </summary>
		/// <param name="nodeAId"> The parent node ID. </param>
		/// <param name="nodeBId"> The child node ID. </param>
		public void RemoveConnection(string nodeAId, string nodeBId)
		{
			T nodeA = GetNode(nodeAId);
			T nodeB = GetNode(nodeBId);
			if(nodeA != null && nodeB != null)
			{
				// AddEdge prevents duplicate edges, so at most one edge is removed.
				edges.RemoveAll(e => e.parent == nodeA && e.child == nodeB);
			}
			else
			{
				Log.WarnFormat("Connection could not be removed. node \"{0}\" {1}, node \"{2}\" {3}. ",
				                nodeAId, nodeA != null ? "exists" : "does not exist",
				                nodeBId, nodeB != null ? "exists" : "does not exist");
			}
		}

		/// <summary>
		/// Remove a connection between two nodes.
		/// </summary>
		/// <param name="nodeA"> The parent node. </param>
		/// <param name="nodeB"> The child node. </param>
		public void RemoveConnection(T nodeA, T nodeB)
		{
			RemoveConnection(nodeA.Id, nodeB.Id);
		}

		/// <summary>
		/// Gets the start level nodes.
		/// A start level node is a node which is not a child of any node.
		/// </summary>
		/// <returns> The start level nodes. </returns>
		public List<T> GetStartlevelNodes()
		{
			return GetChildNodes(null);
		}

		/// <summary>
		/// Gets all nodes connected to the specified node.
		/// </summary>
		/// <param name="node"> The node whose connections are returned. </param>
		/// <returns> A list of nodes connected to the specified node. </returns>
		public List<T> GetConnectedNodes(T node)
		{
			// Parents come first, then children. A node that is both a parent and a child of this
			// node is listed twice.
			List<T> connections = GetParentNodes(node);
			connections.AddRange(GetChildNodes(node));
            return connections;
		}

		/// <summary>
		/// Gets all nodes connected to the node with the specified ID.
		/// </summary>
		/// <param name="nodeId"> The node ID. </param>
		/// <returns> A list of nodes connected to the specified node. </returns>
		public List<T> GetConnectedNodes(string nodeId)
		{
			T node = GetNode(nodeId);
			return node != null ? GetConnectedNodes(node) : new List<T>();
		}

		/// <summary>
		/// Gets the parent nodes of the specified node.
		/// If the specified node is a start level node, nothing happen.
		/// </summary>
		/// <param name="node"> The node whose parents are returned. </param>
		/// <returns> The parent of the specified node. </returns>
		public List<T> GetParentNodes(T node)
		{
			List<T> parents = new List<T>(edges.Count);

			for (int i = 0; i < edges.Count; ++i)
			{
				Edge edge = edges[i];

				// Skips the start level marker, so a start level node with no real parents returns
				// an empty list.
				if(edge.child == node && edge.parent != null){
					parents.Add(edge.parent);
				}
			}

			return parents;
		}

		/// <summary>
		/// Gets the child nodes of the specified node.
		/// </summary>
		/// <param name="node"> The node whose children are returned. </param>
		/// <returns> The children of the specified node. </returns>
		public List<T> GetChildNodes(T node)
		{
			List<T> children = new List<T>(edges.Count);
			
			for (int i = 0; i < edges.Count; ++i)
			{
				Edge edge = edges[i];
				// With node null this returns the start level nodes.
				if(edge.parent == node)
				{
					children.Add(edge.child);
				}
			}

			return children;
		}

		/// <summary>
		/// Gets the index (in the node list of the specified parent node) of the specified child node.
		/// </summary>
		/// <param name="parent"> The parent node. </param>
		/// <param name="child"> The child node. </param>
		/// <returns> The index in the node list of the parent node of the child node. -1 if not found. </returns>
		public int GetParentIndexOfNode(T parent, T child)
		{
            // Counts the edges into child in edge-list order, and the null-parent marker counts.
            // For edges (null,C),(A,C),(B,C), GetParentIndexOfNode(B,C) is 2, while B is at index
            // 1 in GetParentNodes(C).
            int index = 0;
			for (int i = 0; i < edges.Count; ++i)
            {
				Edge edge = edges[i];

				if(edge.parent == parent && edge.child == child)
				{
					return index;
				}

				if(edge.child == child)
				{
					++index;
				}
			}
			
			return -1;
		}

		/// <summary>
		/// Gets the index (in the node list of the specified parent node) of the specified child node.
		/// </summary>
		/// <param name="parent"> The parent node. </param>
		/// <param name="child"> The child node. </param>
		/// <returns> The index in the node list of the child node of the parent node. -1 if not found. </returns>
		public int GetChildIndexOfNode(T parent, T child)
		{
			// Position among parent's children in edge insertion order, matching GetChildNodes.
			// For edges (P,X),(Q,Y),(P,Z), GetChildIndexOfNode(P,Z) is 1.
			int index = 0;
			for (int i = 0; i < edges.Count; ++i)
			{
				Edge edge = edges[i];
				
				if(edge.parent == parent && edge.child == child)
				{
					return index;
				}
				
				if(edge.parent == parent)
				{
					++index;
				}
			}
			
			return -1;
		}

		/// <summary>
		/// Gets the node with the specified ID.
		/// </summary>
		/// <param name="id"> The ID of the node to get. </param>
		/// <returns> The node if found. Otherwise returns null. </returns>
		public T GetNode(string id)
		{
			// A linear search that returns the first node whose Id matches by string equality.
			return nodes.Find(n => n.Id == id);
		}

		/// <summary>
		/// Gets a list of all nodes of the graph.
		/// </summary>
		/// <returns> The list of all nodes of the graph. </returns>
		public List<T> GetNodes()
		{
			// Returns a copy, so callers cannot change the graph's list; the node instances are
			// shared.
			return new List<T>(nodes);
		}

		/// <summary>
		/// Convert the current graph to another graph using the specified converter.
		/// To convert the current graph you must specify a converter to convert nodes of T to nodes of typeof(TOutput). 
		/// </summary>
		/// <param name="converter"> The converter. </param>
		/// <typeparam name="TOutput"> The node type of the output graph. </typeparam>
		/// <returns> A new graph of the specified type. </returns>
		public GenericGraph<TOutput> Convert<TOutput>(System.Converter<T, TOutput> converter) where TOutput : class, INode
		{
			GenericGraph<TOutput> convertedGraph = new GenericGraph<TOutput>();

			// ConvertAll keeps order, so source index i maps to converted index i and the edges
			// can be rebuilt by index.
			convertedGraph.nodes = nodes.ConvertAll(converter);
			
			for(int i = 0; i < edges.Count; ++i)
			{
				Edge edge = edges[i];
				int parentIndex = GetNodeIndex(edge.parent);
				int childIndex = GetNodeIndex(edge.child);
				// A null parent gives index -1 and stays null, which keeps the start level marker.
				// DestroyNode removes a node's edges, so a child index is always found.
				TOutput convertedParent = parentIndex == -1 ? null : convertedGraph.nodes[parentIndex];
				TOutput convertedChild = convertedGraph.nodes[childIndex];
				
				convertedGraph.edges.Add(new GenericGraph<TOutput>.Edge(convertedParent, convertedChild));
			}

			return convertedGraph;
		}

		private int GetNodeIndex(T node)
		{
			// Reference match, not Id, because edges hold instances.
			return nodes.FindIndex(n => n == node);
		}

		/// <summary>
		/// Adds an edge connecting nodeA to nodeB.
		/// </summary>
		/// <param name="nodeA"> NodeA, the parent node. </param>
		/// <param name="nodeB"> NodeB, the child node. </param>
		private void AddEdge(T nodeA, T nodeB)
		{
			Edge edge = new Edge(nodeA, nodeB);
			// Duplicate edges are ignored.
			if(!edges.Exists(e => e.Equals(edge)))
			{
				edges.Add(edge);
			}
		}
	}
}
