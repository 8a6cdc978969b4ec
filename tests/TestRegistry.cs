using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Points Mono's registry at a fresh folder before any test touches HKLM.</summary>
    public abstract class TestRegistry
    {
        static TestRegistry()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "tsu-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", sDir);
        }
    }
}
