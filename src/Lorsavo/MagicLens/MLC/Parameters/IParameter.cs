/*
 * Identified entity holding one untyped, settable value.
 */
namespace Lorsavo.MagicLens.MLC.Parameters
{
    public interface IParameter : IEntity
    {
        object Value { get; set; }
    }
}
