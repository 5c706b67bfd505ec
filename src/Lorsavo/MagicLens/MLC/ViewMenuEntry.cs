/*
 * Base for menu entries: a label fixed at construction and an optional icon resource id, either of
 * which is omitted when null or empty.
 */
namespace Lorsavo.MagicLens.MLC
{
    public class ViewMenuEntry : IEntity
    {
        public ViewMenuEntry(string label)
        {
            this.Label = label;
        }

        public string Id { get; private set; }
        public string Label { get; private set; }
        public string IconResourceId { get; set; }
    }
}
