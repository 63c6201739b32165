using System.Diagnostics;
using System.Windows;

namespace POCPCLauncher
{
    public partial class ErrorPopupDialogWindow
    {
        public int ErrorCode { get; set; }

        public string ErrorText { get; set; }

        public string CustomerCenterUrl { get; set; }

        public ErrorPopupDialogWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                MyExtension.Localize(this);
                ErrorTextBlock.Text = ErrorText;
                ErrorCodeTextBlock.Text = ErrorCode.ToString();
            };
        }

        private void CustomerCenterLink_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(CustomerCenterUrl);
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
