using System.IO;
using Xunit;

namespace POCPCLauncher.Tests
{
    public class ClientTests
    {
        [Fact]
        public void ChecksumIsTheFilesMd5AndChangesWithIt()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "hello");
                Assert.Equal("5d41402abc4b2a76b9719d911017c592", Utility.GetChecksum(path));

                File.AppendAllText(path, "!");
                Assert.NotEqual("5d41402abc4b2a76b9719d911017c592", Utility.GetChecksum(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ClientVersionReadsItsThreeValues()
        {
            var version = MiniJsonHelper.Deserialize<POCpcVersion>(
                "{\"ClientUrl\": \"http://127.0.0.1:8000/Live/Client.zip\", \"ClientExeFileName\": \"Client.cmd\", \"ClientChecksum\": \"abc\"}");

            Assert.Equal("http://127.0.0.1:8000/Live/Client.zip", version.ClientUrl);
            Assert.Equal("Client.cmd", version.ClientExeFileName);
            Assert.Equal("abc", version.ClientChecksum);
        }
    }
}
