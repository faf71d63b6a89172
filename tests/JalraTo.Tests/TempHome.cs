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

        /// <summary>
        /// The folder goes when the test run ends: requests a test left running may still write
        /// the app's databases after it.
        /// </summary>
        public virtual void Dispose()
        {
            var home = Home;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try { Directory.Delete(home, true); } catch (IOException) { }
            };
        }
    }
}
