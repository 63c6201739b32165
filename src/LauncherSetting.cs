using System.IO;

namespace POCPCLauncher
{
    public class LauncherSetting
    {
        public string VersionJsonUrlLive { get; set; }

        public string VersionJsonUrlLivebackup { get; set; }

        public string VersionJsonUrlQA { get; set; }

        public string VersionJsonUrlReview { get; set; }

        public string LauncherVersionJsonUrlLive { get; set; }

        public string LauncherVersionJsonUrlLivebackup { get; set; }

        public string LauncherVersionJsonUrlQA { get; set; }

        public string LauncherVersionJsonUrlReview { get; set; }

        public string ClientFolder { get; set; }

        public string ClientExecutable { get; set; }

        public string ClientPath => Path.Combine(ClientFolder, ClientExecutable);
    }
}
