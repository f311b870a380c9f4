/*
 * Backs a document options dialog for a data provider. The constructor fills lists of exporters,
 * importers and notation names and records the index of each entry that matches the current
 * document settings. The view model binds those lists and writes the chosen indices back into the
 * public index fields. Read-only properties turn each index into an exporter name, importer name
 * or notation ID, giving null or -1 when the index is out of range. OK and Cancel close the view
 * with a true or false dialog result; neither handler writes the selections into the document.
 */
namespace Pelvetro.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Pelvetro.DataController;
    using Pelvetro.Engine;
    using static Pelvetro.Engine.MathCommon;
    using Pelvetro.VisualDisplay;    

    /// <summary>
    /// Passes null as the parent content and keeps its own data provider, which the DataProvider
    /// override returns.
    /// </summary>
    public class DocumentOptionsContent : ContentBase
    {
        private readonly IDataProvider dataProvider;

        /// <summary>
        /// Each list pairs with a selected index that defaults to 0, so the first entry stays
        /// chosen when nothing matches the current settings.
        /// </summary>
        public List<string> ExportList = new List<string>();
        public int ExportSelectedIndex = 0;

        public List<string> ImportList = new List<string>();
        public int ImportSelectedIndex = 0;

        /// <summary>
        /// An ObservableCollection, so additions notify the bound view; all three notation indices
        /// point into this one list.
        /// </summary>
        public ObservableCollection<NameItemViewModel> NotationList = new ObservableCollection<NameItemViewModel>();
        public int ObjectModuleNotationSelectedIndex = 0;
        public int UnitTestModuleNotationSelectedIndex = 0;
        public int DocumentModuleNotationSelectedIndex = 0;

        ///
        /// Override to return our data provider
        ///
        public override IDataProvider DataProvider => dataProvider;

        internal override IInputElement MouseElement() => View;

        ///
        /// Returns the selected object module notation
        ///
        public int ObjectModuleNotationID
        {
            get
            {
                // An index of -1, or 0 against an empty list, falls outside the range and yields
                // -1 instead of throwing; the other two notation IDs use the same check.
                if (this.ObjectModuleNotationSelectedIndex < 0 || this.ObjectModuleNotationSelectedIndex >= NotationList.Count)
                    return -1;

                return this.NotationList[ObjectModuleNotationSelectedIndex].NameID;
            }
        }

        ///
        /// Returns the selected unit test module notation
        ///
        public int UnitTestModuleNotationID
        {
            get
            {
                if (this.UnitTestModuleNotationSelectedIndex < 0 || this.UnitTestModuleNotationSelectedIndex >= NotationList.Count)
                    return -1;

                return this.NotationList[UnitTestModuleNotationSelectedIndex].NameID;
            }
        }

        ///
        /// Returns the selected document module notation
        ///
        public int DocumentModuleNotationID
        {
            get
            {
                if (this.DocumentModuleNotationSelectedIndex < 0 || this.DocumentModuleNotationSelectedIndex >= NotationList.Count)
                    return -1;

                return this.NotationList[DocumentModuleNotationSelectedIndex].NameID;
            }
        }


        ///
        /// Returns the selected copy exporter
        ///
        public string CopyExporter
        {
            get
            {
                // Same range check as the notation IDs, but an out-of-range index yields null;
                // PasteImporter below does the same.
                if (this.ExportSelectedIndex < 0 || this.ExportSelectedIndex >= ExportList.Count)
                    return null;

                return this.ExportList[ExportSelectedIndex];
            }
        }

        ///
        /// Returns the selected paste importer
        ///
        public string PasteImporter
        {
            get
            {
                if (this.ImportSelectedIndex < 0 || this.ImportSelectedIndex >= ImportList.Count)
                    return null;

                return this.ImportList[ImportSelectedIndex];
            }
        }


        /// 
        /// Constructor
        /// 
        /// The active document that will get the updated entries
        public DocumentOptionsContent(IDataProvider dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;

            // Each list is filled before its selection is matched, because matching finds the
            // entry's position within that list.
            ExportList.AddRange(Pelvetro.VisualDisplay.DocumentSettings.GetExporters(dataProvider));
            SetSelectedExporter();            

            ImportList.AddRange(Pelvetro.VisualDisplay.DocumentSettings.GetImporters(dataProvider));
            SetSelectedImporter();           

            BuildNotationList();

            // The view model is created once the lists and indices are in place, so the view first
            // reads them fully populated.
            ViewModel = new DocumentOptionsViewModel(this);
        }

        private void SetSelectedExporter()
        {
            // With no document, or no saved exporter name, the index stays at 0. Names compare by
            // value, e.g. a saved name equal to the third list entry sets ExportSelectedIndex to
            // 2.
            if (this.dataProvider.Doc != null)
            {
                string currentExport = this.dataProvider.Doc.Settings.CopyExporter;

                if (currentExport != null)
                {
                    foreach (string exp in ExportList)
                    {
                        if (currentExport == exp)
                        {
                            ExportSelectedIndex = ExportList.IndexOf(exp);
                            return;
                        }
                    }
                }
            }
        }

        private void SetSelectedImporter()
        {
            // Mirrors SetSelectedExporter, using the document's paste importer setting.
            if (this.dataProvider.Doc != null)
            {
                string currentImport = this.dataProvider.Doc.Settings.PasteImporter;

                if (currentImport != null)
                {
                    foreach (string imp in ImportList)
                    {
                        if (currentImport == imp)
                        {
                            ImportSelectedIndex = ImportList.IndexOf(imp);
                            return;
                        }
                    }
                }
            }
        }

        private void BuildNotationList()
        {
            // Ids are ordered by their display name from NameList, and Automatic is left out, so
            // the list holds only concrete notations.
            List<int> namesList = dataProvider.GetNotationList().ToList();
            
            foreach (int nameid in namesList.OrderBy(id => NameList.GetName(id)))
            {
                if (nameid != NamesNotation.Automatic)
                {
                    // Count before the Add is the index this id is about to take. E.g. ordered ids
                    // [A, Automatic, B]: A is added at 0, Automatic is skipped and B is added at
                    // 1, so a setting equal to B sets the index to 1.
                    if (nameid == dataProvider.Doc.Settings.ObjectModuleNotationID)
                        this.ObjectModuleNotationSelectedIndex = this.NotationList.Count;

                    if (nameid == dataProvider.Doc.Settings.UnitTestModuleNotationID)
                        this.UnitTestModuleNotationSelectedIndex = this.NotationList.Count;

                    if (nameid == dataProvider.Doc.Settings.DocumentModuleNotationID)
                        this.DocumentModuleNotationSelectedIndex = this.NotationList.Count;

                    this.NotationList.Add(new NameItemViewModel(nameid, dataProvider));
                }
            }
        }

        private static bool ValidateInput()
        { 
            return true;  
        }

        internal override CommandBindingCollection SetupCommands()
        {
            // Starts from the base bindings and adds OK and Cancel, so any commands the base class
            // binds keep working.
            CommandBindingCollection newCommandBindings = base.SetupCommands();

            // setup the commands to respond as test actions
            newCommandBindings.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            newCommandBindings.Add(new CommandBinding(CommandList.CancelCommand, ExecuteCancel));

            return newCommandBindings;
        }

        private void ExecuteCancel(object sender, ExecutedRoutedEventArgs e)
        {
            if (View is Window window)
            {
                window.DialogResult = false;
            }

            // Marking the command handled stops it routing further up the element tree once the
            // dialog result is set.
            e.Handled = true;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog result is set only when the view is a Window and ValidateInput passes;
            // ValidateInput returns true for any input. The command is marked handled either way.
            if (View is Window window && ValidateInput())
            {
                window.DialogResult = true;
            }

            e.Handled = true;
        }
    }
}
