using System;
using System.IO;
using Xunit;

namespace Tests
{
    // A server folder for the auto-updater stand-in, named by AUTOUPDATER_SERVER while a test runs.
    // That variable, like the current folder, is one per process: tests that use either share this collection.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class UpdateServer : IDisposable
    {
        public const string Name = "Process-wide state";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public UpdateServer()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("AUTOUPDATER_SERVER", Folder);
        }

        // Adds a file under <project>/<version>/ with the given text.
        public UpdateServer With(string releasePath, string content)
        {
            string file = Path.Combine(Folder, releasePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return this;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AUTOUPDATER_SERVER", null);
            Directory.Delete(Folder, true);
        }
    }
}
