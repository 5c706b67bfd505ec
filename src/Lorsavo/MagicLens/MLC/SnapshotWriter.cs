using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Writes the snapshots named by a <see cref="SnapshotsConfiguration"/> to a repository.
    /// </summary>
    public class SnapshotWriter
    {
        private readonly SnapshotsConfiguration configuration;
        private readonly IRepository repository;

        public SnapshotWriter(SnapshotsConfiguration configuration, IRepository repository)
        {
            this.configuration = configuration;
            this.repository = repository;
        }
    }
}
