using System;
using System.IO;
using MiniJSON;
using Xunit;

namespace POCPCLauncher.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void EmbeddedSettingsGiveEveryServerTargetAndTheClientPath()
        {
            var setting = MiniJsonHelper.Deserialize<LauncherSetting>(Utility.GetResourceText("LauncherSetting.json"));

            Assert.Equal("http://127.0.0.1:8000/Live/Version.json", setting.VersionJsonUrlLive);
            Assert.Equal("http://127.0.0.1:8000/LiveBackup/Version.json", setting.VersionJsonUrlLivebackup);
            Assert.Equal("http://127.0.0.1:8000/QA/Version.json", setting.VersionJsonUrlQA);
            Assert.Equal("http://127.0.0.1:8000/Review/Version.json", setting.VersionJsonUrlReview);
            Assert.Equal("http://127.0.0.1:8000/Live", setting.LauncherVersionJsonUrlLive);
            Assert.Equal("http://127.0.0.1:8000/LiveBackup", setting.LauncherVersionJsonUrlLivebackup);
            Assert.Equal("http://127.0.0.1:8000/QA", setting.LauncherVersionJsonUrlQA);
            Assert.Equal("http://127.0.0.1:8000/Review", setting.LauncherVersionJsonUrlReview);

            setting.ClientExecutable = "Client.cmd";
            Assert.Equal(Path.Combine("Client", "Client.cmd"), setting.ClientPath);
        }

        [Fact]
        public void SavedLauncherVersionDataReadsBackTheSame()
        {
            var saved = new LauncherVersionData { Version = "1.2.0", MainTitleImageURL = "http://127.0.0.1:8000/Live/\"Main\"\\Title.png", AutoLaunch = true };

            var loaded = MiniJsonHelper.Deserialize<LauncherVersionData>(Json.Serialize(saved));

            Assert.Equal(saved.Version, loaded.Version);
            Assert.Equal(saved.MainTitleImageURL, loaded.MainTitleImageURL);
            Assert.True(loaded.AutoLaunch);
        }

        [Fact]
        public void NumbersAndNullsTakeThePropertyType()
        {
            var loaded = MiniJsonHelper.Deserialize<LauncherVersionData>("{\"Version\": 2, \"MainTitleImageURL\": null, \"AutoLaunch\": true, \"Unknown\": [1.5, {}]}");

            Assert.Equal("2", loaded.Version);
            Assert.Null(loaded.MainTitleImageURL);
            Assert.True(loaded.AutoLaunch);
        }

        [Theory]
        [InlineData("{\"Version\": \"1.0.0\"")]
        [InlineData("[{\"Version\": \"1.0.0\"}]")]
        [InlineData("{\"Version\": \"1.0.0\"} trailing")]
        [InlineData("{\"Version\": 1e999}")]
        public void MalformedTextThrows(string json)
        {
            Assert.Throws<FormatException>(() => MiniJsonHelper.Deserialize<LauncherVersionData>(json));
        }
    }
}
