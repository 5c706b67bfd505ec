using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Reads the snapshots named by a <see cref="SnapshotsConfiguration"/> from a repository.
    /// </summary>
    public class SnapshotReader
    {
        private readonly SnapshotsConfiguration configuration;
        private readonly IRepository repository;

        public SnapshotReader(SnapshotsConfiguration configuration, IRepository repository)
        {
            this.configuration = configuration;
            this.repository = repository;
        }
    }
}
