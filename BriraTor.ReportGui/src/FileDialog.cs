/*
 * Wraps one shared Win32 open dialog and one shared save dialog in static classes, so the title,
 * filter, extension and file name set by one caller stay in place for the next. Callers must pass
 * the main window to SetApplication before ShowDialog, which dims that window while the modal
 * dialog is open and restores it afterwards.
 */
using System.Windows;
using Microsoft.Win32;

namespace BriraTor.ReportGui
{
	static public class OpenFileDialog
	{
		/// <summary>
		/// Created once and reused by every call; FileName, read after ShowDialog, holds the file
		/// the user chose.
		/// </summary>
		private static Microsoft.Win32.OpenFileDialog Dialog = new Microsoft.Win32.OpenFileDialog();

		private static Window application;

		public static void SetApplication(Window application)
		{
			OpenFileDialog.application = application;
		}
		
		public static string Title
		{
			set
			{
				Dialog.Title = value;
			}
		}
		
		public static string FileName
		{
			get
			{
				return Dialog.FileName;
			}
			set
			{
				Dialog.FileName = value;
			}
		}
		
		public static string DefaultExt
		{
			set
			{
				Dialog.DefaultExt = value;
			}
		}
		
		public static string Filter
		{
			set
			{
				Dialog.Filter = value;
			}
		}
		
		public static bool? ShowDialog()
		{
			bool? res = false;
			
			// Dims the window passed to SetApplication; ShowDialog blocks until the user closes
			// the file dialog, and the window is then restored.
			application.Opacity = GuiTools.DialogOpacityOff;
			res = Dialog.ShowDialog();
			application.Opacity = GuiTools.DialogOpacityOn;
			
			return res;
		}
	}

	/// <summary>
	/// Same pattern as OpenFileDialog, but with its own dialog instance and its own window
	/// reference, so it needs its own SetApplication call.
	/// </summary>
	static public class SaveFileDialog
	{
		private static Microsoft.Win32.SaveFileDialog Dialog = new Microsoft.Win32.SaveFileDialog();

		private static Window application;

		public static void SetApplication(Window application)
		{
			SaveFileDialog.application = application;
		}
		
		public static string Title
		{
			set
			{
				Dialog.Title = value;
			}
		}
		
		public static string FileName
		{
			get
			{
				return Dialog.FileName;
			}
			set
			{
				Dialog.FileName = value;
			}
		}
		
		public static string DefaultExt
		{
			set
			{
				Dialog.DefaultExt = value;
			}
		}
		
		public static string Filter
		{
			set
			{
				Dialog.Filter = value;
			}
		}
		
		public static bool? ShowDialog()
		{
			bool? res = false;
			
			application.Opacity = GuiTools.DialogOpacityOff;
			res = Dialog.ShowDialog();
			application.Opacity = GuiTools.DialogOpacityOn;
			
			return res;
		}
	}
}
