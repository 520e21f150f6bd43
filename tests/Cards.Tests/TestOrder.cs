using Xunit;

// The app's tests share one device stand-in (its UI thread waits for the process to go quiet), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
