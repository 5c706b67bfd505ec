using System.Collections.Generic;
using System.IO;
using Lorsavo.MagicLens.Core.Async;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// The app's content: resources named by ids relative to the repository root ("images/logo.png"); an id may
    /// also name an entry inside a zip package such as a session ("browser/sessions/x.mls/session.json").
    /// The Load methods resolve in a later frame and reject with a ResourceException when the resource is
    /// missing. They all take the same two flags; only images use them (a mipmap chain; keep the image
    /// uncompressed).
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// The folder new content is written to.
        /// </summary>
        string RootPath { get; }

        IPromise<string> LoadText(string resourceId, bool generateMipMaps = false, bool uncompressed = false);

        IPromise<Sprite> LoadSprite(string resourceId, bool generateMipMaps = false, bool uncompressed = false);

        IPromise<Texture> LoadTexture(string resourceId, bool generateMipMaps = false, bool uncompressed = false);

        IPromise<Video> LoadVideo(string resourceId, bool generateMipMaps = false, bool uncompressed = false);

        IPromise<AssetBundleResource> LoadAssetBundle(string resourceId, bool generateMipMaps = false, bool uncompressed = false);

        /// <summary>
        /// Reads the resource at once.
        /// </summary>
        Stream LoadStream(string resourceId);

        /// <summary>
        /// Writes the stream's content as the resource, under RootPath.
        /// </summary>
        void SaveStream(string resourceId, Stream stream);

        /// <summary>
        /// The local path of the resource's file; when there is none, null, or with mustExist false the path
        /// where it would be written.
        /// </summary>
        string GetFilePath(string resourceId, bool mustExist = true, ResourceType resourceType = ResourceType.Auto);

        /// <summary>
        /// The ids of the files directly in the folder whose names match the wildcard pattern ("*.mls").
        /// </summary>
        IList<string> GetResourceList(string folderId, string pattern);

        /// <summary>
        /// The folder as a tree of the entries whose names match nameRegex (subfolders filled when recursive),
        /// or null when there is no such folder.
        /// </summary>
        FileSystemObject GetFileSystemObject(string folderId, bool recursive, string nameRegex);
    }
}
