/*
 * Static WPF helpers and shared UI state for the application: the main window, configuration,
 * message dialog and the content that has keyboard focus. Initialize stores the main window that
 * later calls fall back on: the loading popup is shown only once it is loaded, and MessageBox uses
 * it as the default owner. Focus requests are queued in a locked list and applied together at
 * ContextIdle, so only the latest request takes effect. Explorer icons are resolved from
 * GetImageForMember through GetImageString to one of two file-name tables, then prefixed with a
 * pack-URI folder path.
 */
namespace Zenlavik.WPF
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shell;
	using System.Windows.Threading;
	using Zenlavik.DataController;
	using Zenlavik.Engine;
	using static Pelvetro.Engine.MathCommon;
	using Zenlavik.VisualDisplay;
	using Microsoft.WindowsAPICodePack.Dialogs;

	#endregion //Using Directives

	public static class UICommon
	{
		#region Member Variables

		/// <summary>
		/// Holds the controls queued by SetFocus and not yet focused. Every access is under a lock
		/// on this list. ExecuteFocus focuses only the last entry and then empties the list, so
		/// several requests made before idle collapse into one.
		/// </summary>
		private static readonly List<FrameworkElement> focusList = new List<FrameworkElement>();
		/// <summary>
		/// Holds the popup shown by the latest ShowStartingBuildMessage call, or null when no popup
		/// is open; CloseStartingBuildMessage closes and clears it.
		/// </summary>
		private static Window startingBuildMsg = null;

		public static string ScreenConfig { get; set; }
		public static Window MainForm { get; private set; }
		public static bool FileLoadInProgress = false;
		public static ConfigurationData Configuration;

		#region Protected

		/// <summary>
		/// Indicates the current content that has the keyboard focus.
		/// </summary>
		public static ContentBase FocusedContent { get; set; }
		/// <summary>
		/// Zoom percentages in descending order, from 300 down to 50.
		/// </summary>
		public static List<int> ZoomSettings = new() { 300, 250, 200, 175, 150, 135, 125, 120, 115, 110, 105, 100, 95, 90, 80, 75, 67, 50 };

		/// <summary>
		/// Gets the status of ShowGettingStarts from the configuration.
		/// </summary>
		public static bool ShowGettingStarted
		{
			// Reads and writes straight through Configuration, so Configuration must be assigned
			// before this property is used.
			get { return Configuration.ShowGettingStarted; }
			set { Configuration.ShowGettingStarted = value; }
		}

		public static MessageDialog MessageDialog { get; private set; }

		/// <summary>
		/// Holds license data
		/// </summary>
		public static SymLicense LicenseData;

		/// <summary>
		/// The name of the first file that is loaded.
		/// </summary>
		public static string StartupFileName = string.Empty;

		/// <summary>
		/// The default font.
		/// </summary>
		public static string DefaultFont = "Times New Roman";

		#endregion Protected

		#endregion Member Variables

		#region Public Methods

		#region Initialization

		/// <summary>
		/// Must run before ShowStartingBuildMessage can show anything and before MessageBox is
		/// called without an owner, because both depend on MainForm. The new MessageDialog is tied
		/// to this window.
		/// </summary>
		public static void Initialize(Window mainForm, IDataProvider dataProvider)
		{
			MainForm = mainForm;

			MessageDialog = new MessageDialog(mainForm, dataProvider);
		}

		#endregion Initialization

		#region Messages

		/// <summary>
		/// Shows the error message.
		/// </summary>
		public static void ShowErrorMessage(string errorMessage)
		{
			System.Windows.MessageBox.Show(errorMessage, "Error in processing",
							MessageBoxButton.OK, MessageBoxImage.Error);
		}



		/// <summary>
		/// Flashes the command not found.
		/// </summary>
		/// <param name="cmdNameId">The CMD name id.</param>
		public static void ShowCmdNotFoundMessage(int cmdNameId)
		{
			// NameList.GetName turns the numeric id into the command name that the user sees in
			// the text.
			System.Windows.MessageBox.Show(string.Format("The command {0} wasn't found.\r\n"
										+ "The command needs to be defined in one of the libraries referenced in this document.\r\n",
										  NameList.GetName(cmdNameId)),
									 "Command not found");
		}

		#endregion Messages

		#region Words /Starting Messages

		public static void ShowStartingBuildMessage(string fileName)
		{
			// The popup is owned by the main window, so it is shown only once that window exists
			// and is loaded; otherwise the call does nothing and startingBuildMsg is left
			// unchanged.
			if (MainForm!= null && MainForm.IsLoaded)
			{
				var timer = SymTimer.Start("ShowLoadingMessage");

				startingBuildMsg = new LoadingPopup
				{
					Owner                 = MainForm,
					WindowStartupLocation = WindowStartupLocation.CenterScreen,
					ShowInTaskbar         = false,
					FileName              = fileName,
				};

				// Show is modeless and returns at once, so the load can continue while the popup
				// stays up until CloseStartingBuildMessage is called.
				startingBuildMsg.Show();

				timer.Stop();
			}
		}

		public static void CloseStartingBuildMessage()
		{
			// The timer covers the whole call, including the case where no popup is open.
			var timer = SymTimer.Start("CloseLoadingMessage");

			if (startingBuildMsg != null)
			{
				startingBuildMsg.Close();
				// Clearing the field makes a second close call a no-op.
				startingBuildMsg = null;
			}

			timer.Stop();
		}

		#endregion Words /Starting Messages

		#region Filenames

		public static string GetUriText(Uri uri)
		{
			if (uri == null)
			{
				return string.Empty;
			}

			if (uri.Scheme == "file")
			{
				return uri.LocalPath;
			}

			return uri.AbsoluteUri;
		}

		#endregion Filenames

		#region SaveFileDialogOptions

		/// <summary>
		/// Creates a CommonFileDialog  that has been locked to folders.
		/// </summary>
		public static CommonOpenFileDialog MakeDirectoryDialog(string title, string directory)
		{
			// Builds a single-selection folder picker that starts in, and defaults to, the given
			// directory; the caller is responsible for showing it and reading the result.
			var fileDialog = new CommonOpenFileDialog
			{
				Title                  = title,
				IsFolderPicker         = true,
				InitialDirectory       = directory,
				AddToMostRecentlyUsedList = false,
				AllowNonFileSystemItems   = false,
				DefaultDirectory          = directory,
				EnsureFileExists          = true,
				EnsurePathExists          = true,
				EnsureReadOnly            = false,
				EnsureValidNames          = true,
				Multiselect               = false,
				ShowPlacesList            = true
			};

			return fileDialog;
		}

		#endregion SaveFileDialogOptions

		#region VersionChecking

		/// <summary>
		/// Shows the custom message box.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="dataProvider">The data provider.</param>
		/// <param name="owner">The owner.</param>
		public static void MessageBox(string message,
							  string caption, IDataProvider dataProvider,
							  Window owner = null)
		{
			// With no owner given, the dialog is centred on and owned by the main window set in
			// Initialize.
			if (owner == null)
			{
				owner = MainForm;
			}

			var messageContent = new SymMessageBoxContent(message, caption, dataProvider);
			var dlg = new SymMessageBox
					  {
							DataContext           = messageContent.ViewModel,
							WindowStartupLocation = WindowStartupLocation.CenterScreen,
							Owner                 = owner
					  };

			// ShowDialog is modal, so this method returns only after the user closes the box.
			dlg.ShowDialog();
		}

		#endregion VersionChecking

		#region Sounds

		public static void WarningBeep()
		{
			System.Media.SystemSounds.Beep.Play();
		}

		#endregion Sounds

		#region Focus

		public static void WaitForDisplay()
		{
			// Pumps the dispatcher until queued work at Input priority and above, such as layout
			// and rendering, has run, so the display is up to date on return.
			WaitForPriority(DispatcherPriority.Input);
		}

		internal static void WaitForPriority(DispatcherPriority priority)
		{
			// Posts ExitFrameOperation at the given priority, then runs a nested message loop with
			// PushFrame. Work queued at higher priority runs first; when the posted operation
			// runs, it sets Continue to false and the loop ends. This must be called on the
			// dispatcher's own thread.
			DispatcherFrame frame = new DispatcherFrame();
			var op                = Dispatcher.CurrentDispatcher.BeginInvoke(priority,
				                     new DispatcherOperationCallback(ExitFrameOperation), frame );
			Dispatcher.PushFrame(frame);

			// If the frame ended before the posted operation ran, aborting it keeps it from
			// running later against a frame that is already finished.
			if (op.Status != DispatcherOperationStatus.Completed)
				op.Abort();
		}

		/// <summary>
		/// Receives the frame passed to BeginInvoke as its argument and stops it.
		/// </summary>
		private static object ExitFrameOperation(object obj)
		{
			((DispatcherFrame)obj).Continue = false;
			return null;
		}

		public static void SetFocus(KeyViewModelBase vm)
		{
			if (vm.Content.Container != null)
				_ = vm.Content.Container.Member.Name;

			// Nothing changes, not even FocusedContent, unless the view model names a control to
			// focus.
			if (vm.KeyboardFocusedControl != null)
			{
				FocusedContent = vm.Content;

				lock (focusList)
					focusList.Add(vm.KeyboardFocusedControl);

				// Focusing is deferred to ContextIdle so that it happens after pending layout and
				// render work. Each call posts one callback, but the first callback to run empties
				// the list, so any later ones find nothing to do.
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => ExecuteFocus()));
			}
		}

		private static void ExecuteFocus()
		{
			lock (focusList)
				if (focusList.Count > 0)
				{
					// The most recent request wins; earlier queued controls are dropped without
					// being focused.
					focusList.Last().Focus();
					focusList.Clear();
				}
		}

		#endregion Focus

		#region ExplorerImages

		/// <summary>
		/// Maps an explorer node type to an icon path. Only Library uses the editable flag to
		/// choose the locked icon, and unrecognized node types fall back to the folder icon.
		/// </summary>
		public static string GetImageForMember(Member whichMember, bool editable)
		{
			switch (whichMember.ExplorerNodeType)
			{
				case MemberType.LibraryRoot:
					return GetImageString(ImageType.LibraryRoot);

				case MemberType.ReferenceRoot:
					return GetImageString(ImageType.ReferencesRoot);

				case MemberType.Folder:
					return GetImageString(ImageType.Folder);

				case MemberType.Library:
					return GetImageString(ImageType.Library, editable);

				case MemberType.ObjectModule:
					return GetImageString(ImageType.Module);

				case MemberType.Reference:
					// A Reference node is cast to MathReference; a reference whose status is
					// Missing gets the missing-reference icon.
					var referenceMember = (MathReference)whichMember;
					return GetImageString(referenceMember.Status == ReferenceStatus.Missing
						? ImageType.ReferenceMissing : ImageType.Reference);

				case MemberType.ImportsNamespace:
					return GetImageString(ImageType.Sym);

				case MemberType.ObjectFolder:
					return GetImageString(ImageType.ObjectDefinition);

				case MemberType.UnitTest:
					return GetImageString(ImageType.UnitTest);

				case MemberType.DocumentModule:
					return GetImageString(ImageType.DocumentModule);

				default:
					return GetImageString(ImageType.Folder);
			}
		}

		public static string GetImageString  (ImageType whichImage)
		{
			var imageFile = GetImageFile(whichImage);
			// Builds a pack-URI path into the Images folder, for example Module becomes
			// /Pelvetro.WPF;component/Images/Module.ico. It returns an empty string when the type
			// has no file.
			return (imageFile != string.Empty) ? @"/Pelvetro.WPF;component/Images/" + imageFile : string.Empty;
		}

		public static string GetImageString  (ImageType whichImage, bool editable)
		{
			// When editable is false, the locked table is used: Library maps to LibraryLocked.ico,
			// while a type absent from that table, such as Module, yields an empty string.
			var imageFile = editable ? GetImageFile(whichImage) : GetImageFileLocked(whichImage);
			return (imageFile != string.Empty) ? @"/Pelvetro.WPF;component/Images/" + imageFile : string.Empty;
		}

		/// <summary>
		/// Covers only eight image types, and only Library and PropertyEditor get distinct locked
		/// files; every other type returns an empty string.
		/// </summary>
		private static string GetImageFileLocked (ImageType whichImage)
		{
			switch (whichImage)
			{
				case ImageType.CommandsRoot:	            return "Commands.ico";
				case ImageType.LibraryRoot:	            return "LibraryRoot.ico";
				case ImageType.ReferencesRoot: 	            return "ReferencesRoot.ico";
				case ImageType.Folder:	                return "Folder.ico";
				case ImageType.Library:                return "LibraryLocked.ico";
				case ImageType.PropertyEditor:         return "PropertyLocked.ico";
				case ImageType.Document:            return "Sym.ico";
				case ImageType.Location:          return "Location.ico";

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Several types share one file here: Parameter.ico serves three types, and Sym.ico and
		/// Rendering.ico serve two each.
		/// </summary>
		private static string GetImageFile (ImageType whichImage)
		{
			switch (whichImage)
			{
				case ImageType.CommandsRoot:	            return "Commands.ico";
				case ImageType.PropertyEditor:              return "Property.ico";
				case ImageType.LibraryRoot:	                return "LibraryRoot.ico";
				case ImageType.Namespace:	                return "Namespace.ico";
				case ImageType.ReferencesRoot: 	            return "ReferencesRoot.ico";
				case ImageType.Folder:	                    return "Folder.ico";
				case ImageType.Library:                     return "Library.ico";
				case ImageType.Module:                      return "Module.ico";
				case ImageType.DocumentModule:              return "Document.ico";
				case ImageType.Reference:                   return "Reference.ico";
				case ImageType.ReferenceMissing:            return "ReferenceMissing.ico";
				case ImageType.Rendering:                   return "Rendering.ico";
				case ImageType.Sym:                         return "Sym.ico";
				case ImageType.UnitTest:                    return "UnitTest.ico";
				case ImageType.ObjectDefinition:            return "Object.ico";
				case ImageType.ObjectExplorerRoot:          return "ObjectExplorerRoot.ico";
				case ImageType.RedX:                        return "RedX.png";
				case ImageType.GreenCheck:                  return "GreenCheck.png";
				case ImageType.YellowExclamation:           return "Disabled.png";
				case ImageType.UnitTestRunning:             return "UnitTestRunning.png";
				case ImageType.RenderingObject:             return "Rendering.ico";
				case ImageType.RenderingSymbol:             return "Symbol.ico";
				case ImageType.RenderingLine:               return "Line.ico";
				case ImageType.RenderingParameter:          return "Parameter.ico";
				case ImageType.RenderingParameterCopy:      return "Parameter.ico";
				case ImageType.RenderingGroup:              return "Group.ico";
				case ImageType.RenderingCenterLine:         return "CenterLine.ico";
				case ImageType.RenderingScaling:            return "Scaling.ico";
				case ImageType.RenderingScaleTo:            return "ScalesTo.ico";
				case ImageType.DownArrow:                   return "DownArrow.ico";
				case ImageType.UpArrow:                     return "UpArrow.ico";
				case ImageType.ViewerTypeDefinition:        return "Parameter.ico";
				case ImageType.Location:                    return "Location.ico";
				case ImageType.Document:                    return "Sym.ico";
				case ImageType.Blank:                       return "blank.png";

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Starting from the element that was clicked, for example by a mouse event's source, this
		/// selects the tree item that contains it.
		/// </summary>
		public static void SetSelectedTreeViewItem(DependencyObject source)
		{
			// Determine what was clicked in the tree
			while (source != null && !(source is TreeViewItem))
				source = VisualTreeHelper.GetParent(source);

			var item = source as TreeViewItem;
			// If the walk reaches the top of the visual tree without finding a TreeViewItem,
			// nothing is selected.
			if (item != null)
			{
				item.IsSelected = true;
			}
		}

		#endregion ExplorerImages

		#endregion Public Methods

	}
}
