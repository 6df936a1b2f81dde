using System.Windows;
using System.Windows.Controls;
using BriraTor.CGCommon;

namespace BriraTor.ReportGui.GuiControls
{
	/// <summary>
	/// Interaction logic for DialogAbout.xaml
	/// </summary>
  public partial class DialogAbout : Window
  {
    private Window parent;

    public DialogAbout(Window w)
    {
      InitializeComponent();
      parent = w;
      // Owner ties this dialog to the given window, and parent is kept separately so the load and
      // unload handlers can change that window's opacity.
      Owner = w;

      AssemblyInfo ai = new AssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly());

      string product = ai.Product;
      string version = ai.FileVersion;

      lbNameAndVersion.Content = GuiTools.ContentQuoteUnderscore(product) + " " + GuiTools.ContentQuoteUnderscore(version);
      lbCopyright.Content = GuiTools.ContentQuoteUnderscore(ai.Copyright);
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the dialog when it was opened with ShowDialog.
      this.DialogResult = true;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOff;
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOn;
    }

  }

}
