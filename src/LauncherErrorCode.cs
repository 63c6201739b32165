namespace POCPCLauncher
{
    public enum LauncherErrorCode
    {
        LauncherSettingNotFound = 1,
        LauncherDownloadFail,
        VersionDownloadFail,
        VersionFileCorrupted,
        CleanUpFolderFail,
        ZipFileCorrupted,
        LaunchGameFail
    }
}
