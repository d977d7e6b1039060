// Stand-in for the maker's ASTUIWidget library: the About box, with the logo and the program's name and version.
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ASTUIWidget.Dialogs
{
    public class AboutDialog : Window
    {
        /// <summary>
        /// logoPath is taken from the program's folder; a missing file shows no logo.
        /// </summary>
        public AboutDialog(string title, string logoPath)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel panel = new StackPanel { Margin = new Thickness(20) };

            string path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logoPath));
            if (File.Exists(path))
            {
                panel.Children.Add(new Image { Source = new BitmapImage(new Uri(path)), MaxWidth = 128, MaxHeight = 128 });
            }

            AssemblyName name = Assembly.GetEntryAssembly().GetName();
            panel.Children.Add(new TextBlock { Text = name.Name, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 10, 0, 0) });
            panel.Children.Add(new TextBlock { Text = "Version " + name.Version });

            Button btnOK = new Button { Content = "OK", MinWidth = 75, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            btnOK.Click += (sender, e) => Close();
            panel.Children.Add(btnOK);

            Content = panel;
        }
    }
}
