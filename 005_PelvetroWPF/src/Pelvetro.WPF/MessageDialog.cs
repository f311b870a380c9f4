/*
 * Shows a modal message box centred on the main window, with a SymMessageBoxContent view model as
 * its data context, and plays the system beep for warnings. The two-argument overload labels the
 * buttons Ok and Cancel.
 */
using System;
using System.Windows;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
	public class MessageDialog : IMessageDialog
	{
		readonly IDataProvider dataProvider;
		readonly Window mainForm;

		public MessageDialog(Window mainForm, IDataProvider dataProvider)
		{
			this.mainForm = mainForm;
			this.dataProvider = dataProvider;
		}

		public bool MessageBox(String message, String caption)
		{
			return MessageBox(message, caption, "Ok", "Cancel");
		}

		public bool MessageBox(String message, String caption, String button1, String button2)
		{
			var content = new SymMessageBoxContent(message, caption, dataProvider)
			{
				Button1String = button1,
				Button2String = button2,
			};

			var symMessageBox = new SymMessageBox()
			{
				DataContext = content.ViewModel,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Owner = mainForm,
			};

			// ShowDialog returns a nullable bool, and GetValueOrDefault turns a null result into
			// false.
			return symMessageBox.ShowDialog().GetValueOrDefault();
		}

		public void WarningBeep()
		{
			System.Media.SystemSounds.Beep.Play();
		}
	}
}
