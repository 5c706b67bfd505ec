namespace Lorsavo.MagicLens.Core.BasicTypes
{
    /// <summary>
    /// A width and height in whole pixels, e.g. a video's size.
    /// </summary>
    public struct Dimension2i
    {
        public Dimension2i(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }
}
