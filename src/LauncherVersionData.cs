namespace POCPCLauncher
{
    public class LauncherVersionData
    {
        public string Version { get; set; }

        public string MainTitleImageURL { get; set; }

        public bool AutoLaunch { get; set; }
    }
}
