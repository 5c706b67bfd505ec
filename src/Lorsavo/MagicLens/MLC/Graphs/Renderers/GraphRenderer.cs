/*
 * Abstract base for graph renderers: subclasses implement Initialize, Show for a given Graph and
 * Hide, and the constructor fixes the Id.
 */
namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public abstract class GraphRenderer : IEntity
    {
        public abstract void Initialize();
        public abstract void Show(Graph graph);
        public abstract void Hide();

        public GraphRenderer(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
