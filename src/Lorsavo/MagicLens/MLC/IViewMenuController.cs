/*
 * Sets the menu for a view and shows or hides it.
 */
namespace Lorsavo.MagicLens.MLC
{
    public interface IViewMenuController
    {
        void SetMenu(View view, ViewMenu menu);
        void Show();
        void Hide();
    }
}
