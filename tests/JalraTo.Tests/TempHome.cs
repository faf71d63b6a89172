using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalraTo.Tests
{
    /// <summary>
    /// Points HOME, and the documents folder the app stores in, at a new temporary folder for
    /// each test.
    /// </summary>
    public abstract class TempHome : IDisposable
    {
        protected readonly string Home = Path.Combine(Path.GetTempPath(), "jalrato-" + Guid.NewGuid().ToString("N"));

        protected TempHome()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Home);
        }

        public virtual void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
