namespace SharedFunctions.Tests
{
    /// <summary>
    /// The tests are an application of their own: running this entry point in the test domain makes
    /// the test assembly its entry assembly, whose folder the AdvancedModuleCatalog searches first.
    /// </summary>
    public static class TestProgram
    {
        public static void Main()
        {
        }
    }
}
