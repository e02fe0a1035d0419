using Xunit;

// One test collection at a time: Mono deadlocks when two collections initialise System.Web's configuration at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
