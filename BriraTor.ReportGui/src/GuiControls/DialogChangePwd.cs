/*
 * Changes the current user's password. Key presses in the password boxes re-check the new password
 * and enable OK only when it converts to Latin-1 without loss, matches its repeat and differs from
 * the present password. OK encrypts both passwords with the user's RSA public key, sends them in
 * one request and waits for the reply. On failure it shows a status text mapped from the reply; on
 * success it stores the new password in memory and closes.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;

using BriraTor.ReportLib;
using BriraTor.ReportProtocol;
using BriraTor.Crypto;
using BriraTor.ReportGui;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
	public partial class DialogChangePwd: Window
	{

		private ReportUser currentUser { get { return ReportUser.CurrentUser; } }
		private Window parent;
		/// <summary>
		/// Starts true; OK is enabled only when both this flag and newPwdValid are true.
		/// </summary>
		private bool currentPwdValid = true;
		private bool newPwdValid = false;

		/// <summary>
		/// Code page 28591; it is used both for the bytes sent to the server and for the lossless
		/// check in evaluateOKButton.
		/// </summary>
		private Encoding iso8859_1_encoding = Encoding.GetEncoding(28591);

		public DialogChangePwd(Window w, Window owner)
		{
			InitializeComponent();
			
			parent = w;
			this.Title = ReportLanguage.CHANGEPWD_TITLE_TEXT;
			
			if (owner != null) this.Owner = owner;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			parent.Opacity = GuiTools.DialogOpacityOff;
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			parent.Opacity = GuiTools.DialogOpacityOn;
		}

		/// <summary>
		/// Alerts get red text and other messages black; UpdateLayout makes the change show at
		/// once.
		/// </summary>
		private void SetStatus(string str, bool isAlert = true)
		{
			if (isAlert)
			{
				tbStatus.Foreground = System.Windows.Media.Brushes.Red;
			}
			else
			{
				tbStatus.Foreground = System.Windows.Media.Brushes.Black;
			}
			
			tbStatus.Text = str;
			tbStatus.UpdateLayout();
			
		}
		private void ResetStatus()
		{
			tbStatus.Text = "";
			tbStatus.UpdateLayout();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// prevent multiple / automatic starting of operation:
			btnOk.IsEnabled = false;
			
			
			// Both passwords become Latin-1 bytes before encryption, the same encoding the
			// lossless check in evaluateOKButton uses.
			byte[] presentPwdAsForeignLatin1 = iso8859_1_encoding.GetBytes(pbPresentPassword.Password);

			byte[] newPwdAsLatin1 = iso8859_1_encoding.GetBytes(pbPassword.Password);


			RSACrypto cryptoRsa = new RSACrypto(ReportUser.CurrentUser.publicKey);

			string encryptedCurrentPw = cryptoRsa.Encrypt(presentPwdAsForeignLatin1);
			string encryptedPw = cryptoRsa.Encrypt(newPwdAsLatin1);
			
			ChangePasswordReq m = new ChangePasswordReq(encryptedCurrentPw, encryptedPw);
			
			// Blocks until the reply arrives; a reply of any other type becomes null through the
			// as cast and is reported with the generic error text.
			ChangePasswordReply r = ReportUser.CurrentUser.SrvPort.sendAndWait(m) as ChangePasswordReply;

			if (r == null || !r.Success)
			{
				if (r != null)
				{
					// Maps the server's result code to a message; any unknown code falls through
					// to the generic error text.
					switch (r.Result)
					{
						case "invalidCurrentPassword":
							SetStatus(ReportLanguage.CHANGEPWD_INVALIDCURRENTPASSWORD_TEXT);
							break;
						case "passwordAlreadyUsed":
							SetStatus(ReportLanguage.CHANGEPWD_ALREADYUSED_TEXT);
							break;
						case "passwordTooWeak":
							SetStatus(ReportLanguage.CHANGEPWD_TOOWEAK_TEXT);
							break;
						case "passwordNotChangedInStatDB":
							SetStatus(ReportLanguage.CHANGEPWD_STATFAILED_TEXT);
							break;
						case "passwordNotChangedServiceMode":
							SetStatus(ReportLanguage.CHANGEPWD_MAINTENANCE_TEXT);
							break;
						default:
							SetStatus(ReportLanguage.CHANGEPWD_OTHERERROR_TEXT);
							break;
					}
				}
				else
				{
					SetStatus(ReportLanguage.CHANGEPWD_OTHERERROR_TEXT);							
				}
				
				// Re-enabled so the user can correct the input and try again.
				btnOk.IsEnabled = true;
				return;
			}
			
			// seems we succeeded, so store new password in memory variable:
			ReportUser.CurrentUser.SetPassword(pbPassword.Password);

			MessageBox.Show(ReportLanguage.CHANGEPWD_SUCCESS_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			DialogResult = true;			
		}

		/// <summary>
		/// Return is ignored, so pressing it doesn't re-run the check; any other key re-evaluates
		/// the OK button.
		/// </summary>
		private void presentPasswordKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				return;
			}
			evaluateOKButton();
		}

		private void newPasswordKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				return;
			}
			evaluateOKButton();
		}

		private void evaluateOKButton()
		{
			SetStatus("", true);

			string newPwd = pbPassword.Password;
			string repeated = pbRepeatPassword.Password;

			// Characters outside Latin-1 are replaced during encoding, so decoding gives back a
			// different string. For example, a password containing "€" fails this round trip and
			// shows the invalid-characters status.
			byte[] newPwdAsLatin1 = this.iso8859_1_encoding.GetBytes(newPwd);
			byte[] repeatedAsLatin1 = this.iso8859_1_encoding.GetBytes(repeated);

			string newPwdStr = this.iso8859_1_encoding.GetString(newPwdAsLatin1);
			string repeatedStr = this.iso8859_1_encoding.GetString(repeatedAsLatin1);


			if (newPwd != newPwdStr || repeated != repeatedStr)
			{
				SetStatus(ReportLanguage.CHANGEPWD_INVALIDCHARS_TEXT);
				newPwdValid = false;
			}
			else
			if (newPwd != repeated || pbPresentPassword.Password == newPwd)
			{
				// A mismatch with the repeated password, or reuse of the present one, disables OK
				// without showing a status text.
				newPwdValid = false;
			}
			else
			{
				newPwdValid = true;
			}
			
			btnOk.IsEnabled = currentPwdValid && newPwdValid;
		}
	}
}
