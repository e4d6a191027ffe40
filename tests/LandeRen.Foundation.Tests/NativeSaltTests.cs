/*
 * Writes 20 random bytes to a temp file and checks that D.d(16, file) returns the Base64 of the
 * first 16 of them. It checks this once with LIBRARY_PATH set to stubs/native and once with no
 * property but the current directory moved there. A third test points LIBRARY_PATH at the temp
 * folder and expects an exception.
 */
using LandeRen.Foundation.Common;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace LandeRen.Foundation.Tests
{
    /// <summary>
    /// Runs with stubs/native built and LD_PRELOAD naming its libkernel32.so (see the README).
    /// </summary>
    public class NativeSaltTests
    {
        /// <summary>
        /// CallerFilePath fills in this source file's compile-time path, so the folder is found
        /// from tests/LandeRen.Foundation.Tests by going up two levels to the repository root. That
        /// path must still exist where the tests run.
        /// </summary>
        private static string NativeFolder([CallerFilePath] string here = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "native"));
        }

        [Fact]
        public void SaltIsReadThroughTheNativeLibrary()
        {
            string saltFile = Path.GetTempFileName();
            byte[] salt = new byte[20];
            new Random().NextBytes(salt);
            File.WriteAllBytes(saltFile, salt);
            // For example, 16 bytes give 24 Base64 characters ending in "==". The last 4 bytes in
            // the file must not show up in the result.
            string expected = Convert.ToBase64String(salt, 0, 16);

            PropertyLoader configured = new PropertyLoader();
            configured.RegisterPropertySource(new DictionaryPropertySource { [CONST.PropertyName.LIBRARY_PATH] = NativeFolder() });
            Assert.Equal(expected, new D(configured).d(16, saltFile));

            // The current directory belongs to the whole process, so it is saved here and put back
            // in finally, whether or not the assertion passes.
            string workingFolder = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(NativeFolder());
                // A fresh PropertyLoader has no LIBRARY_PATH, so this case succeeds only by way of
                // the current directory.
                Assert.Equal(expected, new D(new PropertyLoader()).d(16, saltFile));
            }
            finally
            {
                Directory.SetCurrentDirectory(workingFolder);
            }
        }

        [Fact]
        public void AFolderWithoutTheLibraryIsRefused()
        {
            PropertyLoader loader = new PropertyLoader();
            loader.RegisterPropertySource(new DictionaryPropertySource { [CONST.PropertyName.LIBRARY_PATH] = Path.GetTempPath() });
            // Assert.Throws needs the exact type Exception, so a subclass thrown here would fail
            // the test.
            Exception refused = Assert.Throws<Exception>(() => new D(loader).d(16, "salt"));
            Assert.StartsWith("Unable to load dll", refused.Message);
        }
    }
}
