/*
 * Exposes a DocumentOptionsContent for binding. Each selected index reads and writes the matching
 * public field on the content, and each list is returned as the content's own collection, so the
 * view and the content share one set of state. Setting an index here raises no change notification
 * and does no range check; the content's ID, exporter and importer properties check the range when
 * they are read.
 */
namespace Pelvetro.WPF
{
    using System.Collections.Generic;

    ///
    /// The DocumentOptionsViewModel view model
    ///
    public class DocumentOptionsViewModel : ViewModelBase
    {
        protected DocumentOptionsContent content;

        public int ObjectModuleNotationSelectedIndex
        {
            get => content.ObjectModuleNotationSelectedIndex;
            set => content.ObjectModuleNotationSelectedIndex = value;
        }

        public int UnitTestModuleNotationSelectedIndex
        {
            get => content.UnitTestModuleNotationSelectedIndex;
            set => content.UnitTestModuleNotationSelectedIndex = value;
        }

        public int DocumentModuleNotationSelectedIndex
        {
            get => content.DocumentModuleNotationSelectedIndex;
            set => content.DocumentModuleNotationSelectedIndex = value;
        }

        public int ExportSelectedIndex
        {
            get => content.ExportSelectedIndex;
            set => content.ExportSelectedIndex = value;
        }

        /// <summary>
        /// Returned as an IEnumerable over the content's List, which raises no collection
        /// notifications, unlike NotationList.
        /// </summary>
        public IEnumerable<string> ExportList => content.ExportList;

        public int ImportSelectedIndex
        {
            get => content.ImportSelectedIndex;
            set => content.ImportSelectedIndex = value;
        }        

        public IEnumerable<string> ImportList => content.ImportList;

        public IEnumerable<NameItemViewModel> NotationList => content.NotationList;

        ///
        /// Our content
        ///
        public override ContentBase Content => content;


        /// 
        /// Constructor
        /// 
        /// The content being viewed
        public DocumentOptionsViewModel(DocumentOptionsContent content)
        {
            this.content    = content;
        }
    }
}
