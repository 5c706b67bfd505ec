using System.Collections.Generic;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// A file or folder of a browsable tree (repository folders, recorded sessions, user files).
    /// </summary>
    public class FileSystemObject
    {
        /// <summary>
        /// The kind of a node. The callers spell the kinds in several ways; spellings of one kind share a value:
        /// every folder, including the root of a tree, is a Directory; a COLLADA model (".dae") is a file kind of
        /// its own, so the browser can load its thumbnail.
        /// </summary>
        public enum FileSystemType
        {
            Directory = 0,
            DIRECTORY = Directory,
            Folder = Directory,
            FOLDER = Directory,
            Root = Directory,
            root = Directory,
            File = 1,
            FILE = File,
            dae = 2
        }

        /// <param name="resourceId">The id of the node; its last segment is the node's name.</param>
        /// <param name="path">Where the node lives: the local file path, or the id again where there is none.</param>
        public FileSystemObject(string resourceId, string path, FileSystemType type, FileSystemObject parent)
        {
            ResourceId = resourceId;
            Path = path;
            Type = type;
            Parent = parent;
            Name = resourceId.TrimEnd('/').Substring(resourceId.TrimEnd('/').LastIndexOf('/') + 1);
            Children = new List<FileSystemObject>();
        }

        public string Name { get; set; }

        public string ResourceId { get; private set; }

        public string Path { get; private set; }

        public FileSystemType Type { get; private set; }

        public FileSystemObject Parent { get; set; }

        public List<FileSystemObject> Children { get; private set; }

        public void AddChild(FileSystemObject child)
        {
            child.Parent = this;
            Children.Add(child);
        }
    }
}
