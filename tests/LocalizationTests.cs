using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace POCPCLauncher.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void EveryKeyTheWindowsUseHasAText()
        {
            LocalizationHandler.Instance.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localization.json"));
            var source = FindSourceFolder();
            var keys = Directory.GetFiles(source, "*.xaml").Concat(Directory.GetFiles(source, "*.cs"))
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"TEXT_SYSTEM_LAUNCHER_\w+").Cast<Match>())
                .Select(match => match.Value)
                .Distinct()
                .ToList();

            Assert.Contains("TEXT_SYSTEM_LAUNCHER_CUSTOMER_SERVICE_URL", keys);
            Assert.All(keys, key => Assert.NotEqual(key, MyExtension.Localize(key)));
            Assert.Equal("TEXT_SYSTEM_LAUNCHER_UNKNOWN", MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_UNKNOWN"));
        }

        [Fact]
        public void FirstStartHoldsTheLauncherMutex()
        {
            var appId = Guid.NewGuid().ToString();

            MyExtension.CheckGlobalMutex(appId, "POCPCLauncher");

            Assert.True(Mutex.TryOpenExisting($@"Global\{appId}", out var mutex));
            mutex.Dispose();
        }

        private static string FindSourceFolder()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "src", "MainWindow.xaml")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "src");
        }
    }
}
