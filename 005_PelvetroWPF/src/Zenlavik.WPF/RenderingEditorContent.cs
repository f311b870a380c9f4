/*
 * Controls the rendering editor dialog. It builds a MathObj from a rendering name and generator
 * and tracks one highlighted child plus the group it belongs to. Overlay modes put adorners on
 * that group: connection grips, centerline, scaling, line drawing or plain view. Commands, mouse
 * and keys change display objects and then call Update or UpdateAfterChange to regenerate, resize,
 * rebuild visuals and refresh adorners and the properties panel. Both set Changed. Assigning
 * HighlightChild drives colouring, group switching and the choice of properties panel. EditorTree
 * is kept in step by explicit calls after each edit, and a mirror list group is regenerated from
 * the list group on each update.
 */
namespace Zenlavik.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using Zenlavik.Core;
    using Zenlavik.VisualDisplay;
    using Exceptionless;

    using DataController;
    using Engine;
    using Engine.MathCommon;

    using Point = System.Windows.Point;
    using MessageBox = System.Windows.MessageBox;
    using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

    public class RenderingEditorContent : ContentBase
    {
        /// <summary>
        /// Step for Ctrl+arrow moves and the grid RoundOffsets snaps to after a keyboard move;
        /// plain arrows use largeMove.
        /// </summary>
        private const double smallMove = .1;
        private const double largeMove = 1.0;
        /// <summary>
        /// Upper bound on non-copy parameters, checked by CanExecuteAddParameter.
        /// </summary>
        private readonly int maxParamCount;
        /// <summary>
        /// Set by a right-click on the canvas and cleared by a right-click on the tree; the scaling
        /// commands act on it.
        /// </summary>
        private MathDispObj rightClickObject;
        /// <summary>
        /// Supplies the symbol editor and the class converter used for symbols.
        /// </summary>
        private readonly MathOnlyObj notation;
        private MathObj editedObject;
        public MathObj EditedObject { 
            get { return editedObject; }
            set { editedObject = value; ViewModel.OnPropertyChanged ("EditedObject"); }
        }

        private REVisualBase visualObject;
        public FontFamily HighlightedObjectFont { get; set; }
        public REVisualBase VisualObject
        {
            get { return visualObject; }
            set { visualObject = value; ViewModel.OnPropertyChanged("VisualObject");  }
        }

        /// <summary>
        /// Mode in force before the last change; line drawing, Escape and AddLine return to it.
        /// </summary>
        private EditGraphicMode prevMode;
        private EditGraphicMode mode;
        private MathDispObj highlightChild;
        private MathGroupObj highlightGroup;
        private PropertiesBase propertiesObj;

        public RenderingEditorTreeContent EditorTree;
        public bool Changed { get; private set; }

        #region Properties

        /// <summary>
        /// Overlays are rebuilt only when the mode actually changes, but the change notification is
        /// raised on every assignment.
        /// </summary>
        public EditGraphicMode Mode
        {
            get { return mode; }
            set
            {
                if (mode != value) {
                    prevMode = mode;
                    mode = value;
                    SetupDisplayMode();
                }
                ViewModel.OnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Percent; the default 600 gives DScale 6.0. Existing adorners are rescaled here, while
        /// new adorners take DScale when they are built.
        /// </summary>
        private int scale = 600;
        public int Scale
        { 
            get { return scale; }
            set { 
                scale = value;
                foreach (var adorner in ((PaintObj)EditedObject).GetAdorners()) {
                    adorner.Scale = scale / 100.0;
                }

                ViewModel.OnPropertyChanged("Scale");
                ViewModel.OnPropertyChanged("DScale");
            }
        }
        public double DScale { get { return scale / 100.0; } }
      
        /// <summary>
        /// Removes the form, foreground and border colours from the old child, then colours the new
        /// one and switches highlightGroup to its group. Leaving centerline or scales mode happens
        /// after the group switch. Null selects the top-level group. The properties panel is
        /// rebuilt in every case.
        /// </summary>
        public MathDispObj HighlightChild {
            get { return highlightChild; }
            set {
                if (highlightChild != null) {
                    highlightChild.ClearColor(ColorLocation.form);
                    highlightChild.ClearColor(ColorLocation.foreground);
                    highlightChild.ClearColor(ColorLocation.border);
                    UpdateAdorners(highlightChild);
                }
                highlightChild = value;
                if (highlightChild != null) {
                    // GetGroup may return null, which UpdateGroup maps to the top-level group.
                    var newGroup = editedObject.GetGroup(highlightChild);
                    UpdateGroup (newGroup);
                    highlightChild.SetColor(ColorLocation.form, ResourceManager.ExpressionHighlightBackground);
                    highlightChild.SetColor(ColorLocation.foreground, Colors.Black);
                    highlightChild.SetColor(ColorLocation.border, Colors.Firebrick);
                    if (Mode == EditGraphicMode.eg_CenterLine || Mode == EditGraphicMode.eg_Scales) {
                        SetNormalMode();
                    }
                    UpdateAdorners(highlightChild);
                } else {
                    UpdateGroup(editedObject.Group);
                }
                VisualObject.Update();
                PropertiesObject = BuildPropertyObject(highlightChild);
            }
        }

        /// <summary>
        /// Which "normal" mode applies depends on the connections toggle from ExecuteViewMode.
        /// </summary>
        private void SetNormalMode()
        {
            Mode = showConnects ? EditGraphicMode.eg_Connects : EditGraphicMode.eg_View;
        }
        
        private bool showConnects = true;

        private string highlightedObjectType = "Math object:";
        private string highlightedObjectName = "????";

        /// <summary>
        /// The type, name and font labels are set inside BuildPropertyObject before this setter
        /// runs, so their notifications are raised here together.
        /// </summary>
        public PropertiesBase PropertiesObject { 
            get { return propertiesObj; } 
            set { 
                propertiesObj = value; 
                ViewModel.OnPropertyChanged("PropertiesObject");
                ViewModel.OnPropertyChanged("HighlightedObjectType");
                ViewModel.OnPropertyChanged("HighlightedObjectName");
                ViewModel.OnPropertyChanged("HighlightedObjectFont");
            }
        }

        /// <summary>
        /// The setter raises no notification; the PropertiesObject setter raises it for this label.
        /// </summary>
        public string HighlightedObjectType
        {
            get { return highlightedObjectType; }
            set { highlightedObjectType = value; }
        }
        public string HighlightedObjectName {
            get { return highlightedObjectName; }
            set { highlightedObjectName = value; }
        }
        private readonly FontFamily defaultFont = new FontFamily ("Segoe UI");
        public string ShowHideButtonText = "Hide connections";

        #endregion

        #region Constructors and Destructors

        public RenderingEditorContent (int renderingNameId, Zenlavik.Engine.MathOnlyObj renderingGenerator, int maxParamCount, ContentBase parentContent):
            base (parentContent)
        {
            // ViewModel must exist before VisualObject is assigned, because that setter and the
            // property setters notify through it.
            notation = new MathOnlyObj(parentContent.NotationID);
            editedObject = new MathObj (renderingNameId);
            editedObject.Update(renderingNameId, renderingGenerator, DataProvider.GetClassConverter(parentContent.NotationID), false);
            this.maxParamCount = maxParamCount;
            Generate (editedObject);
            // Places the object's bottom-left corner at the origin before the tree and visuals are
            // built from it.
            editedObject.LocateAt (0.0, 0.0, DispBoxCorner.bottomLeft);
            // The top-level group starts as the highlight group and is tinted beige to mark it.
            highlightGroup = editedObject.Group;
            highlightGroup.SetColor(ColorLocation.form, Colors.Beige);

            EditorTree = new RenderingEditorTreeContent (editedObject, this);
            ViewModel = new RenderingEditorViewModel(this);
            editedObject.BuildREVisual();
            editedObject.ConnectREVisuals();
            VisualObject = editedObject.REVisualObject;
            SetupDisplayMode();

            HighlightedObjectFont = defaultFont;
            // Null selects the whole-object properties panel and labels.
            PropertiesObject = BuildPropertyObject (null);
        }

        /// <summary>
        /// Null stands for the top-level group. Nothing happens when the group is unchanged.
        /// Otherwise the beige tint moves to the new group and overlays are rebuilt, because they
        /// are attached to highlightGroup.
        /// </summary>
        private void UpdateGroup(MathGroupObj newGroup)
        {
            if (newGroup == null) {
                newGroup = editedObject.Group;
            }
            if (newGroup != highlightGroup) {
                //Unlight the old highlight group
                highlightGroup.ClearColor(ColorLocation.form);
                //set the new group and highlight it
                highlightGroup = newGroup;
                highlightGroup.SetColor(ColorLocation.form, Colors.Beige);
                VisualObject.Update();
                SetupDisplayMode();
            }
        }

        /// <summary>
        /// Chooses the properties panel from the selected object's type and sets the labels as a
        /// side effect. The "2" panels are used when the object's OffsetObj is neither a parameter
        /// nor a group, which includes null. Null selects the whole object, and any other type
        /// throws NotImplementedException.
        /// </summary>
        private PropertiesBase BuildPropertyObject(MathDispObj selected)
        {
            HighlightedObjectFont = defaultFont;
            if (selected is ParamDispObj) {
                var paramDisp = (ParamDispObj) selected;
                HighlightedObjectType = "Parameter:";
                HighlightedObjectName = paramDisp.MExpr.MathExpr.Name;
                if (!(selected.OffsetObj is ParamDispObj) && !(selected.OffsetObj is MathGroupObj)) {
                    return new PropertiesParameter2(this);
                }
                return new PropertiesParameter(this);
            }
            if (selected is SymStrObj) {
                var symStr = (SymStrObj) selected;
                HighlightedObjectType = "Symbol:";
                HighlightedObjectName = symStr.DisplayText;
                HighlightedObjectFont = symStr.Font;
                if (!(selected.OffsetObj is ParamDispObj) && !(selected.OffsetObj is MathGroupObj)) {
                    return new PropertiesSymbolString2(this);
                }
                return new PropertiesSymbolString(this);
            }
            if (selected is SymLineObj) {
                HighlightedObjectType = "Line:";
                HighlightedObjectName = string.Empty;
                if (!(selected.OffsetObj is ParamDispObj) && !(selected.OffsetObj is MathGroupObj)) {
                    return new PropertiesLine2(this);
                }
                return new PropertiesLine(this);
            }
            if (selected is MathGroupObj) {
                HighlightedObjectType = "Group:";
                HighlightedObjectName = string.Empty;
                if (!(selected.OffsetObj is ParamDispObj) && !(selected.OffsetObj is MathGroupObj)) {
                    return new PropertiesGroup2(this);
                }
                return new PropertiesGroup(this);
            }
            if (selected == null) {
                HighlightedObjectType = "Math object:";
                HighlightedObjectName = editedObject.Name;
                return new PropertiesMathObj(this);
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Line mode leaves the current adorners as they are; any mode not listed clears them.
        /// </summary>
        private void SetupDisplayMode()
        {
            switch (Mode) {
                case EditGraphicMode.eg_Connects:
                    BuildGripOverlay();
                    break;
                case EditGraphicMode.eg_CenterLine:
                    BuildCenterlineOverlay();
                    break;
                case EditGraphicMode.eg_Scales:
                    if (HighlightChild is ParamDispObj) {
                        // Scaling applies to a selected symbol, so a selected parameter is dropped
                        // first; that assignment can re-enter this method through UpdateGroup with
                        // a null highlight.
                        HighlightChild = null;
                    }
                    BuildScalesOverlay();
                    break;
                case EditGraphicMode.eg_Line:
                    break;
                default:
                    ClearOverlay();
                    break;
            }
        }

        private void BuildScalesOverlay()
        {
            EditedObject.Group.ClearAdorners();
            // A scaling adorner appears only when the highlighted child is a symbol; otherwise the
            // scales overlay is empty.
            if (HighlightChild != null && HighlightChild is SymObj) {
                var scaling = new ScalingAdorner(HighlightChild, DScale, EditedObject);
                EditedObject.Group.AddAdorner(scaling);
            }
            UpdateAdorners(EditedObject);
            visualObject.Update();
        }

        private void ClearOverlay()
        {
            // Clears adorners on the whole edited object, not only on its group.
            EditedObject.ClearAdorners();
            UpdateAdorners(EditedObject);
            visualObject.Update();
        }

        private void BuildCenterlineOverlay()
        {
            EditedObject.Group.ClearAdorners();
            var centerline = new CenterlineAdorner(highlightGroup.CenterLineObj, DScale, EditedObject);
            highlightGroup.AddAdorner(centerline);
            visualObject.Update();
            UpdateAdorners(EditedObject);
        }

        /// <summary>
        /// Adds a frame and a connection grip for every item in the highlighted group.
        /// </summary>
        private void BuildGripOverlay()
        {
            EditedObject.Group.ClearAdorners();
            foreach (var item in highlightGroup) {
                var frame = new ConnectFrameAdorner(item, DScale, EditedObject);
                highlightGroup.AddAdorner(frame);
                var grip = new ConnectionAdorner(item, DScale, EditedObject);
                highlightGroup.AddAdorner(grip);
            }
            visualObject.Update();
            UpdateAdorners(EditedObject);
        }

        /// <summary>
        /// True only when the highlighted child is a mirror-type group; the add symbol, line and
        /// group commands are disabled in that case.
        /// </summary>
        private bool IsHighlightMirrorGroup()
        {
            var result = false;
            var group = highlightChild as MathGroupObj;
            if (group != null && group.GroupType == MathGroupType.mirror) {
                result = true;
            }
            return result;
        }

        #endregion
        #region General Rendering

        /// <summary>
        /// Shows the error, submits the exception and, when the view is a RenderingEditor, closes
        /// it with DialogResult false.
        /// </summary>
        internal override void SetError(Exception ex)
        {
            var message = "There has been an internal error in the Rendering Editor: ";
            var submitMessage = "The error has been automatically sent to us. ";
            var closingMessage = "The Sym application will now close, you will be given a change to save any changes to this document.";
            MessageBox.Show(string.Format("{0}\r         {1}\r\r{2}\r{3}", message, ex.Message, submitMessage, closingMessage),
                "Error in Rendering Editor", MessageBoxButton.OK);
            DataProvider.SubmitException(ex);
            var view = ViewModel.View as RenderingEditor;
            if (view != null) {
                view.DialogResult = false;
            }
        }

        /// <summary>
        /// Acts only on a highlighted SymStrObj. When the modal editor returns true, the symbol is
        /// rebuilt from the edited rendering, the whole display is refreshed and the tree node is
        /// updated.
        /// </summary>
        private void EditSymbol()
        {
            var symbol = highlightChild as SymStrObj;
            if (symbol != null) {
                var seContent = new SymbolEditorContent(symbol, notation, DataProvider);
                var editor = new SymbolEditor(seContent);
                var ok = editor.ShowDialog();
                if (ok == true) {
                    var newRende = seContent.GetRenderingExpr();
                    symbol.Update(newRende, DataProvider.GetClassConverter(notation.NameID), false);
                    symbol.UpdateFormatterRE();
                    UpdateAfterChange ();

                    EditorTree.Update(symbol);
                }
            }
        }

        #endregion

        #region Editing/Moving
        /// <summary>
        /// Moves only in connects mode and only a child attached to a reference object; anything
        /// else beeps. Example: corner at (3.0, 2.0) with Up moves to (3.0, 1.0), then offsets snap
        /// to 0.1. It returns true even after a beep, so the key is treated as handled.
        /// </summary>
        private bool MoveHighlight(double x, double y)
        {
            if (HighlightChild != null && HighlightChild.OffsetObj != null && Mode == EditGraphicMode.eg_Connects) {
                var moveX = HighlightChild.GetCornerX(HighlightChild.WhichCorner) + x;
                var moveY = HighlightChild.GetCornerY(HighlightChild.WhichCorner) + y;
                HighlightChild.MoveItTo (moveX, moveY, HighlightChild.WhichCorner);
                HighlightChild.RoundOffsets (smallMove);
                Update();
                Changed = true;
            } else {
                UICommon.WarningBeep();
            }
            return true;
        }

        /// <summary>
        /// The new child goes into the nearest group at or above the current highlight. Size,
        /// connections and visuals are set up before the tree and display refresh. The child is
        /// then highlighted and selected in the tree.
        /// </summary>
        private void AddChild (MathDispObj childObj)
        {
            var parentGroup = GetParentGroup (highlightChild);
            childObj.CalculateDefaultSize();
            parentGroup.AddChild(childObj);
            parentGroup.InitConnects();
            if (childObj is SymLineObj) {
                // Line objects get their offsets computed right after insertion, before the object
                // is sized.
                childObj.UpdateOffsets();
            }
            editedObject.CalculateSize();
            childObj.BuildREVisual();
            parentGroup.ConnectREVisuals();
            EditorTree.Add(childObj);
            UpdateAfterChange();
            HighlightChild = childObj;
            SetupDisplayMode();
            EditorTree.SetSelected (childObj);
        }

        /// <summary>
        /// Starts at startObj itself, so a highlighted group receives the child. A null start or no
        /// group ancestor falls back to the top-level group.
        /// </summary>
        private MathGroupObj GetParentGroup (MathDispObj startObj)
        {
            for (var parent = (PaintObj)startObj; parent != null; parent = parent.ParentObj) {
                if (parent is MathGroupObj) {
                    return (MathGroupObj) parent;
                }
            }
            return editedObject.Group;
        }

        /// <summary>
        /// Adds the drawn line, then leaves line mode by restoring the saved mode.
        /// </summary>
        internal void AddLine(Point start, Point end)
        {
            var lineObj = new SymLineObj(start, end);
            lineObj.CalculateSize();
            AddChild(lineObj);
            Mode = prevMode;
        }

        /// <summary>
        /// Regenerates and rebuilds every visual, so the highlight background has to be applied
        /// again afterwards. It ends with Update for sizes and the properties panel.
        /// </summary>
        internal void UpdateAfterChange()
        {
            UpdateMirrorGroup();
            Generate (editedObject);
            SetupDisplayMode();
            UpdateAdorners(EditedObject);
            editedObject.BuildREVisual();
            editedObject.ConnectREVisuals();
            if (highlightChild != null) {
                highlightChild.SetColor(ColorLocation.form, ResourceManager.ExpressionHighlightBackground);
            }
            VisualObject = editedObject.REVisualObject;
            VisualObject.Update();
            Update();
            Changed = true;
        }

        /// <summary>
        /// Escape is consumed only while drawing a line; in other modes it is left to other
        /// handlers.
        /// </summary>
        private bool EscapeKey()
        {
            var isHandled = false;
            if (mode == EditGraphicMode.eg_Line) {
                Mode = prevMode;
                isHandled = true;
            }
            return isHandled;
        }

        /// <summary>
        /// Assumes a highlighted child and has no null check; it moves that child's chosen corner
        /// by the given offsets.
        /// </summary>
        internal void OffsetHighlight (double xOffset, double yOffset)
        {
            var corner = highlightChild.WhichCorner;
            highlightChild.MoveItTo(highlightChild.GetCornerX(corner) + xOffset, highlightChild.GetCornerY(corner) + yOffset, corner);
            Update();
            Changed = true;
        }

        /// <summary>
        /// If the nearest grip lies on the highlighted child itself, it becomes the child's own
        /// connect corner. If the grip lies on another object, the child has no reference yet and
        /// TestConnect passes, it becomes the reference corner. A drop on another object that fails
        /// those checks beeps, and a drop far from every grip does nothing.
        /// </summary>
        internal void UpdateMyConnect (Point endPoint)
        {
            MathDispObj childObj;
            DispBoxCorner corner;
            //Find closest object to endPoint
            if (NearGrip (endPoint.X, endPoint.Y, out childObj, out corner)) {
                if (childObj == HighlightChild) {
                    // On parameters, middleLeft and middleTop are replaced by their SwapConnect
                    // counterparts.
                    if (corner == DispBoxCorner.middleLeft || corner == DispBoxCorner.middleTop) {
                        if (HighlightChild is ParamDispObj) {
                            corner = SwapConnect(corner);
                        }
                    }
                    HighlightChild.MyOffsetCorner = corner;
                    HighlightChild.UpdateOffsets();
                    Update();
                    Changed = true;
                } else if (HighlightChild.OffsetObj == null && HighlightChild.TestConnect(childObj)) {
                    if (corner == DispBoxCorner.middleLeft || corner == DispBoxCorner.middleTop) {
                        if (childObj is ParamDispObj) {
                            corner = SwapConnect(corner);
                        }
                    }
                    HighlightChild.RefOffsetCorner = corner;
                    HighlightChild.OffsetObj = childObj;
                    HighlightChild.UpdateOffsets();
                    Update();
                    Changed = true;
                } else {
                    UICommon.WarningBeep();
                }
            }
        }

        /// <summary>
        /// A drop on a valid grip of another object reattaches the reference there, and an invalid
        /// grip beeps. A drop away from all grips detaches the child and zeroes its offsets. A
        /// mirror group beeps instead, so it is never detached.
        /// </summary>
        internal void UpdateRefConnect (Point endPoint)
        {
            MathDispObj childObj;
            DispBoxCorner corner;
            //Find closest object to endPoint
            if (NearGrip(endPoint.X, endPoint.Y, out childObj, out corner)) {
                if (childObj != HighlightChild && HighlightChild.TestConnect(childObj)) {
                    if (corner == DispBoxCorner.middleLeft || corner == DispBoxCorner.middleTop) {
                        if (childObj is ParamDispObj) {
                            corner = SwapConnect(corner);
                        }
                    }
                    HighlightChild.OffsetObj = childObj;
                    HighlightChild.RefOffsetCorner = corner;
                    HighlightChild.UpdateOffsets();
                    Update();
                    Changed = true;
                } else {
                    UICommon.WarningBeep();
                }
            } else if (HighlightChild is MathGroupObj && ((MathGroupObj) HighlightChild).GroupType == MathGroupType.mirror) {
                UICommon.WarningBeep();
            } else {
                HighlightChild.OffsetObj = null;
                HighlightChild.XOffset = 0.0;
                HighlightChild.YOffset = 0.0;
                Update();
                Changed = true;
            }
        }

        /// <summary>
        /// middleLeft and middleRight map to each other, as do middleTop and centerTop; any other
        /// corner throws.
        /// </summary>
        private DispBoxCorner SwapConnect (DispBoxCorner corner)
        {
            switch (corner) {
                case DispBoxCorner.middleLeft:
                    return DispBoxCorner.middleRight;
                case DispBoxCorner.middleTop:
                    return DispBoxCorner.centerTop;
                case DispBoxCorner.middleRight:
                    return DispBoxCorner.middleLeft;
                case DispBoxCorner.centerTop:
                    return DispBoxCorner.middleTop;
                default:
                    throw new ApplicationException("Invalid corner");
            }
        }

        // does (x,y) position in parent object's coord's match a connection point for any object in the group
        // expects this position in display connections coords so its adjusted by the group offset, too
        private bool NearGrip(double x, double y, out MathDispObj childObj, out DispBoxCorner corner)
        {
            // Only grips closer than 2.0 are accepted, so the 1000.0 start value only has to
            // exceed that.
            var shortestDistance = 1000.0;
            var groupOffset = GetGroupOffset();
            x -= groupOffset.X;
            y -= groupOffset.Y;
            childObj = null;
            corner = DispBoxCorner.bottomLeft;
            foreach (var item in highlightGroup) {
                double distance;
                // Walks every corner enum value from bottomLeft to topRight. Example: a corner at
                // (5, 5) and a point at (6, 6) give about 1.41, which is a hit.
                for (var testCorner = DispBoxCorner.bottomLeft; testCorner <= DispBoxCorner.topRight; testCorner++) {
                    distance = Math.Sqrt(Math.Pow(x - item.GetCornerX(testCorner), 2) +
                        Math.Pow(y - item.GetCornerY(testCorner), 2));
                    if (distance < shortestDistance) {
                        childObj = item;
                        corner = testCorner;
                        shortestDistance = distance;
                    }
                }
            }
            return shortestDistance < 2.0;
        }

        /// <summary>
        /// A lighter refresh than UpdateAfterChange: it regenerates only when the mirror group was
        /// rebuilt, then resizes, redraws, invalidates adorners and rebuilds the properties panel.
        /// </summary>
        private void Update()
        {
            if (UpdateMirrorGroup()) {
                Generate(EditedObject);
            }
            EditedObject.CalculateSize();
            VisualObject.Update();
            UpdateAdorners(EditedObject);
            PropertiesObject = BuildPropertyObject(HighlightChild);
        }

        public virtual void UpdateAdorners(PaintObj displayObj)
        {
            foreach (var adorner in displayObj.GetAdorners()) {
                adorner.InvalidateVisual();
            }
        }

        /// <summary>
        /// Centerlines are recalculated first so the regenerated object uses them; the final
        /// UpdateAfterChange regenerates and rebuilds once more.
        /// </summary>
        internal void UpdateAfterDrag()
        {
            editedObject.Group.UpdateCenterLines();
            EditorTree.UpdateCenterLines();
            Generate(EditedObject);
            UpdateAdorners(EditedObject);
            editedObject.BuildREVisual();
            editedObject.ConnectREVisuals();
            SetupDisplayMode();
            UpdateAfterChange();
            Changed = true;
        }

        /// <summary>
        /// Only when both a list group and a mirror group exist is the mirror rebuilt from a copy
        /// of the list group. The copy has its form colours cleared and its parameter renamed to
        /// "..." with index 3. Single() throws unless the copied group has exactly one parameter.
        /// It returns whether the mirror was rebuilt.
        /// </summary>
        private bool UpdateMirrorGroup()
        {
            var listGroup = EditedObject.Group.GetListGroup(MathGroupType.list);
            if (listGroup != null) {
                var mirrorGroup = EditedObject.Group.GetListGroup(MathGroupType.mirror);
                if (mirrorGroup != null) {
                    var newGroup = new MathGroupObj(listGroup);
                    var param = newGroup.Parameters.Single();
                    newGroup.ClearColor(ColorLocation.form);
                    foreach (var child in newGroup) {
                        child.ClearColor(ColorLocation.form);
                    }
                    param.MExpr.MathExpr.Rename(NameList.RegisterName("...", param.MExpr.MathExpr.MemberNamespace));
                    param.ParamIndex = 3;
                    mirrorGroup.UpdateFrom(newGroup);
                    return true;
                }
            }
            return false;
        }

        internal void SelectedItemChanged(PaintObj displayObject)
        {
            var child = displayObject as MathDispObj;
            HighlightChild = (child != null) ? child : null;
        }

        internal MathDispObj SelectedChild(Point position)
        {
            return highlightGroup.SelectedChild(position);
        }
        #endregion

        #region DragDrop
        /// <summary>
        /// In view or connects mode, a drag starts on one of the highlighted child's connect boxes
        /// or on that child itself. Line mode always starts a drag; any other mode never does.
        /// </summary>
        internal override DragType CanDrag(ClickInfo info)
        {
            var exprPosition = info.ScrolledPosition;
            if (Mode == EditGraphicMode.eg_View || Mode == EditGraphicMode.eg_Connects) {
                ConnectType whichConnect;
                if (InConnectBox(exprPosition, out whichConnect)) {
                    return DragType.localDrag;
                }

                var childExprObj = highlightGroup.SelectedChild(exprPosition);
                return (childExprObj != null && HighlightChild == childExprObj) ? DragType.localDrag : DragType.none;
            }
            return (Mode == EditGraphicMode.eg_Line) ? DragType.localDrag : DragType.none;
        }

        /// <summary>
        /// Converts the point into the highlighted group's space. It then tests a 0.8 box around
        /// the child's own connect corner, and after that the reference point, which is that corner
        /// minus the child's offsets. Example: corner (4, 3) with offsets (1, 0.5) puts the
        /// reference box at (3, 2.5). Where the boxes overlap, MyConnect wins.
        /// </summary>
        internal bool InConnectBox(Point location, out ConnectType whichConnect)
        {
            var groupOffset = GetGroupOffset();
            location.X -= groupOffset.X;
            location.Y -= groupOffset.Y;
            var child = HighlightChild;
            whichConnect = ConnectType.MyConnect;
            if (child == null)
                return false;
            const double range = .8;
            var connectX = child.GetCornerX(child.MyOffsetCorner);
            var connectY = child.GetCornerY(child.MyOffsetCorner);
            if (InRange(location.X, location.Y, connectX, connectY, range)) {
                whichConnect = ConnectType.MyConnect;
            } else if (InRange(location.X, location.Y, connectX - child.XOffset, connectY - child.YOffset, range)) {
                whichConnect = ConnectType.RefConnect;
            } else {
                return false;
            }
            return true;
        }

        private bool InRange(double x, double y, double centerX, double centerY, double range)
        {
            // Inclusive square test: edges at exactly ±range still count.
            return (centerX - range <= x && x <= centerX + range && centerY - range <= y && y <= centerY + range);
        }

        internal Point GetGroupOffset()
        {
            var gOffset = new Point();
            // Accumulates the highlighted group's position within the top-level group through the
            // ref parameter.
            editedObject.Group.GetLocation(highlightGroup, ref gOffset);
            return gOffset;
        }
        #endregion

        #region Command Execution

        internal override CommandBindingCollection SetupCommands()
        {
            var handlers = base.SetupCommands();
            handlers.Add(new CommandBinding (CommandList.PasteCommand, ExecutePaste, CanExecutePaste));
            handlers.Add(new CommandBinding (CommandList.DeleteCommand, ExecuteDelete, CanExecuteDelete));
            handlers.Add(new CommandBinding (CommandList.AddParameterCommand, ExecuteAddParameter, CanExecuteAddParameter));
            handlers.Add(new CommandBinding (CommandList.AddParamCopyCommand, ExecuteAddParamCopy, CanExecuteAddParamCopy));
            handlers.Add(new CommandBinding (CommandList.AddSymbolCommand, ExecuteAddSymbol, CanExecuteAddSymbol));
            handlers.Add(new CommandBinding (CommandList.AddLineCommand, ExecuteAddLine, CanExecuteAddLine));
            handlers.Add(new CommandBinding (CommandList.AddGroupCommand, ExecuteAddGroup, CanExecuteAddGroup));
            handlers.Add(new CommandBinding (CommandList.EditSymbolCommand, ExecuteEditSymbol));
            handlers.Add(new CommandBinding (CommandList.EditScalingCommand, ExecuteEditScaling));
            handlers.Add(new CommandBinding (CommandList.SetScalingDirection, ExecuteSetScalingDirection));
            handlers.Add(new CommandBinding (CommandList.AddScalingCommand, ExecuteAddScaling, CanExecuteAddScaling));
            handlers.Add(new CommandBinding (CommandList.AddParameterToScalingCommand, ExecuteAddToScaling));
            handlers.Add(new CommandBinding (CommandList.ExitScalingCommand, ExecuteExitScaling));
            handlers.Add(new CommandBinding (CommandList.ViewModeCommand, ExecuteViewMode));
            return handlers;
        }

        #region Delete
        /// <summary>
        /// When a special tree text node is selected, only Scaling and ScalesTo nodes can be
        /// deleted. Otherwise deletion is enabled whenever a display object is highlighted; with
        /// neither, the event is left unhandled.
        /// </summary>
        internal void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            var item = EditorTree.Selected as REDisplayTextContent;
            if (item != null) {
                switch (item.NodeType) {
                    case RESpecialNodeType.Scaling:
                        e.CanExecute = true;
                        break;
                    case RESpecialNodeType.ScalesTo:
                        e.CanExecute = true;
                        break;
                }
                e.Handled = true;
            } else if (HighlightChild != null) {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// A Scaling node clears the symbol's whole scaling list, while a ScalesTo node removes one
        /// entry. For display objects, a non-copy parameter can be removed only if it is the last
        /// one, and list, mirror or parameter-holding groups are refused. After deletion the item
        /// now at the deleted index is selected. If there is none, the group is selected, or
        /// nothing when it is the top-level group.
        /// </summary>
        internal void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            var reContent = EditorTree.Selected as REDisplayTextContent;
            if (reContent != null) {
                if (reContent.NodeType == RESpecialNodeType.Scaling) {
                    var symbol = (SymObj) ((RETreeItemContent) reContent.ParentContent).DisplayObject;
                    symbol.ScalesTo.Clear();
                    EditorTree.DeleteSelected();
                    HighlightChild = symbol;
                    EditorTree.SetSelected(symbol);
                    Changed = true;
                } else if (reContent.NodeType == RESpecialNodeType.ScalesTo) {
                    var reScalesTo = (REScalesToContent) reContent;
                    var symTreeItem = (RETreeItemContent) reContent.ParentContent;
                    var symbol = (SymObj) ((RETreeItemContent) symTreeItem.ParentContent).DisplayObject;
                    symbol.ScalesTo.Remove(reScalesTo.ScalesTo);
                    EditorTree.DeleteSelected();
                    symTreeItem.IsSelected = true;
                    Changed = true;
                }
            } else if (HighlightChild != null) {
                var param = HighlightChild as ParamDispObj;
                //catch some potential verification errors made clearer
                if (param != null && !param.IsCopy) {
                    // Example: with non-copy parameters indexed 1 to 3, only the parameter with
                    // index 3 can be deleted.
                    if (param.ParamIndex != editedObject.Parameters.Count(p => !p.IsCopy)) {
                        MessageBox.Show("Can't delete parameter - only the last parameter in the rendering can be deleted", 
                            "Object Editor Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                var group = HighlightChild as MathGroupObj;
                if (group != null) {
                    if (group.GroupType != MathGroupType.normal) {
                        MessageBox.Show("Can't delete the list groups - these groups are required for rendering list objects (Type :: type[] -> type)", 
                            "Object Editor Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    if (group.Parameters.Count() > 0) {
                        MessageBox.Show("Can't delete a group that contains parameters - the number of parameters is set when the object is defined", 
                            "Object Editor Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                //The new highlighted object must be the object after the deletion (based on this item's position)
                //If none, it's the parent.
                var oldSelected = HighlightChild;
                var deletedIndex = highlightGroup.DeleteChild(HighlightChild);
                MathDispObj newSelected = highlightGroup;
                if (highlightGroup == editedObject.Group) { //don't select the invisible group
                    newSelected = null;
                }
                if (deletedIndex >= 0) {
                    newSelected = highlightGroup[deletedIndex];
                }
                EditorTree.DeleteSelected();
                EditorTree.UpdateCenterLines();
                EditorTree.UpdateAfterDelete(oldSelected);
                UpdateAfterChange();
                HighlightChild = newSelected;
                EditorTree.SetSelected(newSelected);
            }
        }
        #endregion

        #region Paste
        internal void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
        }

        internal void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion

        #region Add

        /// <summary>
        /// Leaves CanExecute false once the non-copy parameter count reaches maxParamCount.
        /// </summary>
        private void CanExecuteAddParameter(object sender, CanExecuteRoutedEventArgs e)
        {
            if (editedObject.Parameters.Count (p => !p.IsCopy) < maxParamCount) {
                e.CanExecute = true;
            }
            e.Handled = true;
        }
        
        private void CanExecuteAddParamCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            // if we can create a parameter we should be able to copy one
            e.CanExecute = true;
            e.Handled = true;
        }
        
        private void CanExecuteAddSymbol(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsHighlightMirrorGroup();
            e.Handled = true;
        }

        private void CanExecuteAddLine(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsHighlightMirrorGroup();
            e.Handled = true;
        }

        private void CanExecuteAddGroup(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsHighlightMirrorGroup();
            e.Handled = true;
        }

        private void CanExecuteAddScaling(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Mode != EditGraphicMode.eg_Scales;
            e.Handled = true;
        }

        private void ExecuteAddParameter(object sender, ExecutedRoutedEventArgs e)
        {
            // Names follow the number of existing non-copy parameters: none gives "a" with index
            // 1, two give "c" with index 3; names are registered in the "Local" namespace.
            var paramCount = editedObject.Parameters.Count(p => !p.IsCopy);
            var paramCode = 97; // ascii value of 'a'
            paramCode += paramCount; // increment as needed
            ParamDispObj newParam = new ParamDispObj(new MathOnlyObj(NameList.RegisterName("" + (char) paramCode, "Local")), paramCount + 1)
            {
                OffsetObj = null,
                IsCopy = false
            };
            AddParameter (newParam);
        }

        /// <summary>
        /// A highlighted group receives the parameter; otherwise it goes into the current highlight
        /// group.
        /// </summary>
        private void AddParameter (ParamDispObj newParam)
        {
            var targetGroup = highlightGroup;
            var highlightGroupObj = HighlightChild as MathGroupObj;
            if (highlightGroupObj != null) {
                targetGroup = highlightGroupObj;
            }
            targetGroup.AddChild(newParam);
            targetGroup.InitConnects();
            EditorTree.Add(newParam);
            UpdateAfterChange();
            HighlightChild = newParam;
            EditorTree.SetSelected(newParam);
            SetupDisplayMode();
        }

        private void ExecuteAddParamCopy(object sender, ExecutedRoutedEventArgs e)
        {
            var param = highlightChild as ParamDispObj;
            if (param != null) {
                // add a copy after the end of the rendering (parameters may be defined in generators to refer to subpart of rendering
                // these renderings must be added in the order they're defined)
                ParamDispObj newParam = new ParamDispObj(param)
                                            {
                                                OffsetObj = null,
                                                IsCopy = true,
                                            };
                AddParameter(newParam);
            }
        }
        
        /// <summary>
        /// Opens the symbol editor, and on OK adds the resulting symbol to the nearest group at or
        /// above the highlight.
        /// </summary>
        private void ExecuteAddSymbol(object sender, ExecutedRoutedEventArgs e)
        {
            var seContent = new SymbolEditorContent(notation, DataProvider);
            var editor = new SymbolEditor(seContent);
            var ok = editor.ShowDialog();
            if (ok == true) {
                var parentGroup = GetParentGroup(highlightChild);
                var symStr = new SymStrObj(seContent.GetRenderingExpr(), DataProvider.GetClassConverter(notation.NameID), parentGroup);
                AddChild(symStr);
                UpdateAfterChange();
            }
        }

        /// <summary>
        /// prevMode is saved after any switch to view mode, so leaving line mode returns to view or
        /// connects rather than scales or centerline.
        /// </summary>
        private void ExecuteAddLine(object sender, ExecutedRoutedEventArgs e)
        {
            //if mode isn't view, it won't handle the line drawing right, so make it so
            if (Mode == EditGraphicMode.eg_Scales || Mode == EditGraphicMode.eg_CenterLine) {
                Mode = EditGraphicMode.eg_View;
            }
            prevMode = Mode;
            Mode = EditGraphicMode.eg_Line;
            Changed = true;
        }

        private void ExecuteAddGroup(object sender, ExecutedRoutedEventArgs e)
        {
            var newGroup = new MathGroupObj();
            AddChild(newGroup);
        }

        private void ExecuteEditSymbol(object sender, ExecutedRoutedEventArgs e)
        {
            EditSymbol();
        }

        private void ExecuteEditScaling(object sender, ExecutedRoutedEventArgs e)
        {
            var scalingEditor = new ScalingEditor();
            if (scalingEditor.ShowDialog() == true) {
                Changed = true;
            }
        }

        /// <summary>
        /// When the editor itself raised the command, the target node comes from the tree
        /// selection. Otherwise it comes from the clicked element's view model, and a ScalesTo node
        /// stands for its parent. The symbol's direction flips between vertical and horizontal; any
        /// other direction is left as it is. The tree, properties and overlays are then refreshed.
        /// </summary>
        private void ExecuteSetScalingDirection(object sender, ExecutedRoutedEventArgs e)
        {
            REDisplayTextContent item;
            if (e.Source is RenderingEditor) {
                var scalingNode = EditorTree.Selected as REScalesToContent;
                item = (scalingNode != null) ? (REDisplayTextContent) scalingNode.ParentContent : EditorTree.Selected as REDisplayTextContent;
            } else {
                var element = e.OriginalSource as FrameworkElement;
                var viewModel = element.DataContext as RETreeItemViewModel;
                var scalingNode = viewModel.Content as REScalesToContent;
                if (scalingNode != null) {
                    item = (REDisplayTextContent) scalingNode.ParentContent;
                } else {
                    var textContent = viewModel.Content as REDisplayTextContent;
                    if (textContent != null) {
                        item = textContent;
                    } else {
                        return;
                    }
                }
            }
            var symbol = ((REDisplayItemContent) item.ParentContent).DisplayObject as SymObj;
            if (symbol.ScalesTo.Direction == HorVerType.hv_ver) {
                symbol.ScalesTo.Direction = HorVerType.hv_hor;
            } else if (symbol.ScalesTo.Direction == HorVerType.hv_hor) {
                symbol.ScalesTo.Direction = HorVerType.hv_ver;
            }
            EditorTree.SetSelected(item);
            item.UpdateData();
            PropertiesObject = BuildPropertyObject(highlightChild);
            SetupDisplayMode();
            Changed = true;
        }

        /// <summary>
        /// The symbol comes from the canvas right-click or, failing that, from the tree's
        /// right-clicked node. If it already has a scaling node, that node is selected and scales
        /// mode entered; otherwise a scaling node is added.
        /// </summary>
        private void ExecuteAddScaling(object sender, ExecutedRoutedEventArgs e)
        {
            SymObj symbol = null;
            var refObject = rightClickObject as SymObj;
            if (refObject != null) {
                symbol = refObject;
            } else if (EditorTree.RightClicked.DisplayObject is SymObj ) {
                symbol = (SymObj) EditorTree.RightClicked.DisplayObject;
            }
            if (symbol != null) {
                if (EditorTree.HasScalingNode(symbol)) {
                    var scalingNode = EditorTree.GetScalingNode(symbol);
                    EditorTree.SetSelected(scalingNode);
                    Mode = EditGraphicMode.eg_Scales;
                } else {
                    EditorTree.AddScaling(symbol);
                    PropertiesObject = BuildPropertyObject(highlightChild);
                    SetupDisplayMode();
                    Changed = true;
                }
            }
        }

        /// <summary>
        /// Reads the add/remove flag from whichever context menu matches the right-clicked object's
        /// type.
        /// </summary>
        private void ExecuteAddToScaling(object sender, ExecutedRoutedEventArgs e)
        {
            // Add or remove and AddRemove operations in the right click menus
            // The only way to consistently be up to date with context menu selections...
            var shouldAdd = RenderingEditorScaleParameterContextMenu.AddRemove;
            if (rightClickObject is MathGroupObj) {
                shouldAdd = RenderingEditorGroupScalingContextMenu.AddRemove;
            }

            if (shouldAdd) {
                AddToScaling(rightClickObject);
            } else {
                RemoveFromScaling(rightClickObject);
            }
        }

        /// <summary>
        /// Only parameters and groups can be added, and the highlighted child must be a symbol or
        /// the cast throws. The new entry takes the symbol's direction, with none mapped to
        /// horizontal. A child node is added to the selected tree item, which is expanded.
        /// </summary>
        private void AddToScaling (MathDispObj scalesToObject)
        {
            if (scalesToObject is ParamDispObj || scalesToObject is MathGroupObj) {
                var target = (SymObj) HighlightChild;
                var item = EditorTree.Selected as REDisplayTextContent;
                var scale = new SymScaleObj(scalesToObject, target.ScalesTo.Direction)
                            {
                                Dir = target.ScalesTo.Direction,
                            };
                if (scale.Dir == HorVerType.hv_none) {
                    scale.Dir = HorVerType.hv_hor;
                }
                target.ScalesTo.Add (scale);
                item.Add(new REScalesToContent(scale, item));
                item.IsExpanded = true;
                item.ViewModel.OnPropertyChanged("IsExpanded");
                PropertiesObject = BuildPropertyObject(highlightChild);
                SetupDisplayMode();
                item.UpdateData();
                Changed = true;
            }
        }

        /// <summary>
        /// Removes the object from the highlighted symbol's scaling list and removes the matching
        /// child from the selected tree node.
        /// </summary>
        private void RemoveFromScaling (MathDispObj scalesToObject)
        {
            if (scalesToObject != null) {
                var target = (SymObj) HighlightChild;
                var item = EditorTree.Selected as REDisplayTextContent;
                var scaler = target.ScalesTo.Remove(scalesToObject);
                item.Remove(scaler);
                PropertiesObject = BuildPropertyObject(highlightChild);
                SetupDisplayMode();
                item.UpdateData();
                Changed = true;
            }
        }

        /// <summary>
        /// The button text always toggles. In scales or centerline mode the mode is left unchanged;
        /// otherwise connects and view swap to match the new setting.
        /// </summary>
        private void ExecuteViewMode(object sender, ExecutedRoutedEventArgs e)
        {
            showConnects = !showConnects;
            ShowHideButtonText = showConnects ? "Hide connections" : "Show connections";
            ViewModel.OnPropertyChanged("ShowHideButtonText");
            if (Mode == EditGraphicMode.eg_Scales || Mode == EditGraphicMode.eg_CenterLine) {
                return;
            }
            if (Mode == EditGraphicMode.eg_Connects && !showConnects) {
                Mode = EditGraphicMode.eg_View;
            } else if (Mode == EditGraphicMode.eg_View && showConnects) {
                Mode = EditGraphicMode.eg_Connects;
            }
        }
        
        private void ExecuteExitScaling(object sender, ExecutedRoutedEventArgs e)
        {
            // Only reselects the highlighted child in the tree; no mode is set here.
            EditorTree.SetSelected (highlightChild);
        }


        #endregion
        #endregion

        #region Input2
        /// <summary>
        /// A right-click on the canvas hit-tests the object under the mouse and builds its menu. On
        /// another part of the display it shows the canvas menu, or none in scales mode. On the
        /// tree it clears the canvas hit.
        /// </summary>
        internal void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is RenderingEditorDisplay) {
                var rClickedRC = e.OriginalSource as RenderingCanvas;
                if (rClickedRC != null) {
                    var mousePos = e.GetPosition(rClickedRC);
                    var exprPosition = rClickedRC.PositionInExpression(mousePos);
                    rightClickObject = highlightGroup.SelectedChild(exprPosition);
                    SetupContextMenus (rightClickObject);
                } else {
                    ViewModel.CurrentMenu = (Mode == EditGraphicMode.eg_Scales) ? null : RenderingEditorCanvasContextMenu.Menu;
                }
            } else if (e.Source is RenderingEditorTreeView) {
                rightClickObject = null;
            }
        }

        internal void SetupContextMenus (MathDispObj rightClickObject)
        {
            if (Mode == EditGraphicMode.eg_Scales) {
                SetupScalesContextMenus(rightClickObject);
            } else {
                SetupNormalContextMenus(rightClickObject);
            }
        }

        // Set up the scaling-mode context menus
        private void SetupScalesContextMenus(MathDispObj rightClickObject)
        {
            // Symbols and lines get the scaling-symbol menu only when they are the highlighted
            // child; otherwise the current menu is left as it was.
            var symStr = rightClickObject as SymStrObj;
            if (symStr != null) {
                if (rightClickObject == highlightChild) {
                    ViewModel.CurrentMenu = (rightClickObject == HighlightChild) ? RenderingEditorScalingSymbolContextMenu.Menu : null;
                    RenderingEditorScalingSymbolContextMenu.Update(symStr.ScalesTo.Direction);
                }
            } else {
                var symLine = rightClickObject as SymLineObj;
                if (symLine != null) {
                    if (rightClickObject == highlightChild) {
                        ViewModel.CurrentMenu = (rightClickObject == HighlightChild) ? RenderingEditorScalingSymbolContextMenu.Menu : null;
                        RenderingEditorScalingSymbolContextMenu.Update(symLine.ScalesTo.Direction);
                    }
                } else if (rightClickObject is ParamDispObj) {
                    // The add/remove state is true when the parameter is not yet in the
                    // highlighted symbol's scaling list; that symbol must be a SymObj or the cast
                    // throws.
                    ViewModel.CurrentMenu = RenderingEditorScaleParameterContextMenu.Menu;
                    var target = (SymObj) HighlightChild;
                    RenderingEditorScaleParameterContextMenu.Update (!target.ScalesTo.Contains(rightClickObject), target.ScalesTo.Direction);
                } else if (rightClickObject is MathGroupObj) {
                    ViewModel.CurrentMenu = RenderingEditorGroupScalingContextMenu.Menu;
                    var target = (SymObj) HighlightChild;
                    RenderingEditorGroupScalingContextMenu.Update (!target.ScalesTo.Contains(rightClickObject), target.ScalesTo.Direction);
                } else {
                    ViewModel.CurrentMenu = null;
                }
            }
        }

        // Set up the non-scaling-mode context menus
        private void SetupNormalContextMenus(MathDispObj rightClickObject)
        {
            // Outside scales mode the menu follows the clicked object's type. Parameters use a
            // separate menu for copies, groups get no menu, and an empty spot gets the canvas
            // menu.
            var symStr = rightClickObject as SymStrObj;
            if (symStr != null) {
                ViewModel.CurrentMenu = RenderingEditorSymbolContextMenu.Menu;
                RenderingEditorSymbolContextMenu.Update (EditorTree.HasScalingNode(symStr));
                return;
            }
            var symLine = rightClickObject as SymLineObj;
            if (symLine != null) {
                ViewModel.CurrentMenu = RenderingEditorLineContextMenu.Menu;
                RenderingEditorLineContextMenu.Update (EditorTree.HasScalingNode(symLine));
                return;
            }
            var param = rightClickObject as ParamDispObj;
            if (param != null) {
                ViewModel.CurrentMenu = param.IsCopy ? RenderingEditorParameterCopyContextMenu.Menu : RenderingEditorParameterContextMenu.Menu;
                return;
            }
            if (rightClickObject is MathGroupObj) {
                ViewModel.CurrentMenu = null;
                return;
            }
            ViewModel.CurrentMenu = RenderingEditorCanvasContextMenu.Menu;
        }

        internal void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) {
                LeftMouseDown(e);
            } else if (e.ChangedButton == MouseButton.Right && Mode != EditGraphicMode.eg_Scales) {
                LeftMouseDown(e);
            }
        }

        private void LeftMouseDown(MouseButtonEventArgs e)
        {
            var canvas = e.OriginalSource as RenderingCanvas;
            if (canvas != null) {
                MouseDownOnCanvas(e, canvas);
            } else {
                // A click off the canvas clears the selection and leaves centerline or scales
                // mode.
                HighlightChild = null;
                EditorTree.SetSelected(null);
                if (Mode == EditGraphicMode.eg_CenterLine || Mode == EditGraphicMode.eg_Scales) {
                    SetNormalMode();
                }
            }
            e.Handled = true;
        }

        private void MouseDownOnCanvas (MouseButtonEventArgs e, RenderingCanvas canvas)
        {
            if (!canvas.IsFocused) {
                canvas.Focus();
            }
            // In scales mode a click on a parameter or group toggles its membership in the
            // highlighted symbol's scaling list. A click on a symbol flips that clicked symbol's
            // direction between vertical and horizontal.
            if (Mode == EditGraphicMode.eg_Scales) {
                var mousePos = e.GetPosition(canvas);
                var exprPosition = canvas.PositionInExpression(mousePos);
                var childObject = highlightGroup.SelectedChild(exprPosition);
                if (childObject is ParamDispObj) {
                    var SymObj = highlightChild as SymObj;
                    if (SymObj != null && SymObj.ScalesTo != null) {
                        if (SymObj.ScalesTo.Contains (childObject)) {
                            RemoveFromScaling (childObject);
                        } else {
                            AddToScaling(childObject);
                        }
                    }
                } else if (childObject is MathGroupObj) {
                    var SymObj = highlightChild as SymObj;
                    if (SymObj != null && SymObj.ScalesTo != null) {
                        if (SymObj.ScalesTo.Contains (childObject)) {
                            RemoveFromScaling (childObject);
                        } else {
                            AddToScaling(childObject);
                        }
                    }
                } else {
                    var SymObj = childObject as SymObj;
                    if (SymObj != null) {
                        if (SymObj.ScalesTo.Direction == HorVerType.hv_ver) {
                            SymObj.ScalesTo.Direction = HorVerType.hv_hor;
                        } else if (SymObj.ScalesTo.Direction == HorVerType.hv_hor) {
                            SymObj.ScalesTo.Direction = HorVerType.hv_ver;
                        }
                        PropertiesObject = BuildPropertyObject(highlightChild);
                        SetupDisplayMode();
                        (EditorTree.Selected as REDisplayTextContent).UpdateData();
                        PropertiesObject = BuildPropertyObject(highlightChild);
                        SetupDisplayMode();
                        Changed = true;
                    }
                }
            } else {
                // Outside scales mode a double click goes to MouseDoubleClick. A single click
                // selects the hit object only when it differs from the current one, so clicking
                // empty space keeps the selection.
                if (e.ClickCount == 2) {
                    var clickPos = e.GetPosition(canvas);
                    var exprPosition = canvas.PositionInExpression(clickPos);
                    MouseDoubleClick (exprPosition);
                    return;
                }
                if (!e.Handled) {
                    var mousePos = e.GetPosition(canvas);
                    var exprPosition = canvas.PositionInExpression(mousePos);
                    var newHighlightChild = highlightGroup.SelectedChild(exprPosition);
                    if (newHighlightChild != HighlightChild && newHighlightChild != null) {
                        HighlightChild = newHighlightChild;
                        EditorTree.SetSelected(highlightChild);
                    }
                }
            }
        }

        /// <summary>
        /// Hit-tests with ChildAt, then with SelectedChild, and a hit group resolves to its first
        /// child. Double-clicking the already highlighted object opens the symbol editor, which
        /// acts only on symbols. Otherwise the object becomes the highlight.
        /// </summary>
        public void MouseDoubleClick (Point exprPosition)
        {
            var highlightObj = EditedObject.Group.ChildAt(exprPosition);
            if (highlightObj == null) {
                highlightObj = EditedObject.Group.SelectedChild(exprPosition);
                var childGroup = highlightObj as MathGroupObj;
                if (childGroup != null && childGroup.Count > 0) {
                    highlightObj = childGroup[0];
                }
            }
            if (highlightObj == HighlightChild) {
                if (Mode == EditGraphicMode.eg_Scales || Mode == EditGraphicMode.eg_CenterLine) {
                    EditorTree.SetSelected(highlightObj);
                }
                EditSymbol();
            } else {
                HighlightChild = highlightObj;
                EditorTree.SetSelected(highlightChild);
            }
        }

        /// <summary>
        /// Without modifiers, arrows move by 1.0 and Escape leaves line drawing; with Ctrl, arrows
        /// move by 0.1. Other modifier combinations are ignored.
        /// </summary>
        internal void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyboardDevice.Modifiers) {
                case ModifierKeys.None:
                    switch (e.Key) {
                        case Key.Escape:
                            e.Handled = EscapeKey();
                            break;
                        case Key.Up:
                            e.Handled = MoveHighlight(0.0, -largeMove);
                            break;
                        case Key.Down:
                            e.Handled = MoveHighlight(0.0, largeMove);
                            break;
                        case Key.Right:
                            e.Handled = MoveHighlight(largeMove, 0.0);
                            break;
                        case Key.Left:
                            e.Handled = MoveHighlight(-largeMove, 0.0);
                            break;
                    }
                    break;
                case ModifierKeys.Control:
                    switch (e.Key) {
                        case Key.Up:
                            e.Handled = MoveHighlight(0.0, -smallMove);
                            break;
                        case Key.Down:
                            e.Handled = MoveHighlight(0.0, smallMove);
                            break;
                        case Key.Right:
                            e.Handled = MoveHighlight(smallMove, 0.0);
                            break;
                        case Key.Left:
                            e.Handled = MoveHighlight(-smallMove, 0.0);
                            break;
                    }
                    break;
            }
        }
        #endregion
    }
}
