using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace POCPCLauncher
{
    public static class MyExtension
    {
        private static Mutex _globalMutex;

        public static string Localize(string key)
        {
            return LocalizationHandler.Instance.TryGetText(key, out var text) ? text : key;
        }

        public static void Localize(Window window)
        {
            LocalizeTree(window);
        }

        private static void LocalizeTree(DependencyObject element)
        {
            if (element is TextBlock textBlock && LocalizationHandler.Instance.TryGetText(textBlock.Text, out var text))
            {
                textBlock.Text = text;
            }
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                LocalizeTree(child);
            }
        }

        public static void CheckGlobalMutex(string appId, string title)
        {
            _globalMutex = new Mutex(true, $@"Global\{appId}", out var createdNew);
            if (createdNew)
            {
                return;
            }

            var window = FindWindow(null, title);
            if (window != IntPtr.Zero)
            {
                ShowWindow(window, SwRestore);
                SetForegroundWindow(window);
            }
            Environment.Exit(0);
        }

        public static bool CheckUpdated(LauncherVersionData local, LauncherVersionData latest)
        {
            if (!Version.TryParse(latest?.Version, out var latestVersion))
            {
                return false;
            }
            return !Version.TryParse(local?.Version, out var localVersion) || latestVersion > localVersion;
        }

        public static void Update(LauncherVersionData local, LauncherVersionData latest)
        {
            local.Version = latest.Version;
        }

        private const int SwRestore = 9;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr window, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);
    }
}
