using Xunit;

// The parts keep process-wide state (PropertyBag, Log, the registry): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
