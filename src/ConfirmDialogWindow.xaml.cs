using System;
using System.Windows;

namespace POCPCLauncher
{
    public partial class ConfirmDialogWindow
    {
        public Action OnYes { get; set; }

        public string Caption { get; set; }

        public ConfirmDialogWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                CaptionTextBlock.Text = Caption;
                MyExtension.Localize(this);
            };
        }

        private void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnYes?.Invoke();
            Close();
        }

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
