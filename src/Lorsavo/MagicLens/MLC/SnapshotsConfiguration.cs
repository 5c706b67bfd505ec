namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Where the snapshots are kept: the repository path of their configuration file.
    /// </summary>
    public class SnapshotsConfiguration
    {
        public string ConfigurationFile { get; set; }
    }
}
