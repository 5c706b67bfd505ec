using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// A page of a slideshow: rows of items. Its builder builds it in a slideshow layer, its controller
    /// answers for the built page (completeness, video).
    /// </summary>
    public class SlideshowPage : IEntity
    {
        /// <param name="id">"&lt;slideshow id&gt; &lt;page number from 1&gt;".</param>
        public SlideshowPage(string id)
        {
            Id = id;
            SlideshowRows = new List<SlideshowPageRow>();
        }

        public string Id { get; private set; }

        public List<SlideshowPageRow> SlideshowRows { get; private set; }

        /// <summary>
        /// Set by the model factory when it creates the page: ISlideshowBuilderFactory.CreatePageBuilder(page),
        /// which also sets <see cref="Controller"/>.
        /// </summary>
        public ISlideshowPageBuilder Builder { get; set; }

        public ISlideshowPageController Controller { get; set; }
    }
}
