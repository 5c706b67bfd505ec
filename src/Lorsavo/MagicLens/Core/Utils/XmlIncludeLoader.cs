using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.Core.Utils
{
    /// <summary>
    /// Loads an XML resource with its includes expanded. An element &lt;include src="parts/models.xml"/&gt; anywhere
    /// below the root is replaced by the root element of the resource it names; src is relative to the folder of
    /// the including resource, and included resources may include others.
    /// </summary>
    public class XmlIncludeLoader
    {
        private const string IncludeElement = "include";
        private const string SourceAttribute = "src";

        private readonly IRepository repository;

        public XmlIncludeLoader(IRepository repository)
        {
            this.repository = repository;
        }

        public IPromise<string> LoadXMLAsString(string resourceId)
        {
            return LoadElement(resourceId).Then(root => root.ToString(SaveOptions.DisableFormatting));
        }

        private IPromise<XElement> LoadElement(string resourceId)
        {
            int folderEnd = resourceId.LastIndexOf('/');
            string folder = folderEnd < 0 ? string.Empty : resourceId.Substring(0, folderEnd);

            return repository.LoadText(resourceId, false, true).ThenP(text =>
            {
                XElement root = XElement.Parse(text, LoadOptions.PreserveWhitespace);
                List<XElement> includes = root.Descendants(IncludeElement).ToList();
                IEnumerable<IPromise<XElement>> included = includes.Select(include =>
                    LoadElement(PathUtils.Normalize(PathUtils.CombinePathForward(folder, (string)include.Attribute(SourceAttribute)))));

                return Promise.Sync(included).Then(elements =>
                {
                    for (int i = 0; i < includes.Count; i++)
                    {
                        includes[i].ReplaceWith(elements[i]);
                    }
                    return root;
                });
            });
        }
    }
}
