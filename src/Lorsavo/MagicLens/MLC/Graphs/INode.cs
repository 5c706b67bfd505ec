/*
 * Graph node contract exposing only a string identifier.
 */
namespace Lorsavo.MagicLens.MLC.Graphs
{
    public interface INode
    {
        string Id { get; }
    }
}
