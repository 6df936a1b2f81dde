// Stand-in for the Actipro WPF controls: the header of a document tab (title and close button).
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls
{
    public class TabHeader : StackPanel
    {
        private readonly TextBlock titleText = new TextBlock();
        private readonly Button closeButton = new Button();

        public TabHeader(Action close)
        {
            Orientation = Orientation.Horizontal;
            closeButton.Content = "x";
            closeButton.Margin = new Thickness(6, 0, 0, 0);
            closeButton.Padding = new Thickness(3, 0, 3, 0);
            closeButton.Visibility = Visibility.Collapsed;
            closeButton.Click += (s, e) => close();
            Children.Add(titleText);
            Children.Add(closeButton);
        }

        public string Title
        {
            get { return titleText.Text; }
            set { titleText.Text = value; }
        }

        public bool IsCloseButtonVisible
        {
            get { return closeButton.Visibility == Visibility.Visible; }
            set { closeButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
