/*
 * Supplies the start page with four view-model lists built from the configuration: recent files,
 * example files, online locations and local locations. The constructor registers this object with
 * the data provider as a command processor, fills the lists, and then creates the view model,
 * which reads the lists through this object. When the provider reports a finished command that
 * touches recent files or locations, the affected lists are rebuilt and a property change is
 * raised. Disconnect removes the registration.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using Zenlavik.WPF;

namespace Zenlavik.WPF {
  public class StartPageContent : ContentBase {
    private readonly IDataProvider dataProvider;
    private readonly ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent> recentItems;
    private readonly ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent> exampleItems;
    private readonly ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent> onlineLocations;
    private readonly ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent> localLocations;

// Public Properities 

    public override IDataProvider DataProvider {
      get { return dataProvider; }
    }
    public ObservableCollection<StrtRecentFileItemViewModel> RecentItems {
      get { return recentItems.Items; }
    }
    public ObservableCollection<StrtRecentFileItemViewModel> ExampleItems {
      get { return exampleItems.Items; }
    }
    public ObservableCollection<StrtLocationItemViewModel> OnlineLocations {
      get { return onlineLocations.Items; }
    }
    public ObservableCollection<StrtLocationItemViewModel> LocalLocations {
      get { return localLocations.Items; }
    }

    /// <summary>
    /// Null is passed to the base constructor. The provider is kept here and returned through the
    /// DataProvider override.
    /// </summary>
    public StartPageContent(IDataProvider dataProvider) : base(null) {
      this.dataProvider                 = dataProvider;
      dataProvider.AddCommandProcessor(this);

      recentItems                       = new ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent>();
      exampleItems                      = new ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent>();
      onlineLocations                   = new ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent>();
      localLocations                    = new ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent>();

      BuildRecentFiles();
      BuildExampleFiles();
      BuildOnlineLocations();
      BuildLocalLocations();

      // ViewModel is assigned after the lists are filled, so its list properties return populated
      // collections from the start.
      ViewModel                         = new StartPageViewModel(this);
    }

    public override void ExternalCommandComplete(IActionCommand command) {

      // Commands not listed here are ignored. A location change rebuilds both location lists,
      // because a Development location qualifies for both.
      switch(command.Command) {
      case ActionCommandType.UpdateRecentFilesList:
      case ActionCommandType.SetRecentFileIndex:
      case ActionCommandType.OpenRecentFile:
      case ActionCommandType.ClearRecentFiles:
      case ActionCommandType.SetRecentFilePin:
        BuildRecentFiles();
        ViewModel.OnPropertyChanged("RecentItems");
        break;
      case ActionCommandType.AddLocation:
      case ActionCommandType.UpdateLocation:
      case ActionCommandType.LocationRemove:
      case ActionCommandType.ValidateLocations:
      case ActionCommandType.ReloadLocations:
        BuildOnlineLocations();
        BuildLocalLocations();
        ViewModel.OnPropertyChanged("RecentLocations");
        break;
      }
    }

    internal override void Disconnect() {
      dataProvider.RemoveCommandProcessor(this);
      base.Disconnect();
    }

    internal override IInputElement MouseElement() {
      return View;
    }

// Private Methods 

    private void BuildRecentFiles() {
      // The list is cleared first so that a rebuild replaces it. Each item's index is the count
      // before it is added, giving 0, 1, 2 in configuration order, and the open command receives
      // that index on a click.
      recentItems.Clear();

      foreach(RecentFile recentFile in UICommon.Configuration.RecentList.Items) {
        StrtRecentFileItemContent content= new StrtRecentFileItemContent(
                                        recentFile.DisplayName, recentFile.ToolTip, recentItems.Count, this);
        recentItems.Add(content);
      }
    }

    private void BuildExampleFiles() {
      exampleItems.Clear();

      foreach(SymFileInfo fileInfo in UICommon.Configuration.ExampleFiles) {
        string toolTip                  = fileInfo.FileName;
        // An online example shows its URL as the tooltip, and any other example shows its file
        // name.
        if(fileInfo.OnlineDoc) {
          toolTip                       = fileInfo.URL;
        }
        StrtRecentFileItemContent content= new StrtRecentFileItemContent(
                                        fileInfo.Title, toolTip, exampleItems.Count, this);
        exampleItems.Add(content);
      }
    }

    private void BuildOnlineLocations() { 
      onlineLocations.Clear();

      foreach(SymLocation location in UICommon.Configuration.PelvetroLocations.Items) {
        // A new location is validated when first seen, and one that is still not Valid afterwards
        // is skipped.
        if(location.Status == LocationStatus.NewLocation) {
          location.Validate();
        }
        // An online entry needs a valid Public or Development location that, after Initialize, has
        // documents, a non-null URI and a DevelopmentVersion above 1. A location at version 1, for
        // example, is left out.
        if(location.Status == LocationStatus.Valid &&
            (location.LocationType == LocationType.Public ||
                  location.LocationType == LocationType.Development)) {

          location.Initialize();
          if(location.HasDocuments && location.LocationUri != null && location.DevelopmentVersion > 1) {
            StrtLocationItemContent content 
                                        = new StrtLocationItemContent(location, onlineLocations.Count, true, this);
            onlineLocations.Add(content);
          }
        }
      }
    }

    private void BuildLocalLocations() {
      localLocations.Clear();

      foreach(SymLocation location in UICommon.Configuration.PelvetroLocations.Items) {
        if(location.Status == LocationStatus.NewLocation) {
          location.Validate();
        }
        // Every valid location that is not Public is a candidate here, so Development locations
        // also appear in the online list. Only HasDocuments is checked after Initialize.
        if(location.Status == LocationStatus.Valid && location.LocationType != LocationType.Public) {

          location.Initialize();

          if(location.HasDocuments) {
            StrtLocationItemContent content 
                                        = new StrtLocationItemContent(location, localLocations.Count, false, this);
            localLocations.Add(content);
          }
        }
      }
    }
  }
}
