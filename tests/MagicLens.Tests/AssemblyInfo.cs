using Xunit;

// The engine stand-in keeps one process-wide scene and frame clock: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
