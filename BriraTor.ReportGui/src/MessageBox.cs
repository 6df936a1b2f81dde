/*
 * Shows standard WPF message boxes while dimming a window behind them. Each overload sets a
 * window's Opacity to GuiTools.DialogOpacityOff, calls System.Windows.MessageBox.Show, sets
 * Opacity to GuiTools.DialogOpacityOn, and returns the user's choice. Show does not return until
 * the box is closed. Overloads without an owner dim the window stored by SetApplication, so
 * SetApplication has to run before any of them. Overloads that take an owner dim that window
 * instead and read no stored state.
 */
using System.Windows;

namespace BriraTor.ReportGui
{
  public static class MessageBox
  {
    /// <summary>
    /// Window dimmed by the owner-less overloads. It stays null until SetApplication is called, and
    /// until then those overloads throw a NullReferenceException when they set Opacity, before any
    /// box appears.
    /// </summary>
    static Window application = null;

    /// <summary>
    /// Stores the window used by later owner-less calls. A second call replaces the first window,
    /// and passing null brings back the state in which those overloads throw.
    /// </summary>
    public static void SetApplication(Window application)
    {
      MessageBox.application = application;
    }

    /// <summary>
    /// Shorthand overload with an empty caption, only an OK button and the Asterisk icon.
    /// </summary>
    public static MessageBoxResult Show(string message)
    {
      // The window is dimmed before the call because Show is modal, so it stays dimmed for exactly
      // as long as the box is open.
      application.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      // Sets the fixed on-value rather than the opacity the window had before, so the window ends
      // at DialogOpacityOn whatever its opacity was before.
      application.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    public static MessageBoxResult Show(string message, string caption)
    {
      application.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      application.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    /// <summary>
    /// Lets the caller choose the buttons; for example, MessageBoxButton.YesNo lets the caller read
    /// Yes or No from the result. The icon stays Asterisk.
    /// </summary>
    public static MessageBoxResult Show(string message, string caption, MessageBoxButton messageBoxButton)
    {
      application.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(message, caption, messageBoxButton, MessageBoxImage.Asterisk);
      application.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    public static MessageBoxResult Show(string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon)
    {
      application.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(message, caption, messageBoxButton, icon);
      application.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    /// <summary>
    /// Adds the preselected default result, which is passed unchanged to the WPF call, as are the
    /// options in the next overload.
    /// </summary>
    public static MessageBoxResult Show(string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon, MessageBoxResult messageBoxResult)
    {
      application.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(message, caption, messageBoxButton, icon, messageBoxResult);
      application.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    public static MessageBoxResult Show(string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon, MessageBoxResult messageBoxResult, MessageBoxOptions messageBoxOptions)
    {
      application.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(message, caption, messageBoxButton, icon, messageBoxResult, messageBoxOptions);
      application.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    /// <summary>
    /// Owner overloads use the same dim, show and restore steps on the given window, which WPF also
    /// makes the owner of the box. The stored window is not touched, so these overloads work
    /// without SetApplication.
    /// </summary>
    public static MessageBoxResult Show(Window owner, string message)
    {
      owner.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(owner, message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      owner.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    public static MessageBoxResult Show(Window owner, string message, string caption)
    {
      owner.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      owner.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton messageBoxButton)
    {
      owner.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(owner, message, caption, messageBoxButton, MessageBoxImage.Asterisk);
      owner.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon)
    {
      owner.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(owner, message, caption, messageBoxButton, icon);
      owner.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon, MessageBoxResult messageBoxResult)
    {
      owner.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(owner, message, caption, messageBoxButton, icon, messageBoxResult);
      owner.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }

    public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage icon, MessageBoxResult messageBoxResult, MessageBoxOptions messageBoxOptions)
    {
      owner.Opacity = GuiTools.DialogOpacityOff;
      MessageBoxResult result = System.Windows.MessageBox.Show(owner, message, caption, messageBoxButton, icon, messageBoxResult, messageBoxOptions);
      owner.Opacity = GuiTools.DialogOpacityOn;
      return result;
    }
  }
}
