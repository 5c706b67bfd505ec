/*
 * Groups action entries under one submenu item; only action entries can be nested, so submenus go
 * just one level deep.
 */
namespace Lorsavo.MagicLens.MLC
{
    public class ViewMenuSubMenuEntry : ViewMenuEntry
    {
        public ViewMenuSubMenuEntry(string label) : base(label)
        {
            Entries = new EntityCollection<ViewMenuActionEntry>();
        }

        public EntityCollection<ViewMenuActionEntry> Entries { get; private set; }
    }
}
