using Xunit;

// The network settings (NetworkConfigurationManager) and the logger factory are process-wide, so
// the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
