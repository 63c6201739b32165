using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace POCPCLauncher
{
    public static class Utility
    {
        public static string GetResourceText(string fileName)
        {
            using (var stream = typeof(Utility).Assembly.GetManifestResourceStream(fileName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static string GetChecksum(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return string.Concat(md5.ComputeHash(stream).Select(x => x.ToString("x2")));
            }
        }
    }
}
