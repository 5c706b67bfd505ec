/*
 * Decorates an IRepository: each read hands its id to Map, and the mapped id goes to the wrapped
 * repository with the flags unchanged, while the other members forward directly. Map asks the
 * localizer on every call and nothing is cached here, so a language change made through the
 * localizer applies to the next read without rebuilding this wrapper.
 */
using System.Collections.Generic;
using System.IO;
using Lorsavo.MagicLens.Core.Async;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// A repository that reads every resource as its language variant, chosen by a RepositoryLocalizer.
    /// Writing, listing and file trees use the ids as given.
    /// </summary>
    public class LocalizedRepository : IRepository
    {
        /// <summary>
        /// Receives every call, with mapped ids for reads, and is also the repository the localizer
        /// maps against.
        /// </summary>
        private readonly IRepository repository;
        /// <summary>
        /// Decides the mapping; it is consulted on every Map call.
        /// </summary>
        private readonly RepositoryLocalizer localizer;

        public LocalizedRepository(IRepository repository, RepositoryLocalizer localizer)
        {
            this.repository = repository;
            this.localizer = localizer;
        }

        public string RootPath
        {
            // The write folder is the wrapped repository's, matching SaveStream, which writes
            // there without mapping.
            get { return repository.RootPath; }
        }

        public IPromise<string> LoadText(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            // Only the id changes; generateMipMaps and uncompressed pass through untouched, as in
            // every Load method here.
            return repository.LoadText(Map(resourceId), generateMipMaps, uncompressed);
        }

        public IPromise<Sprite> LoadSprite(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            return repository.LoadSprite(Map(resourceId), generateMipMaps, uncompressed);
        }

        public IPromise<Texture> LoadTexture(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            return repository.LoadTexture(Map(resourceId), generateMipMaps, uncompressed);
        }

        public IPromise<Video> LoadVideo(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            return repository.LoadVideo(Map(resourceId), generateMipMaps, uncompressed);
        }

        public IPromise<AssetBundleResource> LoadAssetBundle(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            return repository.LoadAssetBundle(Map(resourceId), generateMipMaps, uncompressed);
        }

        public Stream LoadStream(string resourceId)
        {
            return repository.LoadStream(Map(resourceId));
        }

        public void SaveStream(string resourceId, Stream stream)
        {
            repository.SaveStream(resourceId, stream);
        }

        public string GetFilePath(string resourceId, bool mustExist = true, ResourceType resourceType = ResourceType.Auto)
        {
            // The path is looked up for the mapped id, so with mustExist false it is where the
            // mapped resource would be written, not the id passed in.
            return repository.GetFilePath(Map(resourceId), mustExist, resourceType);
        }

        public IList<string> GetResourceList(string folderId, string pattern)
        {
            return repository.GetResourceList(folderId, pattern);
        }

        public FileSystemObject GetFileSystemObject(string folderId, bool recursive, string nameRegex)
        {
            return repository.GetFileSystemObject(folderId, recursive, nameRegex);
        }

        /// <summary>
        /// Passes the wrapped repository rather than this wrapper, so any lookup the localizer
        /// makes in it uses ids as given and is not mapped a second time.
        /// </summary>
        private string Map(string resourceId)
        {
            return localizer.MapResourceId(resourceId, repository);
        }
    }
}
