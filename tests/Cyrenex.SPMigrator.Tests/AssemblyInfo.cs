using Xunit;

// The stand-in servers and the local stores are process-wide, so the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
