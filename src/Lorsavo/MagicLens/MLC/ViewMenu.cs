/*
 * Defines a menu by its id and a collection of entries, either action entries or submenu entries,
 * which a controller turns into menu items.
 */
namespace Lorsavo.MagicLens.MLC
{
    public class ViewMenu : IEntity
    {
        public string Id { get; private set; }

        public EntityCollection<ViewMenuEntry> Entries { get; private set; }

        public ViewMenu(string id)
        {
            this.Id = id;
            Entries = new EntityCollection<ViewMenuEntry>();
        }
    }
}
