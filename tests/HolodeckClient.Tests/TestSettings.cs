// The tests share static state (LSSettings, ConfigManager, the certificate check of the web requests): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
