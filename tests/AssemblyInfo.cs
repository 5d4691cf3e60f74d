// The engine stand-in keeps one player loop and the managers are singletons: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
