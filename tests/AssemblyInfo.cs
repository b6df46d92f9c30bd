using Xunit;

// The engine stand-in keeps one scene per process, as Unity does: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
