using Xunit;

// The net48 parts read and write their settings files (AppConfig.xml, ConfigCVL.xml, ...) beside
// Application.StartupPath, which is the one test host folder for every test: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
