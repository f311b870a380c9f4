/*
 * Shared static state and helpers for the WPF front end: the main window, configuration and
 * license data, screen-layout discovery, message and progress popups, dispatcher waiting, deferred
 * keyboard focus, and member-to-icon lookup. Initialize must run first, because MessageBox falls
 * back to MainForm as owner and ShowStartingBuildMessage does nothing while MainForm is null.
 * SetFocus and ExecuteFocus share focusList, so that only the most recent focus request is
 * applied. Icon lookup runs from GetImageForMember through GetImageString to one of two file-name
 * tables, and the result is turned into a component resource path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Dialogs;
using Pelvetro.DataController;
using Pelvetro.Engine;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace Pelvetro.WPF
{
  public static class UICommon
  {
    public static string ScreenConfig { get; set; }

    /// <summary>
    /// Iterator method, so nothing is read until the caller enumerates. Only top-level files of the
    /// configured directory are checked, and only files that pass IsValidScreenLayout are yielded.
    /// Configuration must be assigned before enumeration starts.
    /// </summary>
    public static IEnumerable<ScreenLayoutFile> GetScreenLayouts()
    {
      // An empty directory setting yields an empty sequence instead of reaching
      // Directory.EnumerateFiles, which throws ArgumentException on an empty path.
      if (Configuration.ScreenConfigDirectory.Length == 0)
        yield break;
      foreach (var fname in Directory.EnumerateFiles(Configuration.ScreenConfigDirectory))
      {
        var sp = new ScreenLayoutFile(fname);
        if (sp.IsValidScreenLayout())
          yield return sp;
      }
    }

    /// <summary>
    /// Starts at depObj itself and walks up the visual tree. It returns the nearest ScrollViewer,
    /// or null once it runs past the root without finding one.
    /// </summary>
    public static ScrollViewer GetScrollViewer(DependencyObject depObj)
    {
      var obj = depObj;
      while (obj != null)
      {
        if (obj is ScrollViewer viewer)
          return viewer;

        obj = VisualTreeHelper.GetParent(obj);
      }

      return null;
    }

    public static Window MainForm { get; private set; }
    /// <summary>
    /// Pending focus targets queued by SetFocus. Only the last entry is ever focused, and the list
    /// is emptied each time that happens.
    /// </summary>
    private static readonly List<FrameworkElement> focusList = new();
    /// <summary>
    /// The single build-progress popup. Null means none is showing, which lets
    /// ShowStartingBuildMessage and CloseStartingBuildMessage pair up.
    /// </summary>
    private static Window startingBuildMsg = null;
    /// <summary>
    /// Zoom percentages in descending order, 18 entries from 300 down to 50.
    /// </summary>
    public static List<int> ZoomSettings = new() { 300, 250, 200, 175, 150, 135, 125, 120, 115, 110, 105, 100, 95, 90, 80, 75, 67, 50 };
    public static bool FileLoadInProgress = false;
    public static string StartupFileName = string.Empty;
    public static string StartupModule = string.Empty;
    public const string DefaultFont = "Times New Roman";

    /// <summary>
    /// Sets MainForm and creates the shared MessageDialog, so later helpers have an owner window.
    /// </summary>
    public static void Initialize(Window mainForm, IDataProvider dataProvider)
    {
      MainForm = mainForm;
      MessageDialog = new MessageDialog(mainForm, dataProvider);
    }

    public static bool ShowGettingStarted
    {
      get => Configuration.ShowGettingStarted;

      set => Configuration.ShowGettingStarted = value;
    }

    public static ConfigurationData Configuration;
    public static SymLicense LicenseData;
    public static ContentBase FocusedContent { get; set; }

    public static void ShowErrorMessage(string errorMessage)
    {
      System.Windows.MessageBox.Show(errorMessage, "Error in processing", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// Resolves the command name from its id through MathCommon.NameList and substitutes it for {0}
    /// in the text.
    /// </summary>
    public static void ShowCmdNotFoundMessage(int cmdNameId)
    {
      string message = "The command {0} wasn't found.\r\n" +
                       "The command needs to be defined in one of the libraries referenced in this document.\r\n";
      System.Windows.MessageBox.Show(string.Format(message, MathCommon.NameList.GetName(cmdNameId)), "Command not found");
    }

    /// <summary>
    /// Uses Show rather than ShowDialog, so the popup is modeless and the caller keeps running.
    /// While one popup is open, further calls are ignored, including their fileName. Before the
    /// main window has loaded, nothing is shown.
    /// </summary>
    public static void ShowStartingBuildMessage(string fileName)
    {
      if (MainForm != null && MainForm.IsLoaded && startingBuildMsg == null)
      {
        startingBuildMsg = new StartingBuildPopup { Owner = MainForm, WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false, FileName = fileName };
        startingBuildMsg.Show();
      }
    }

    /// <summary>
    /// Safe to call when nothing is open. Clearing the field lets the next ShowStartingBuildMessage
    /// create a new popup.
    /// </summary>
    public static void CloseStartingBuildMessage()
    {
      if (startingBuildMsg != null)
      {
        startingBuildMsg.Close();
        startingBuildMsg = null;
      }
    }

    public static string GetUriText(Uri uri)
    {
      if (uri == null)
        return string.Empty;
      return uri.Scheme == "file" ? uri.LocalPath : uri.AbsoluteUri;
    }

    /// <summary>
    /// Only configures a single-folder picker; the caller must show it. The initial and default
    /// directories are both set to the same value.
    /// </summary>
    public static CommonOpenFileDialog MakeDirectoryDialog(string title, string directory)
    {
      var dialog = new CommonOpenFileDialog();
      dialog.Title = title;
      dialog.IsFolderPicker = true;
      dialog.InitialDirectory = directory;
      dialog.AddToMostRecentlyUsedList = false;
      dialog.AllowNonFileSystemItems = false;
      dialog.DefaultDirectory = directory;
      dialog.EnsureFileExists = true;
      dialog.EnsurePathExists = true;
      dialog.EnsureReadOnly = false;
      dialog.EnsureValidNames = true;
      dialog.Multiselect = false;
      dialog.ShowPlacesList = true;
      return dialog;
    }

    public static MessageDialog MessageDialog { get; private set; }

    /// <summary>
    /// Modal, so the call blocks until the box closes. A null owner falls back to MainForm, and the
    /// box centers on that owner.
    /// </summary>
    public static void MessageBox(string message, string caption, IDataProvider dataProvider, Window owner = null)
    {
      if (owner == null)
        owner = MainForm;
      var content = new SymMessageBoxContent(message, caption, dataProvider);
      var box = new SymMessageBox { DataContext = content.ViewModel, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = owner };
      box.ShowDialog();
    }

    public static void WarningBeep()
    { System.Media.SystemSounds.Beep.Play(); }

    /// <summary>
    /// Method that waits for the dispatcher thread to run at input priority
    /// </summary>
    public static void WaitForDisplay()
    { WaitForPriority(System.Windows.Threading.DispatcherPriority.Input); }

    /// <summary>
    /// Method that waits for the dispatcher thread to run at the specified priority
    /// </summary>
    /// <param name="priority"></param>
    internal static void WaitForPriority(System.Windows.Threading.DispatcherPriority priority)
    {
      // Queues a callback at the given priority that ends a nested frame. PushFrame then pumps
      // messages, so all queued work of higher priority runs before the callback stops the frame.
      var frame = new System.Windows.Threading.DispatcherFrame();
      var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
      var dispatcherOperation = dispatcher.BeginInvoke(priority, new System.Windows.Threading.DispatcherOperationCallback(ExitFrameOperation), frame);

      System.Windows.Threading.Dispatcher.PushFrame(frame);
      // If PushFrame returned before the callback ran, the pending operation is aborted so it
      // cannot run later against a frame that has already ended.
      if (dispatcherOperation.Status != System.Windows.Threading.DispatcherOperationStatus.Completed)
        dispatcherOperation.Abort();
    }

    /// <summary>
    /// Setting Continue to false is what makes the PushFrame call in WaitForPriority return.
    /// </summary>
    private static object ExitFrameOperation(object obj)
    {
      var frame = obj as System.Windows.Threading.DispatcherFrame;
      frame.Continue = false;
      return null;
    }

    /// <summary>
    /// Focus is recorded now and applied later at ContextIdle priority. Each call queues its own
    /// ExecuteFocus, but the first one to run focuses the last control added and clears the list.
    /// For example, three quick calls focus only the third control, and the other two callbacks
    /// find an empty list and do nothing. A view model with no KeyboardFocusedControl is ignored.
    /// </summary>
    public static void SetFocus(KeyViewModelBase vm)
    {
      if (vm.KeyboardFocusedControl != null)
      {
        UICommon.FocusedContent = vm.Content;
        // Locked because focusList is also read and cleared inside ExecuteFocus.
        lock (focusList)
        { focusList.Add(vm.KeyboardFocusedControl); }
        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => { ExecuteFocus(); }));
      }
    }

    private static void ExecuteFocus()
    {
      lock (focusList)
      {
        if (focusList.Count > 0)
        {
          var item = focusList.Last();
          item.Focus();
          focusList.Clear();
        }
      }
    }

    /// <summary>
    /// Maps the explorer node type to an image path. Only Library passes editable on, to pick the
    /// locked icon. A Reference picks the missing icon when its status is not Active. UnitTests
    /// uses the library-root image, and any unlisted type falls back to Folder.
    /// </summary>
    public static string GetImageForMember(Member whichMember, bool editable)
    {
      switch (whichMember.ExplorerNodeType)
      {
        case MemberType.UnitTests:
          return GetImageString(ImageType.LibraryRoot);

        case MemberType.ReferencesRoot:
          return GetImageString(ImageType.ReferencesRoot);

        case MemberType.Namespace:
          return GetImageString(ImageType.Folder);

        case MemberType.Plugin:
          return GetImageString(ImageType.Plugin);

        case MemberType.Library:
          return GetImageString(ImageType.Library, editable);

        case MemberType.Module:
          return GetImageString(ImageType.Module);

        case MemberType.Reference:
          // The cast requires every Reference node to be a MathReference; any other type throws
          // InvalidCastException.
          return (((MathReference)whichMember).Status == ReferenceStatus.Active) ? GetImageString(ImageType.Reference) : GetImageString(ImageType.ReferenceMissing);

        case MemberType.Symbology:
          return GetImageString(ImageType.Sym);

        case MemberType.ObjectDefinition:
          return GetImageString(ImageType.ObjectDefinition);

        case MemberType.Test:
          return GetImageString(ImageType.UnitTest);

        case MemberType.DocumentModule:
          return GetImageString(ImageType.DocumentModule);

        default:
          return GetImageString(ImageType.Folder);
      }
    }

    /// <summary>
    /// Types with no file in GetImageFile yield an empty string instead of a resource path.
    /// </summary>
    public static string GetImageString(ImageType whichImage)
    {
      var name = GetImageFile(whichImage);
      return name != string.Empty ? $"/Sym.WPF;component/Images/{name}" : string.Empty;
    }

    /// <summary>
    /// When editable is false, the smaller locked table is used. Library gives LibraryLocked.ico,
    /// but a type missing from that table, such as Module, gives an empty string.
    /// </summary>
    public static string GetImageString(ImageType whichImage, bool editable)
    {
      var name = (editable ? GetImageFile(whichImage) : GetImageFileLocked(whichImage));
      return name != string.Empty ? $"/Sym.WPF;component/Images/{name}" : string.Empty;
    }

    /// <summary>
    /// Covers eight types; only Library and PropertyEditor differ from GetImageFile.
    /// </summary>
    private static string GetImageFileLocked(ImageType whichImage)
    {
      switch (whichImage)
      {
        case ImageType.CommandsRoot:
          return "Commands.ico";

        case ImageType.LibraryRoot:
          return "LibraryRoot.ico";

        case ImageType.ReferencesRoot:
          return "ReferencesRoot.ico";

        case ImageType.Folder:
          return "Folder.ico";

        case ImageType.Library:
          return "LibraryLocked.ico";

        case ImageType.PropertyEditor:
          return "PropertyLocked.ico";

        case ImageType.Document:
          return "Sym.ico";

        case ImageType.Location:
          return "Location.ico";
      }
      return string.Empty;
    }

    /// <summary>
    /// Some types share a file: RenderingParameter, RenderingParameterCopy and ViewerTypeDefinition
    /// all map to Parameter.ico.
    /// </summary>
    private static string GetImageFile(ImageType whichImage)
    {
      switch (whichImage)
      {
        case ImageType.CommandsRoot:
          return "Commands.ico";

        case ImageType.PropertyEditor:
          return "Property.ico";

        case ImageType.LibraryRoot:
          return "LibraryRoot.ico";

        case ImageType.Namespace:
          return "Namespace.ico";

        case ImageType.ReferencesRoot:
          return "ReferencesRoot.ico";

        case ImageType.Folder:
          return "Folder.ico";

        case ImageType.Plugin:
          return "Plugin.png";

        case ImageType.Library:
          return "Library.ico";

        case ImageType.Module:
          return "Module.ico";

        case ImageType.DocumentModule:
          return "Document.ico";

        case ImageType.Reference:
          return "Reference.ico";

        case ImageType.ReferenceMissing:
          return "ReferenceMissing.ico";

        case ImageType.Rendering:
          return "Rendering.ico";

        case ImageType.Sym:
          return "Sym.ico";

        case ImageType.UnitTest:
          return "UnitTest.ico";

        case ImageType.ObjectDefinition:
          return "Object.ico";

        case ImageType.ObjectExplorerRoot:
          return "ObjectExplorerRoot.ico";

        case ImageType.RedX:
          return "RedX.png";

        case ImageType.GreenCheck:
          return "GreenCheck.png";

        case ImageType.YellowExclamation:
          return "Disabled.png";

        case ImageType.UnitTestRunning:
          return "UnitTestRunning.png";

        case ImageType.RenderingObject:
          return "Rendering.ico";

        case ImageType.RenderingSymbol:
          return "Symbol.ico";

        case ImageType.RenderingLine:
          return "Line.ico";

        case ImageType.RenderingParameter:
          return "Parameter.ico";

        case ImageType.RenderingParameterCopy:
          return "Parameter.ico";

        case ImageType.RenderingGroup:
          return "Group.ico";

        case ImageType.RenderingCenterLine:
          return "CenterLine.ico";

        case ImageType.RenderingScaling:
          return "Scaling.ico";

        case ImageType.RenderingScaleTo:
          return "ScalesTo.ico";

        case ImageType.DownArrow:
          return "DownArrow.ico";

        case ImageType.UpArrow:
          return "UpArrow.ico";

        case ImageType.ViewerTypeDefinition:
          return "Parameter.ico";

        case ImageType.Location:
          return "Location.ico";

        case ImageType.Document:
          return "Sym.ico";

        case ImageType.Blank:
          return "blank.png";
      }
      return string.Empty;
    }

    public static void SetSelectedTreeViewItem(DependencyObject source)
    {
      // Loop through the visual tree until an ancestor item is found.
      while (source != null && !(source is TreeViewItem))
        source = VisualTreeHelper.GetParent(source);
      // If the walk reaches the root without finding a TreeViewItem, source is null here and
      // nothing is selected.
      if (source is TreeViewItem treeViewItem)
        // Select the item.
        treeViewItem.IsSelected = true;
    }
  }
}
