using System;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// A footer bar icon was clicked.
    /// </summary>
    public class IconEventArgs : EventArgs
    {
        public int IconIndex { get; set; }
    }
}
