/*
 * Focus point kinds: a position or a model.
 */
namespace Lorsavo.MagicLens.MLC
{
    public enum FocusPointType
    {
        Position,
        Model
    }
}
