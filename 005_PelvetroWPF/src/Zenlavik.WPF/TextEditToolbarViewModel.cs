/*
 * Exposes TextEditToolbarContent to bindings by forwarding every list and current value to it;
 * setters go straight to the content's setters. It holds no state besides the content reference.
 * Change notifications come from the content calling OnPropertyChanged with these same property
 * names, so the names here must match the content's.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Zenlavik.WPF
{
    public class TextEditToolbarViewModel : ViewModelBase
    {
        #region Private Properties
        private readonly TextEditToolbarContent content;
        #endregion Private Properties

        #region Public Properties
        #region Edit Mode
        /// <summary>
        /// A constant, so the edit button is shown in every case.
        /// </summary>
        public Visibility EditButtonVisiblity { get { return Visibility.Visible; } }
        #endregion Edit Mode

        #region Items
        public ObservableCollection<NameItemViewModel> NotationItems
        {
            get { return content.NotationItems; }
        }

        public ObservableCollection<NameItemViewModel> StyleItems
        {
            get { return content.StyleItems; }
        }

        public ObservableCollection<FontFamilyItemViewModel> FontItems
        {
            get { return content.FontItems; }
        }

        public IEnumerable<double> FontSizeItems { get { return content.FontSizeItems; } }
        /// <summary>
        /// Each read enumerates the content's iterator again, producing new item objects.
        /// </summary>
        public IEnumerable<FontTypefaceItemViewModel> FontStyleItems { get { return content.FontStyleItems; } }
        #endregion Items

        #region Current Values
        public NameItemViewModel CurrentNotation
        {
            get { return content.CurrentNotation; }
            set { content.CurrentNotation = value; }
        }

        public NameItemViewModel CurrentStyle
        {
            get { return content.CurrentStyle; }
            set { content.CurrentStyle = value; }
        }

        public FontFamilyItemViewModel CurrentFont
        {
            get { return content.CurrentFont; }
            set { content.CurrentFont = value; }
        }

        public double CurrentFontSize
        {
            get { return content.CurrentFontSize; }
            set { content.CurrentFontSize = value; }
        }

        public FontTypefaceItemViewModel CurrentFontStyle
        {
            get { return content.CurrentFontStyle; }
            set { content.CurrentFontStyle = value; }
        }
        #endregion Current Values

        #region Property Controls
        public bool IsEnabledStyle { get { return content.IsEnabledStyle; } }

        public bool PositionersShowing
        {
            get { return content.PositionersShowing; }
            set { content.PositionersShowing = value; }
        }
        #endregion Property Controls

        #endregion Public Properties

        /// <summary>
        /// Exposes the wrapped toolbar content as the base class's Content.
        /// </summary>
        public override ContentBase Content => content;

        #region Constructor
        public TextEditToolbarViewModel(TextEditToolbarContent content)
        {
            this.content = content;
        }
        #endregion Constructor
    }
}
