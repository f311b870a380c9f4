/*
 * Backs the text-editing toolbar: it lists the notations, styles, fonts, sizes and typefaces on
 * offer, and reads or writes the current values on the active content. Each Current* getter
 * queries ActiveContent live, with no cached value. Each setter builds a style expression, sends
 * it through the parent EditableContentBase, and then hands keyboard focus back to that editor.
 * Because values are never stored, bindings only refresh when Update raises property-changed for
 * every name. Update runs on local commands, since the constructor registers this object as a
 * command processor. Completed builds rebuild the notation and style lists, but only when the
 * provider's index IDs have moved.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Visual = Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public class TextEditToolbarContent : ContentBase
    {
        /// <summary>
        /// Eighteen fixed point sizes: every whole size from 2 to 16, then 18, 20 and 24.
        /// </summary>
        private static readonly List<double> pointSizeList = new List<double>(new double[] { 2.0, 3.0, 4.0, 5.0, 6.0, 7.0, 8.0, 9.0, 10.0, 11.0, 12.0, 13.0, 14.0, 15.0, 16.0, 18.0, 20.0, 24.0 });
        /// <summary>
        /// Index IDs from the provider, recorded when each list was last built;
        /// ExternalCommandComplete compares them to skip rebuilds when nothing changed.
        /// </summary>
        private int notationIndexID = 0;
        private int styleIndexID = 0;

        #region Public Properties

        #region Items
        public IEnumerable<double> FontSizeItems { get { return TextEditToolbarContent.pointSizeList; } }
        /// <summary>
        /// An iterator, so each enumeration re-reads CurrentFont and builds fresh items numbered
        /// from 0; it yields nothing when no font matches.
        /// </summary>
        public IEnumerable<FontTypefaceItemViewModel> FontStyleItems
        {
            get
            {
                if (CurrentFont != null)
                {
                    int index = 0;
                    foreach (FamilyTypeface typeface in CurrentFont.Font.FamilyTypefaces)
                        yield return new FontTypefaceItemViewModel(index++, typeface.AdjustedFaceNames[XmlLanguage.GetLanguage("en-us")], typeface);
                }
            }
        }
        public ObservableCollection<NameItemViewModel> NotationItems { get; } = new ObservableCollection<NameItemViewModel>();

        public ObservableCollection<NameItemViewModel> StyleItems { get; } = new ObservableCollection<NameItemViewModel>();

        public ObservableCollection<FontFamilyItemViewModel> FontItems { get; } = new ObservableCollection<FontFamilyItemViewModel>();
        #endregion Items

        #region Current Values
        /// <summary>
        /// These have no backing fields; each get recomputes from the active content, so a new
        /// value reaches the UI only after Update raises the change.
        /// </summary>
        public NameItemViewModel CurrentNotation
        {
            get { return GetCurrentNotation(); }
            set { SetCurrentNotation(value); }
        }

        public NameItemViewModel CurrentStyle
        {
            get { return GetCurrentStyle(); }
            set { SetCurrentStyle(value); }
        }

        public FontFamilyItemViewModel CurrentFont
        {
            get { return GetCurrentFont(); }
            set { SetCurrentFont(value); }
        }

        public double CurrentFontSize
        {
            get { return GetCurrentFontSize(); }
            set { SetCurrentFontSize(value); }
        }

        public FontTypefaceItemViewModel CurrentFontStyle
        {
            get { return GetCurrentFontStyle(); }
            set { SetCurrentFontStyle(value); }
        }
        #endregion Current Values

        #region Property Controls
        public override bool IsEnabledStyle
        {
            // False when there is no active content or the toolbar itself is active; otherwise the
            // active content decides.
            get { return ActiveContent != null && ActiveContent != this && ActiveContent.IsEnabledStyle; }
        }

        public bool PositionersShowing { get; set; } = false;
        #endregion Property Controls

        #endregion Public Properties

        #region Get or Set Notation, Style, Font or Font Size
        private NameItemViewModel GetCurrentNotation()
        {
            // Reads the notation assigned to the parent container's member, returning a new item
            // each call, or null if the member has no assigned notation.
            if (ParentContent is ContainerContentBase parentContainer && parentContainer.Container != null)
            {
                if (parentContainer.Container.Member is IAssignedNotation notationMember)
                    return new NameItemViewModel(notationMember.NotationNameID, DataProvider);
            }

            return null;
        }

        private void SetCurrentNotation(NameItemViewModel value)
        {
            EditableContentBase parentEditable = this.ParentContent as EditableContentBase;
            // A null selection is ignored. After the notation command, the parent is marked for
            // re-rendering and a highlight change is sent before focus returns.
            if (parentEditable != null && value != null)
            {
                SetNotation notationCommand = new SetNotation(parentEditable.Container.Member as IAssignedNotation, value.NameID, parentEditable.Container);
                parentEditable.ProcessCommand(notationCommand);
                parentEditable.SetRenderingChanged(true);
                parentEditable.ProcessCommand(new NotifyHighlightChange(false));
                parentEditable.SetKeyboardFocus();
            }
        }

        private NameItemViewModel GetCurrentStyle()
        {
            MathOnlyObj style = ActiveContent?.GetClassSetting();
            if (style == null)
                return null;
            return new NameItemViewModel(style.NameID, DataProvider);
        }

        private void SetCurrentStyle(NameItemViewModel value)
        {
            // Wraps the chosen name in a Class expression, e.g. Class[nameID]; it applies only
            // when a math expression is active, but focus is restored either way.
            if (ActiveContent is MathExpressionContent && value != null)
            {
                MathOnlyObj styleExpr = new MathOnlyObj(NamesStyleSheets.Class) { new MathOnlyObj(value.NameID) };
                ApplyTextStyle(styleExpr);
            }

            if (ParentContent is EditableContentBase parentEditable)
                parentEditable.SetKeyboardFocus();
        }

        private FontFamilyItemViewModel GetCurrentFont()
        {
            string currentFont = null;

            // No setting, or a setting with null text, falls back to UICommon.DefaultFont. The
            // match is by Name against FontItems, so a font missing from the system list yields
            // null.
            MathOnlyObj fontSetting = ActiveContent?.GetStyleSetting(NamesStyleSheets.FontFamily);
            if (fontSetting != null)
                currentFont = fontSetting.Properties.GetText();

            if (currentFont == null)
                currentFont = UICommon.DefaultFont;
            return FontItems.FirstOrDefault(nxt => nxt.Name == currentFont);
        }

        private void SetCurrentFont(FontFamilyItemViewModel value)
        {
            if (ActiveContent is MathExpressionContent && value != null)
            {
                MathOnlyObj styleExpr = new MathOnlyObj(NamesStyleSheets.FontFamily);
                // A negative NameID sends a FontFamily setting with no argument; otherwise the
                // family's Source name is the argument.
                if (value.NameID >= 0)
                    styleExpr.Add(MathCommon.NewText(value.Font.Source));
                ApplyTextStyle(styleExpr);
            }
            if (ParentContent is EditableContentBase parentEditable)
                parentEditable.SetKeyboardFocus();
        }

        private double GetCurrentFontSize()
        {
            // Falls back to the default point size when there is no setting or its value is null.
            double currentSize = ResourceManager.DefaultPointSize;

            MathOnlyObj fontSizeSetting = ActiveContent?.GetStyleSetting(NamesStyleSheets.FontSize);
            if (fontSizeSetting != null && fontSizeSetting.Value != null)
                currentSize = fontSizeSetting.Value.Value;

            return currentSize;
        }

        private void SetCurrentFontSize(double value)
        {
            // Zero or negative sizes are not applied.
            if (ActiveContent is MathExpressionContent && value > 0)
            {
                MathOnlyObj styleExpr = new MathOnlyObj(NamesStyleSheets.FontSize) { MathCommon.NewNumber(value) };
                ApplyTextStyle(styleExpr);
            }

            if (ParentContent is EditableContentBase parentEditable)
                parentEditable.SetKeyboardFocus();
        }

        private FontTypefaceItemViewModel GetCurrentFontStyle()
        {
            string currentTextStyle = null;
            string currentFontWeight = null;

            // Style and weight names each fall back to the ResourceManager defaults when they are
            // missing or empty, then map to a face name. That face name is matched against
            // FontStyleItems, which are themselves built from CurrentFont.
            MathOnlyObj textStyleSetting = ActiveContent?.GetStyleSetting(NamesStyleSheets.FontStyle);
            if (textStyleSetting != null)
                currentTextStyle = textStyleSetting.Name;

            if (string.IsNullOrEmpty(currentTextStyle))
                currentTextStyle = ResourceManager.DefaultTextStyle.ToString();

            MathOnlyObj fontWeightSetting = ActiveContent?.GetStyleSetting(NamesStyleSheets.FontWeight);
            if (fontWeightSetting != null)
                currentFontWeight = fontWeightSetting.Name;

            if (string.IsNullOrEmpty(currentFontWeight))
                currentFontWeight = ResourceManager.DefaultWeight.ToString();

            string currentFontStyle = GetCurrentFontFaceName(currentTextStyle, currentFontWeight);

            return FontStyleItems.FirstOrDefault(nxt => nxt.Name == currentFontStyle);
        }

        private void SetCurrentFontStyle(FontTypefaceItemViewModel value)
        {
            if (ActiveContent is MathExpressionContent && value != null)
            {
                // Style and weight go together as a two-element List, each wrapped by
                // GetStyleExpr. The names come from the WPF ToString of the typeface's Style and
                // Weight, the same strings GetCurrentFontFaceName and StringtoWeight parse back.
                MathOnlyObj styleExpr = new MathOnlyObj(NamesCode.List)
                { GetStyleExpr(NamesStyleSheets.FontStyle, value.Typeface.Style.ToString()), GetStyleExpr(NamesStyleSheets.FontWeight, value.Typeface.Weight.ToString()) };
                ApplyTextStyle(styleExpr);
            }

            if (ParentContent is EditableContentBase parentEditable)
                parentEditable.SetKeyboardFocus();
        }

        private void ApplyTextStyle(MathOnlyObj styleExpr)
        {
            // Does nothing when the parent is not an EditableContentBase.
            int applyTextStyleID = NamesCommands.ApplyTextStyle;

            if (ParentContent is EditableContentBase parentEditable)
                parentEditable.ProcessSymCommandNameId(applyTextStyleID, styleExpr);
        }

        private string GetCurrentFontFaceName(string currentTextStyle, string currentFontWeight)
        {
            // Any string other than "Oblique" or "Italic" counts as Normal.
            FontStyle currentStyle = FontStyles.Normal;
            if (currentTextStyle == "Oblique")
                currentStyle = FontStyles.Oblique;
            else if (currentTextStyle == "Italic")
                currentStyle = FontStyles.Italic;

            FontWeight weight = TextEditToolbarContent.StringtoWeight(currentFontWeight);

            FamilyTypeface currentFaceTypeface = null;
            FontFamilyItemViewModel currentFont = this.CurrentFont;
            if (currentFont != null)
            {
                // Takes the first typeface of the current font whose style and weight both match.
                // If there is no current font or no match, ResourceManager.DefaultFontTypeface is
                // returned.
                foreach (FamilyTypeface familyTypeface in currentFont.Font.FamilyTypefaces)
                {
                    if (familyTypeface.Style == currentStyle && familyTypeface.Weight == weight)
                    {
                        currentFaceTypeface = familyTypeface;
                        break;
                    }
                }
            }

            if (currentFaceTypeface != null)
                return currentFaceTypeface.AdjustedFaceNames[XmlLanguage.GetLanguage("en-us")];
            return ResourceManager.DefaultFontTypeface;
        }

        /// <summary>
        /// Unknown or null names give Regular. Aliases such as Normal and Regular map to equal
        /// FontWeight values, so either spelling matches the same typeface.
        /// </summary>
        private static FontWeight StringtoWeight(string weight)
        {
            if (weight == "Normal") return FontWeights.Normal;
            if (weight == "Black") return FontWeights.Black;
            if (weight == "Bold") return FontWeights.Bold;
            if (weight == "DemiBold") return FontWeights.DemiBold;
            if (weight == "ExtraBlack") return FontWeights.ExtraBlack;
            if (weight == "ExtraBold") return FontWeights.ExtraBold;
            if (weight == "ExtraLight") return FontWeights.ExtraLight;
            if (weight == "Heavy") return FontWeights.Heavy;
            if (weight == "Light") return FontWeights.Light;
            if (weight == "Medium") return FontWeights.Medium;
            if (weight == "Regular") return FontWeights.Regular;
            if (weight == "SemiBold") return FontWeights.SemiBold;
            if (weight == "Thin") return FontWeights.Thin;
            if (weight == "UltraBlack") return FontWeights.UltraBlack;
            if (weight == "UltraBold") return FontWeights.UltraBold;
            if (weight == "UltraLight") return FontWeights.UltraLight;
            return FontWeights.Regular;
        }

        private MathOnlyObj GetStyleExpr(int styleNameId, string styleName)
        {
            // The style name is registered under the "StyleSheets" group and wrapped as the single
            // argument of the style setting.
            return new MathOnlyObj(styleNameId) { new MathOnlyObj(MathCommon.NameList.RegisterName(styleName, "StyleSheets")) };
        }

        private void UpdateFontList()
        {
            FontItems.Clear();
            int index = 0;
            // Families are sorted by Source, and indices run from 0 in that sorted order.
            foreach (FontFamily family in Fonts.SystemFontFamilies.OrderBy(font => font.Source))
                FontItems.Add(new FontFamilyItemViewModel(index++, family.Source, family));
        }
        #endregion Get or Set Notation, Style, Font or Font Size

        #region Constructor, destructor
        public TextEditToolbarContent(ContentBase parentContent) : base(parentContent)
        {
            IsFocusable = false; // prohibit keyboard focus (including tab navigation)

            // The view model is created before the lists are filled, so the property-changed
            // raised in UpdateNotationList reaches it.
            ViewModel = new TextEditToolbarViewModel(this);
            UpdateNotationList();
            UpdateFontList();
            UpdateStyleList();            
            // Registration lets CommandComplete see commands processed by the provider; Disconnect
            // removes it again.
            DataProvider.AddCommandProcessor(this);
        }

        internal override void Disconnect()
        {
            DataProvider.RemoveCommandProcessor(this);
            base.Disconnect();
        }
        #endregion Constructor

        #region Update and Refresh Models

        /// <summary>Update notation list</summary>
        protected void UpdateNotationList()
        {
            NotationItems.Clear();
            // Entries are sorted by registered name, but Automatic is inserted at index 0 so it
            // always heads the list.
            foreach (int id in DataProvider.GetNotationList().OrderBy(id => MathCommon.NameList.GetName(id)))
            {
                if (id == NamesNotation.Automatic)
                    NotationItems.Insert(0, new NameItemViewModel(id, DataProvider));
                else
                    NotationItems.Add(new NameItemViewModel(id, DataProvider));
            }
            notationIndexID = DataProvider.IndexID.NotationIndexID;
            ViewModel?.OnPropertyChanged(nameof(CurrentNotation));
        }

        /// <summary>Update style list</summary>
        protected void UpdateStyleList()
        {
            StyleItems.Clear();
            foreach (MathOnlyObj item in DataProvider.GetStyleList().OrderBy(item => item.Name))
            {
                StyleItems.Add(new NameItemViewModel(item.NameID, DataProvider));
            }
            // The default style is added at the front only if the provider's list lacks it, so it
            // is never duplicated.
            if (StyleItems.FirstOrDefault(st => st.NameID == ResourceManager.DefaultStyleNameID) == null)
                StyleItems.Insert(0, new NameItemViewModel(ResourceManager.DefaultStyleNameID, DataProvider));
            styleIndexID = DataProvider.IndexID.StyleIndexID;
        }

        /// <summary>Update enabled/disabled state</summary>
        public void Update()
        {
            // Raises change for every bound value so the bindings re-run the live getters.
            ViewModel.OnPropertyChanged(nameof(CurrentNotation));
            ViewModel.OnPropertyChanged(nameof(CurrentStyle));
            ViewModel.OnPropertyChanged(nameof(CurrentFont));
            ViewModel.OnPropertyChanged(nameof(CurrentFontSize));
            ViewModel.OnPropertyChanged(nameof(CurrentFontStyle));
            ViewModel.OnPropertyChanged(nameof(IsEnabledStyle));
            ViewModel.OnPropertyChanged(nameof(PositionersShowing));
        }
        #endregion Update and Refresh Models

        #region Module settings
        public override ModuleSettings ModuleSettings => ResourceManager.ModuleSettings;
        #endregion Module settings

        #region IMathCommandSource Members

        /// <summary>Handle command completed</summary>
        /// <param name="command">command that has been completed</param>
        public override void CommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                // Any of these command types can change the highlight, notation, font or edit mode
                // shown, so all values are refreshed; others are ignored.
                case ActionCommandType.SetHighlight:
                case ActionCommandType.NotifyHighlight:
                case ActionCommandType.NotifyHighlightChange:
                case ActionCommandType.UpdateNotation:
                case ActionCommandType.SetFont:
                case ActionCommandType.SetEditMode:
                case ActionCommandType.UpdateAssignedNotation:
                    Update();
                    break;
                default:
                    break;
            }
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            base.ExternalCommandComplete(command);
            // On a completed build, each list is rebuilt only if its provider index ID differs
            // from the recorded one. Both popups are also flagged to rebuild on next open.
            if (command is NotifyBuildProgressCommand progressCommand && (progressCommand.BuildStatus == BuildProgress.Completed))
            {
                if (DataProvider != null && DataProvider.IndexID.NotationIndexID != notationIndexID)
                    UpdateNotationList();

                if (DataProvider != null && DataProvider.IndexID.StyleIndexID != styleIndexID)
                    UpdateStyleList();

                updateBulletPopup = true;
                updateNumberingPopup = true;
            }
            else if (command is NotifyShowPositionersCommand notifyShowpositionerCommand)
            {
                // Stores the flag and refreshes so bindings see the new positioner state.
                this.PositionersShowing = notifyShowpositionerCommand.Showing;
                this.Update();
            }
            else if (command is BuildCodeCommand buildCommand)
                UpdateStyleList();
        }
        #endregion IMathCommandSource Members

        #region Bullet List Query Support
        /// <summary>
        /// Set true at start and after each completed build; cleared once the bullet list has been
        /// built.
        /// </summary>
        private bool updateBulletPopup = true;

        public List<BulletType> GetBulletTypeList()
        {
            if (updateBulletPopup)
            {
                List<BulletType> bulletTypeItems = new List<BulletType>();

                // The BulletOptions function's result gives one BulletType per element when it is
                // a List, or a single BulletType otherwise.
                MathInfo bullets = MathContext.ProcessFunction(NamesCore.BulletOptions, null, DataProvider, DataProvider.TypeComparer);

                if (bullets.NameID == NamesCode.List)
                {
                    foreach (MathInfo info in bullets)
                    {
                        BulletType bulletType = new BulletType(new MathOnlyObj(info));
                        bulletTypeItems.Add(bulletType);
                    }
                }
                else
                    bulletTypeItems.Add(new BulletType(new MathOnlyObj(bullets)));

                updateBulletPopup = false;
                return bulletTypeItems;
            }
            // Returned when no rebuild is pending; the toolbar's PopulateBulletGrid then receives
            // null.
            return null;
        }
        #endregion Bullet List Query Support

        #region Numbering List Query Support
        /// <summary>
        /// Works like updateBulletPopup, but for the numbering options.
        /// </summary>
        private bool updateNumberingPopup = true;

        private List<NumberingType> GetNumberingTypeList()
        {
            if (updateNumberingPopup)
            {
                List<NumberingType> numberingTypeItems = new List<NumberingType>();

                MathInfo numbers = MathContext.ProcessFunction(NamesCore.NumberingOptions, null, DataProvider, DataProvider.TypeComparer);

                if (numbers.NameID == NamesCode.List)
                {
                    foreach (MathInfo info in numbers)
                    {
                        NumberingType numberingType = new NumberingType(new MathOnlyObj(info));
                        numberingTypeItems.Add(numberingType);
                    }
                }
                else
                    numberingTypeItems.Add(new NumberingType(new MathOnlyObj(numbers)));

                updateNumberingPopup = false;
                return numberingTypeItems;
            }
            return null;
        }
        #endregion Numbering List Query Support

        public void ClosePopups()
        {
            // These act only when the view is a TextEditToolbar.
            if (View is TextEditToolbar toolBar)
                toolBar.ClosePopups();
        }

        public void UpdateBulletPopup()
        {
            if (View is TextEditToolbar toolBar)
            {
                var bulletTypes = GetBulletTypeList();
                toolBar.PopulateBulletGrid(bulletTypes);
            }
        }

        public void UpdateNumberListPopup()
        {
            if (View is TextEditToolbar toolBar)
            {
                var numberingTypes = GetNumberingTypeList();
                toolBar.PopulateNumberingGrid(numberingTypes);
            }
        }
    }
}
