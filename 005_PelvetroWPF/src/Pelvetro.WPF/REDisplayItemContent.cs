/*
 * Builds one tree node for a display object and picks its label, icon, context menu and children
 * by the object's runtime type. The constructor creates the child list, runs Setup and only then
 * creates the view model, so Setup sees an empty list and the view model sees a filled node.
 * Symbol strings and lines can get a scaling subtree, and groups get child nodes through
 * BuildChildNodes. Update refreshes a symbol string's text and font after it changes and tells the
 * view model to redraw them.
 */
using Pelvetro.VisualDisplay;
using System.Collections.Generic;
using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Represents a node item in the RETreeView
    /// </summary>
    public class REDisplayItemContent : RETreeItemContent
    {
        private readonly MathDispObj displayObj;
        private string displayName = null;
        private string imageSource = null;
        public override string DisplayName => displayName;
        public override string ImageSource => imageSource;
        public override PaintObj DisplayObject => displayObj;
        public override bool ShowSymbol => false;
        /// <summary>
        /// Reused style holder that Setup fills from the symbol's styles and classes, resolved
        /// through the parent's class converter.
        /// </summary>
        private readonly DisplayStyles currentStyles = new DisplayStyles();

        public REDisplayItemContent(MathDispObj displayObj, ContentBase parentContent) : base(parentContent)
        {
            this.displayObj = displayObj;
            // The list must exist before Setup, because AddScalingNodes adds to it.
            items = new ViewModelList<RETreeItemViewModel, RETreeItemContent>();
            Setup();
            ViewModel = new RETreeItemViewModel(this);
        }

        private void Setup()
        {
            // Type checks run in this order and the first match wins; any type not listed throws,
            // so each new display type needs its own branch.
            if (displayObj is SymStrObj symStr)
            {
                imageSource = UICommon.GetImageString(ImageType.RenderingSymbol);
                CurrentMenu = RenderingEditorSymbolContextMenu.Menu;
                displayName = symStr.DisplayText;
                symFont = symStr.Font;

                IClassConverter classConverter = this.ParentContent.DataProvider.GetClassConverter(this.ParentContent.NotationID);

                currentStyles.UpdateStyleProperty(symStr.StylesAndClasses, classConverter);

                // The text style is applied only when one resolved, so symFontStyle otherwise
                // keeps its previous value.
                if (currentStyles.TextStyle != null)
                {
                    symFontStyle = (FontStyle)currentStyles.TextStyle;
                }

                AddScalingNodes(symStr);
            }
            else if (displayObj is PelvetroLineObj symLine)
            {
                displayName = "Line";
                imageSource = UICommon.GetImageString(ImageType.RenderingLine);
                CurrentMenu = RenderingEditorLineContextMenu.Menu;
                AddScalingNodes(symLine);
            }
            else if (displayObj is ParamDispObj param)
            {
                if (param.IsCopy)
                {
                    // For example, a parameter named "x" that is a copy shows as Parameter copy
                    // "x".
                    displayName = "Parameter copy \"" + param.MExpr.MathExpr.Name + "\"";
                    imageSource = UICommon.GetImageString(ImageType.RenderingParameterCopy);
                    CurrentMenu = RenderingEditorParameterCopyContextMenu.Menu;
                }
                else
                {
                    displayName = "Parameter \"" + param.MExpr.MathExpr.Name + "\"";
                    imageSource = UICommon.GetImageString(ImageType.RenderingParameter);
                    CurrentMenu = RenderingEditorParameterContextMenu.Menu;
                }
            }
            else if (displayObj is MathGroupObj group)
            {
                // A GroupType not listed here leaves displayName null.
                switch (group.GroupType)
                {
                    case MathGroupType.Normal:
                        displayName = "Group";
                        break;
                    case MathGroupType.List:
                        displayName = "List group 1";
                        break;
                    case MathGroupType.Dynamic:
                        displayName = "List group 2";
                        break;
                }
                imageSource = UICommon.GetImageString(ImageType.RenderingGroup);
                CurrentMenu = RenderingEditorGroupContextMenu.Menu;
                BuildChildNodes(group);
            }
            else { throw new System.Exception("Unknown display object"); }
        }

        /// <summary>
        /// Takes the base SymObj so that both symbol strings and lines can share it.
        /// </summary>
        private void AddScalingNodes(SymObj symbol)
        {
            // Nothing is added when the list is empty; otherwise one Scaling node is added,
            // holding one child per entry, so two entries give one Scaling node with two children.
            if (symbol.ScalesTo.Count > 0)
            {
                REDisplayTextContent scalingNode = new REDisplayTextContent(RESpecialNodeType.Scaling, null, this);
                items.Add(scalingNode);
                foreach (SymScaleObj scalesTo in symbol.ScalesTo)
                {
                    scalingNode.Add(new REScalesToContent(scalesTo, scalingNode));
                }
            }
        }

        /// <summary>
        /// Only symbol strings are refreshed; every other display type is left unchanged.
        /// </summary>
        internal override void Update()
        {
            if (displayObj is SymStrObj strObj)
            {
                displayName = strObj.DisplayText;
                symFont = strObj.Font;
                // Setting SizeChanged marks the string as needing to be measured again after its
                // text or font changes.
                strObj.SizeChanged = true;
                ViewModel.OnPropertyChanged(nameof(DisplayName));
                ViewModel.OnPropertyChanged(nameof(SymbolFontFamily));
            }
        }
    }
}
