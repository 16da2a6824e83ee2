using Xunit;

// The code under test keeps process-wide state (Globals, Settings.Instance, the host stand-ins'
// sessions), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
