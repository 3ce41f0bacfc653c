// The tests share static state (the data folder path, the event bus), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
