/*
 * Holds the editing state and logic for a rendering editor, where the user arranges the display
 * parts of one MathObj: parameters, symbols, lines and groups. The highlighted child and the
 * highlighted group decide the colors, the properties panel and the adorner overlay; the Mode
 * setter, the HighlightChild setter and UpdateGroup all end up in SetupDisplayMode, which rebuilds
 * that overlay. Mouse, keyboard and command handlers change offsets, connections, children or
 * scaling entries, then call Update for a light refresh or UpdateAfterChange for a full rebuild,
 * and set Changed. When both a list group and a mirror group exist, the list group is copied into
 * the mirror after edits. The editor tree is kept in step by matching calls to its Add,
 * DeleteSelected and SetSelected next to each change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
   /// <summary>
   /// Content object for one rendering. It is built from a name id, a generator expression, a cap
   /// on non-copy parameters and a parent content whose NotationID chooses the notation.
   /// </summary>
   public class RenderingEditorContent : ContentBase
   {
      /// <summary>
      /// Also the rounding step passed to RoundOffsets after every arrow-key move, whether the move
      /// was large or small.
      /// </summary>
      private const double smallMove = 0.1; // Control Arrow key = small move
      private const double largeMove = 1.0; // Arrow keypress = larger move
      /// <summary>
      /// Cap on parameters that are not copies. CanExecuteAddParameter disables adding once the
      /// count of non-copy parameters reaches it.
      /// </summary>
      private readonly int maxParamCount;
      /// <summary>
      /// Child under the cursor at the last right-click on the canvas. It is reset to null after a
      /// right-click in the tree, and the scaling commands act on it.
      /// </summary>
      private MathDispObj rightClickObject;
      /// <summary>
      /// Built from the parent's NotationID. It is given to the symbol editor, and its NameID picks
      /// the class converter for symbol updates.
      /// </summary>
      private readonly MathOnlyObj notation;

      /// <summary>
      /// The constructor assigns this field directly, before ViewModel is created; the property
      /// setter would raise a notification through ViewModel.
      /// </summary>
      private MathObj editedObject;
      public MathObj EditedObject
      {
         get => editedObject;
         set { editedObject = value; ViewModel.OnPropertyChanged(nameof(EditedObject)); }
      }

      public FontFamily HighlightedObjectFont { get; set; }

      /// <summary>
      /// Root visual of the edited object. UpdateAfterChange reads it again after BuildREVisual,
      /// and Update calls Update on it to redraw.
      /// </summary>
      private REVisualBase visualObject;
      public REVisualBase VisualObject
      {
         get => visualObject;
         set { visualObject = value; ViewModel.OnPropertyChanged(nameof(VisualObject)); }
      }

      /// <summary>
      /// Mode in effect before the last real change. AddLine and EscapeKey go back to it after line
      /// drawing, and ExecuteAddLine sets it explicitly before entering line mode.
      /// </summary>
      private EditGraphicMode prevMode;
      private EditGraphicMode mode;
      public EditGraphicMode Mode
      {
         get => mode;
         // Only a real change records prevMode and rebuilds the overlay, so setting the same mode
         // twice keeps prevMode intact. The notification is raised in both cases.
         set
         {
            if (mode != value)
            {
               prevMode = mode;
               mode = value;
               SetupDisplayMode();
            }

            ViewModel.OnPropertyChanged(nameof(Mode));
         }
      }

      public int Scale
      {
         get => scale;
         // Zoom in percent. Every adorner on the edited object gets the new factor, so grips and
         // frames are drawn at the same size as the expression. For example, 600 gives a DScale of
         // 6.0.
         set
         {
            scale = value;
            foreach (var ad in EditedObject.GetAdorners())
            {
               ad.Scale = DScale;
            }

            ViewModel.OnPropertyChanged(nameof(Scale));
            ViewModel.OnPropertyChanged(nameof(DScale));
         }
      }

      /// <summary>
      /// Converts the integer percent to a factor: 150 becomes 1.5, and any value below 100 gives a
      /// factor below one.
      /// </summary>
      public double DScale => (double)scale / 100;

      private MathDispObj highlightChild;
      /// <summary>
      /// The MathDispObj we are currently highlighting - can be null for no highlight
      /// </summary>
      public MathDispObj HighlightChild
      {
         get => highlightChild;
         // The old child's colors are cleared before the field changes, so at most one child
         // carries the highlight background, frame and text colors. The adorners of the old child
         // are invalidated too, so they redraw without the highlight.
         set
         {
            if (highlightChild != null)
            {
               highlightChild.ClearColor(ColorLocation.CurrentBackground);
               highlightChild.ClearColor(ColorLocation.ConnectFrame);
               highlightChild.ClearColor(ColorLocation.CurrentText);
               UpdateAdorners(highlightChild);
            }

            highlightChild = value;

            if (highlightChild != null)
            {
               // The group that owns the new child becomes the highlight group. UpdateGroup treats
               // a null result as EditedObject.Group.
               var owningGroup = EditedObject.GetGroup(highlightChild);
               UpdateGroup(owningGroup);

               highlightChild.SetColor(ColorLocation.CurrentBackground, ResourceManager.ExpressionHighlightBackground);
               highlightChild.SetColor(ColorLocation.ConnectFrame, Colors.Black);
               highlightChild.SetColor(ColorLocation.CurrentText, Colors.Firebrick);

               // The centerline and scales overlays are built around the previous selection. A new
               // highlight therefore drops back to the normal mode, which is connects or view
               // depending on showConnects.
               if (Mode == EditGraphicMode.eg_CenterLine || Mode == EditGraphicMode.eg_Scales)
                  SetNormalMode();

               UpdateAdorners(highlightChild);
            }
            else
            {
               // Clearing the highlight makes EditedObject.Group the highlight group again.
               UpdateGroup(EditedObject.Group);
            }

            VisualObject.Update();
            // The properties panel is rebuilt last, so it reflects the new selection and the
            // header texts that BuildPropertyObject sets.
            PropertiesObject = BuildPropertyObject(highlightChild);
         }
      }

      /// <summary>
      /// Normal mode follows the show/hide toggle: eg_Connects while connections are shown, eg_View
      /// otherwise.
      /// </summary>
      private void SetNormalMode() => Mode = showConnects ? EditGraphicMode.eg_Connects : EditGraphicMode.eg_View;
      private PropertiesBase propertiesObj;
      public PropertiesBase PropertiesObject
      {
         get => propertiesObj;
         // The header type, name and font are auto-properties with no notification of their own.
         // BuildPropertyObject sets them as side effects, so they are announced here together with
         // the panel.
         set
         {
            propertiesObj = value;
            ViewModel.OnPropertyChanged(nameof(PropertiesObject));
            ViewModel.OnPropertyChanged(nameof(HighlightedObjectType));
            ViewModel.OnPropertyChanged(nameof(HighlightedObjectName));
            ViewModel.OnPropertyChanged(nameof(HighlightedObjectFont));
         }
      }

      /// <summary>
      /// Starts true, so normal mode starts as eg_Connects. ExecuteViewMode flips it.
      /// </summary>
      private bool showConnects = true;
      /// <summary>
      /// Initial header texts. BuildPropertyObject overwrites them whenever the properties panel is
      /// rebuilt.
      /// </summary>
      public string HighlightedObjectType { get; set; } = "Math object:";
      public string HighlightedObjectName { get; set; } = "????";

      /// <summary>
      /// Public field, not a property, so ExecuteViewMode raises its change notification by hand.
      /// </summary>
      public string ShowHideButtonText = "Hide connections";
      /// <summary>
      /// Starts at 600 percent, which is a DScale of 6.0 for every adorner.
      /// </summary>
      private int scale = 600;
      private readonly FontFamily defaultFont = new FontFamily("Segoe UI");

      /// <summary>
      /// Builds the edited MathObj from the generator with the notation's class converter, then
      /// calls Generate, then places its top-left corner at the origin. ViewModel must exist before
      /// the VisualObject and PropertiesObject setters run, because both raise notifications
      /// through it. The visuals are built and connected only after the tree and view model exist.
      /// </summary>
      public RenderingEditorContent(int renderingNameId, MathOnlyObj renderingGenerator, int maxParamCount, ContentBase parentContent) : base(parentContent)
      {
         notation = new MathOnlyObj(parentContent.NotationID);
         editedObject = new MathObj(renderingNameId);
         editedObject.Update(renderingNameId, renderingGenerator, DataProvider.GetClassConverter(parentContent.NotationID), false);
         this.maxParamCount = maxParamCount;
         Generate(editedObject);
         editedObject.LocateAt(0, 0, DispBoxCorner.TL); //Locate corner (TL) at (0,0)
         // The edited object's own group starts as the highlight group, marked with a beige
         // background.
         highlightGroup = editedObject.Group;
         highlightGroup.SetColor(ColorLocation.CurrentBackground, Colors.Beige);
         EditorTree = new RenderingEditorTreeContent(editedObject, this);

         ViewModel = new RenderingEditorViewModel(this);

         editedObject.BuildREVisual();
         editedObject.ConnectREVisuals();
         VisualObject = editedObject.REVisualObject;

         SetupDisplayMode();
         HighlightedObjectFont = defaultFont;
         PropertiesObject = BuildPropertyObject(null);
      }
      /// <summary>
      /// Has a private setter, and every assignment in this class sets it to true after an edit.
      /// </summary>
      public bool Changed { get; private set; }
      /// <summary>
      /// Tree panel listing the children. Each structural edit here calls into it so the tree
      /// matches the display objects.
      /// </summary>
      public RenderingEditorTreeContent EditorTree;
      /// <summary>
      /// Group whose children are hit-tested, offered as connection targets and given grips. It
      /// starts as EditedObject.Group and follows the highlighted child's owning group.
      /// </summary>
      MathGroupObj highlightGroup;

      /// <summary>
      /// A null group means EditedObject.Group. Only a real change moves the beige background,
      /// redraws, and rebuilds the overlay, because the grip and centerline overlays are built from
      /// this group.
      /// </summary>
      private void UpdateGroup(MathGroupObj newGroup)
      {
         if (newGroup == null)
            newGroup = EditedObject.Group;

         if (newGroup != highlightGroup)
         {
            highlightGroup.ClearColor(ColorLocation.CurrentBackground);
            highlightGroup = newGroup;
            highlightGroup.SetColor(ColorLocation.CurrentBackground, Colors.Beige);
            VisualObject.Update();
            SetupDisplayMode();
         }
      }
      #region Properties
      /// <summary>
      /// Picks the properties panel by the runtime type of the selection, and sets the header type,
      /// name and font as side effects. Each kind has two panels: the first is used when the object
      /// is offset from a parameter or a group, the second for any other offset object or none. For
      /// example, a symbol with a null OffsetObj gets PropertiesSymbolString2. A null selection
      /// shows the whole math object. Any other non-null type throws NotImplementedException.
      /// </summary>
      private PropertiesBase BuildPropertyObject(MathDispObj selected)
      {
         // The font is reset on each call, so only the symbol branch shows a font other than the
         // default.
         HighlightedObjectFont = defaultFont;

         if (selected is ParamDispObj p)
         {
            HighlightedObjectType = "Parameter:";
            HighlightedObjectName = p.MExpr.MathExpr.Name;

            if (selected.OffsetObj is ParamDispObj || selected.OffsetObj is MathGroupObj)
               return new PropertiesParameter(this);
            return new PropertiesParameter2(this);
         }

         if (selected is SymStrObj s)
         {
            HighlightedObjectType = "Symbol:";
            HighlightedObjectName = s.DisplayText;
            HighlightedObjectFont = s.Font;

            if (selected.OffsetObj is ParamDispObj || selected.OffsetObj is MathGroupObj)
               return new PropertiesSymbolString(this);
            return new PropertiesSymbolString2(this);
         }

         if (selected is PelvetroLineObj)
         {
            HighlightedObjectType = "Line:";
            HighlightedObjectName = string.Empty;

            if (selected.OffsetObj is ParamDispObj || selected.OffsetObj is MathGroupObj)
               return new PropertiesLine(this);
            return new PropertiesLine2(this);
         }

         if (selected is MathGroupObj)
         {
            HighlightedObjectType = "Group:";
            HighlightedObjectName = string.Empty;

            if (selected.OffsetObj is ParamDispObj || selected.OffsetObj is MathGroupObj)
               return new PropertiesGroup(this);
            return new PropertiesGroup2(this);
         }

         if (selected == null)
         {
            HighlightedObjectType = "Math object:";
            HighlightedObjectName = editedObject.Name;
            return new PropertiesMathObj(this);
         }

         throw new NotImplementedException();
      }
      #endregion
      /// <summary>
      /// Maps each mode to its overlay. Line mode leaves the current adorners in place while a line
      /// is being drawn. Every mode not named in the switch clears the overlay.
      /// </summary>
      private void SetupDisplayMode()
      {
         switch (Mode)
         {
            case EditGraphicMode.eg_Connects:
               BuildGripOverlay();
               break;
            case EditGraphicMode.eg_CenterLine:
               BuildCenterlineOverlay();
               break;
            case EditGraphicMode.eg_Scales:
               // A parameter cannot be the subject of a scaling overlay, so it is unhighlighted
               // first. The setter then runs again with null.
               if (HighlightChild is ParamDispObj)
                  HighlightChild = null;
               BuildScalesOverlay();
               break;
            case EditGraphicMode.eg_Line:
               break;
            default:
               ClearOverlay();
               break;
         }
      }

      /// <summary>
      /// Removes the adorners on EditedObject.Group. A ScalingAdorner is added only when the
      /// highlight is a SymObj; otherwise the scales overlay stays empty.
      /// </summary>
      private void BuildScalesOverlay()
      {
         EditedObject.Group.ClearAdorners();
         if (HighlightChild is not null && HighlightChild is SymObj hco)
         {
            var scalingAdorner = new ScalingAdorner(HighlightChild, DScale, EditedObject);
            EditedObject.Group.AddAdorner(scalingAdorner);
         }

         UpdateAdorners(EditedObject);
         visualObject.Update();
      }

      private void ClearOverlay()
      {
         // Clears the adorners on EditedObject itself, not on its group, before invalidating and
         // redrawing.
         EditedObject.ClearAdorners();
         UpdateAdorners(EditedObject);
         visualObject.Update();
      }

      /// <summary>
      /// Attaches a centerline adorner for the highlight group's CenterLineObj, after clearing the
      /// adorners on EditedObject.Group.
      /// </summary>
      private void BuildCenterlineOverlay()
      {
         EditedObject.Group.ClearAdorners();

         var centerLine = new CenterlineAdorner(highlightGroup.CenterLineObj, DScale, EditedObject);
         highlightGroup.AddAdorner(centerLine);
         visualObject.Update();
         UpdateAdorners(EditedObject);
      }

      /// <summary>
      /// Adds two adorners for each child of the highlight group: a connect frame and a connection
      /// marker. All of them are attached to the highlight group, and all use the current DScale.
      /// </summary>
      private void BuildGripOverlay()
      {
         EditedObject.Group.ClearAdorners();
         foreach (MathDispObj childObj in highlightGroup)
         {
            ConnectFrameAdorner myFrameAdorner = new ConnectFrameAdorner(childObj, DScale, EditedObject);
            highlightGroup.AddAdorner(myFrameAdorner);
            ConnectionAdorner myConnectionAdorner = new ConnectionAdorner(childObj, DScale, EditedObject);
            highlightGroup.AddAdorner(myConnectionAdorner);
         }

         visualObject.Update();
         UpdateAdorners(EditedObject);
      }

      /// <summary>
      /// True only when the highlighted child is a group of the Mirror type. The add symbol, add
      /// line and add group commands are disabled then, because the mirror group's contents come
      /// from the list group through UpdateMirrorGroup.
      /// </summary>
      private bool IsHighlightMirrorGroup()
      {
         bool result = false;
         if (HighlightChild is MathGroupObj group && group.GroupType == MathGroupType.Mirror)
            result = true;
         return result;
      }

      #region ViewModel
      /// <summary>
      /// Shows the message with the exception text, submits the exception through DataProvider, and
      /// closes the editor dialog with a false result when the view is a RenderingEditor.
      /// </summary>
      internal override void SetError(Exception ex)
      {
         string msg = "There has been an internal error in the Rendering Editor: ";
         string msg2 = "The error has been automatically sent to us. ";
         string msg4 = "The Sym application will now close, you will be given a change to save any changes to this document.";

         MessageBox.Show($"{msg}\r         {ex.Message}\r\r{msg2}\r{msg4}", "Error in Rendering Editor", MessageBoxButton.OK);
         DataProvider.SubmitException(ex);

         if (ViewModel.View is RenderingEditor re)
            re.DialogResult = false;
      }

      /// <summary>
      /// Acts only on a highlighted SymStrObj. The symbol editor opens on the current symbol. On OK
      /// the symbol takes the new rendering expression and is formatted again, the whole object is
      /// rebuilt, and its tree node is refreshed. A cancel leaves the symbol as it was.
      /// </summary>
      private void EditSymbol()
      {
         if (HighlightChild is SymStrObj sym)
         {
            var symbolEditorContent = new SymbolEditorContent(sym, notation, DataProvider);
            SymbolEditor symEditor = new SymbolEditor(symbolEditorContent);
            if (symEditor.ShowDialog() == true)
            {
               MathOnlyObj newRenderingObj = symbolEditorContent.GetRenderingExpr();
               sym.Update(newRenderingObj, DataProvider.GetClassConverter(notation.NameID), false);

               sym.UpdateFormatterRE();
               UpdateAfterChange();
               EditorTree.Update(sym);
            }
         }
      }

      private bool MoveHighlight(double x, double y)
      {
         // A move needs a highlight that is offset from another object, and connects mode. The
         // anchor corner is moved by x and y, and the offsets are rounded with smallMove. For
         // example, Ctrl+Right on a corner at (3.0, 2.0) moves it to (3.1, 2.0).
         if (HighlightChild != null && HighlightChild.OffsetObj != null && Mode == EditGraphicMode.eg_Connects)
         {
            var xP = HighlightChild.GetCornerX(HighlightChild.WhichCorner) + x;
            var yP = HighlightChild.GetCornerY(HighlightChild.WhichCorner) + y;
            HighlightChild.MoveItTo(xP, yP, HighlightChild.WhichCorner);

            HighlightChild.RoundOffsets(smallMove);
            Update();
            Changed = true;
         }
         else
         {
            UICommon.WarningBeep();
         }

         // Returns true even after a beep, so the arrow key is always marked handled.
         return true;
      }

      /// <summary>
      /// Adds the child to the nearest group at or above the highlight. Connections are initialised
      /// again, and a line computes its offsets from its end points. The child's visual is built
      /// before the parent connects visuals, so the new visual is linked in. The tree, the full
      /// rebuild, the highlight and the tree selection follow in that order, so the new child ends
      /// up selected.
      /// </summary>
      private void AddChild(MathDispObj childObj)
      {
         MathGroupObj myParent = GetParentGroup(HighlightChild);
         childObj.CalculateDefaultSize();
         myParent.AddChild(childObj);
         myParent.InitConnects();
         if (childObj is PelvetroLineObj)
            childObj.UpdateOffsets();
         EditedObject.CalculateSize();
         childObj.BuildREVisual();
         myParent.ConnectREVisuals();

         EditorTree.Add(childObj);
         UpdateAfterChange();

         HighlightChild = childObj;
         SetupDisplayMode();
         EditorTree.SetSelected(childObj);
      }

      /// <summary>
      /// The walk starts at startObj itself, so a highlighted group is its own parent group. A null
      /// start, or a chain with no group in it, gives EditedObject.Group.
      /// </summary>
      private MathGroupObj GetParentGroup(MathDispObj startObj)
      {
         for (PaintObj parent = startObj; parent != null; parent = parent.ParentObj)
         {
            if (parent is MathGroupObj mGroup)
            {
               return mGroup;
            }
         }
         return EditedObject.Group;
      }

      #endregion
      /// <summary>
      /// The two points come from the drag made in line mode. The line is sized before AddChild,
      /// which computes its default size and offsets. The mode from before line drawing is restored
      /// afterwards.
      /// </summary>
      internal void AddLine(System.Windows.Point start, System.Windows.Point end)
      {
         PelvetroLineObj newLine = new PelvetroLineObj(start, end);
         newLine.CalculateSize();
         AddChild(newLine);
         Mode = prevMode;
      }

      /// <summary>
      /// Full rebuild. The mirror group is copied first so that Generate includes it. After
      /// Generate, the overlay, adorners and visual tree are rebuilt. VisualObject is read again
      /// after BuildREVisual, and Update then recomputes the size and the properties panel.
      /// </summary>
      internal void UpdateAfterChange()
      {
         UpdateMirrorGroup();
         Generate(editedObject);
         SetupDisplayMode();
         UpdateAdorners(editedObject);
         editedObject.BuildREVisual();
         editedObject.ConnectREVisuals();
         highlightChild?.SetColor(ColorLocation.CurrentBackground, ResourceManager.ExpressionHighlightBackground);
         VisualObject = editedObject.REVisualObject;
         VisualObject.Update();
         Update();
         Changed = true;
      }

      /// <summary>
      /// Escape only cancels line drawing. Returning false in any other mode leaves the key
      /// unhandled for other handlers.
      /// </summary>
      private bool EscapeKey()
      {
         if (mode == EditGraphicMode.eg_Line)
         {
            Mode = prevMode;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Offsets highlighted object - used to move highlighted object backspace and cursor keys)
      /// </summary>
      internal void OffsetHighlight(double xOffset, double yOffset)
      {
         // Unlike MoveHighlight, this checks neither the mode nor an offset object and does not
         // round, and it needs a non-null HighlightChild.
         var curCorner = HighlightChild.WhichCorner;
         HighlightChild.MoveItTo(HighlightChild.GetCornerX(curCorner) + xOffset, HighlightChild.GetCornerY(curCorner) + yOffset, curCorner);
         Update();
         Changed = true;
      }

      /// <summary>
      /// Runs when the handle for the highlighted object's own anchor is dropped. A drop near one
      /// of the highlight's own grips changes its anchor corner. A drop near another child attaches
      /// the highlight to it, but only when the highlight has no offset object yet and TestConnect
      /// allows it; otherwise it beeps. A drop away from every grip changes nothing.
      /// </summary>
      internal void UpdateMyConnect(System.Windows.Point endPoint)
      {
         if (NearGrip(endPoint.X, endPoint.Y, out var childObj, out var corner))
         {
            if (childObj == HighlightChild)
            {
               // On a parameter, the center-left and center-right grips are stored as the swapped
               // corners: CL as TR and CR as BL.
               if ((corner == DispBoxCorner.CL || corner == DispBoxCorner.CR)
                   && HighlightChild is ParamDispObj)
                  corner = SwapConnect(corner);

               HighlightChild.MyOffsetCorner = corner;
               HighlightChild.UpdateOffsets();
               Update();
               Changed = true;
            }
            else if (HighlightChild.OffsetObj == null && HighlightChild.TestConnect(childObj))
            {
               if ((corner == DispBoxCorner.CL || corner == DispBoxCorner.CR)
                   && childObj is ParamDispObj)
                  corner = SwapConnect(corner);

               HighlightChild.RefOffsetCorner = corner;
               HighlightChild.OffsetObj = childObj;
               HighlightChild.UpdateOffsets();
               Update();
               Changed = true;
            }
            else
            {
               UICommon.WarningBeep();
            }
         }
      }

      /// <summary>
      /// Runs when the reference handle is dropped. A drop near a grip of another child that passes
      /// TestConnect attaches the highlight to that child. A drop near a grip that fails those
      /// tests beeps. A drop away from every grip detaches the highlight and zeroes its offsets,
      /// except for a mirror group, which is never detached here.
      /// </summary>
      internal void UpdateRefConnect(System.Windows.Point endPoint)
      {
         if (NearGrip(endPoint.X, endPoint.Y, out var childObj, out var corner))
         {
            if (childObj != HighlightChild && HighlightChild.TestConnect(childObj))
            {
               if ((corner == DispBoxCorner.CL || corner == DispBoxCorner.CR)
                   && childObj is ParamDispObj)
                  corner = SwapConnect(corner);

               HighlightChild.OffsetObj = childObj;
               HighlightChild.RefOffsetCorner = corner;
               HighlightChild.UpdateOffsets();
               Update();
               Changed = true;
            }
            else
            {
               UICommon.WarningBeep();
            }
         }
         else if (HighlightChild is MathGroupObj group && group.GroupType == MathGroupType.Mirror)
         {
            UICommon.WarningBeep();
         }
         else
         {
            HighlightChild.OffsetObj = null;
            HighlightChild.XOffset = 0;
            HighlightChild.YOffset = 0;
            Update();
            Changed = true;
         }
      }
      /// <summary>
      /// Two-way mapping: CL and TR swap, and CR and BL swap. Any other corner throws, and callers
      /// pass only CL or CR.
      /// </summary>
      private static DispBoxCorner SwapConnect(DispBoxCorner corner)
      {
         switch (corner)
         {
            case DispBoxCorner.CL: return DispBoxCorner.TR;
            case DispBoxCorner.CR: return DispBoxCorner.BL;
            case DispBoxCorner.TR: return DispBoxCorner.CL;
            case DispBoxCorner.BL: return DispBoxCorner.CR;
         }
         throw new ApplicationException("Invalid corner");
      }

      /// <summary>
      /// Moves the point into the highlight group's coordinates, then checks every corner from TL
      /// through BL of each child in that group and keeps the nearest one. A strict less-than keeps
      /// the first corner on a tie. A hit must be closer than 2 units: a point at (5.5, 3) near a
      /// corner at (5, 3) is 0.5 away and counts. With no corner under 1000 units, childObj stays
      /// null and corner stays TL.
      /// </summary>
      private bool NearGrip(double x, double y, out MathDispObj childObj, out DispBoxCorner corner)
      {
         var minDistance = 1000d;
         var groupLocation = GetGroupOffset();
         x -= groupLocation.X;
         y -= groupLocation.Y;

         childObj = null;
         corner = DispBoxCorner.TL;

         DispBoxCorner whichCorner;
         foreach (MathDispObj child in highlightGroup)
         {
            for (whichCorner = DispBoxCorner.TL; whichCorner <= DispBoxCorner.BL; whichCorner++)
            {
               var distance = Math.Sqrt(Math.Pow(x - child.GetCornerX(whichCorner), 2) + Math.Pow(y - child.GetCornerY(whichCorner), 2));
               if (distance < minDistance)
               {
                  childObj = child;
                  corner = whichCorner;
                  minDistance = distance;
               }
            }
         }

         return minDistance < 2;
      }

      /// <summary>
      /// Update the physical display - used to update visualObject.
      /// </summary>
      private void Update()
      {
         // Lighter than UpdateAfterChange: Generate runs only when a mirror group was refreshed,
         // and the visual tree is redrawn but not rebuilt. Sizes, adorners and the properties
         // panel are still updated.
         if (UpdateMirrorGroup())
            Generate(EditedObject);
         EditedObject.CalculateSize();
         VisualObject.Update();
         UpdateAdorners(EditedObject);
         PropertiesObject = BuildPropertyObject(HighlightChild);
      }

      public virtual void UpdateAdorners(PaintObj displayObj)
      {
         // InvalidateVisual only marks each adorner for re-rendering; WPF draws it on the next
         // layout pass.
         var adorners = displayObj.GetAdorners();
         foreach (var item in adorners)
         {
            item.InvalidateVisual();
         }
      }

      internal void UpdateAfterDrag()
      {
         // The center lines are recomputed in the model and in the tree before the object is
         // generated again and the rebuild runs. UpdateAfterChange then repeats the generation and
         // the visual rebuild.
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
      /// Set the mirror group to be a copy of the list group if there is a mirror group
      /// This is used so that the list group template can be modified and the mirror group
      /// updated 
      /// <para>Returns: True if the mirror group was updated.</para>
      /// </summary>
      private bool UpdateMirrorGroup()
      {
         // Returns false when there is no list group or no mirror group. The copy's background
         // colors are cleared on the group and on each child, so a highlight on the list group
         // does not show in the mirror. Single throws unless the copied group has exactly one
         // parameter; that parameter is renamed to "..." in its own namespace and given index 3.
         var listGroup = EditedObject.Group.GetListGroup(MathGroupType.List);
         if (listGroup != null)
         {
            var mirrorGroup = EditedObject.Group.GetListGroup(MathGroupType.Mirror);
            if (mirrorGroup != null)
            {
               var mirrorCopy = new MathGroupObj(listGroup);
               var param = mirrorCopy.Parameters.Single();
               mirrorCopy.ClearColor(ColorLocation.CurrentBackground);
               foreach (MathDispObj groupChild in mirrorCopy)
               {
                  groupChild.ClearColor(ColorLocation.CurrentBackground);
               }
               param.MExpr.MathExpr.Rename(MathCommon.NameList.RegisterName("...", param.MExpr.MathExpr.MemberNamespace));
               param.ParamIndex = 3;

               mirrorGroup.UpdateFrom(mirrorCopy);

               return true;
            }
         }

         return false;
      }
      #region Drag/Selection Logic
      internal void SelectedItemChanged(PaintObj displayObject)
      {
         // A tree node that is not a MathDispObj gives a null highlight, which clears it.
         HighlightChild = displayObject as MathDispObj;
      }

      /// <summary>
      /// Returns the child located at the position). If one isn't there, return null
      /// </summary>
      internal MathDispObj SelectedChild(System.Windows.Point position) => highlightGroup.SelectedChild(position);

      /// <summary>
      /// Returns dragtype for the position. 
      /// </summary>
      internal override DragType CanDrag(ClickInfo info)
      {
         var position = info.ScrolledPosition;
         // In view and connects modes, a drag starts on a connect handle of the highlight or on
         // the highlighted child itself; pressing on another child does not start a drag. In line
         // mode every press starts a drag for drawing. Any other mode never drags.
         if (Mode == EditGraphicMode.eg_View || Mode == EditGraphicMode.eg_Connects)
         {
            if (InConnectBox(position, out _))
               return DragType.Object;

            var selectedChild = highlightGroup.SelectedChild(position);
            if (selectedChild != null && HighlightChild == selectedChild)
               return DragType.Object;
         }
         else if (Mode == EditGraphicMode.eg_Line)
         {
            return DragType.Object;
         }

         return DragType.None;
      }

      /// <summary>
      /// Tests two square handles of half-width 0.8 in group coordinates. The first is the
      /// highlight's own anchor corner; the second is the reference point, which is that corner
      /// minus the offsets. For example, a corner at (10, 4) with offsets (2, 1) puts the reference
      /// handle at (8, 3), so (8.5, 3.7) is a RefConnect. The own handle is tested first, so it
      /// wins when zero offsets make the two handles overlap. With no highlight, or a miss, the
      /// result is false and MyConnect.
      /// </summary>
      internal bool InConnectBox(System.Windows.Point location, out ConnectType whichConnect)
      {
         var groupOffset = GetGroupOffset();
         location.X -= groupOffset.X;
         location.Y -= groupOffset.Y;
         var hObj = HighlightChild;
         whichConnect = ConnectType.MyConnect;
         if (hObj != null)
         {
            double boundary = 0.8; //Less than or equal distance from boundary
            var myCornerX = hObj.GetCornerX(hObj.MyOffsetCorner);
            var myCornerY = hObj.GetCornerY(hObj.MyOffsetCorner);

            bool near = true;
            if (InRange(location.X, location.Y, myCornerX, myCornerY, boundary))
            {
               whichConnect = ConnectType.MyConnect;
            }
            else if (InRange(location.X, location.Y, myCornerX - hObj.XOffset, myCornerY - hObj.YOffset, boundary))
            {
               whichConnect = ConnectType.RefConnect;
            }
            else
               near = false;

            return near;
         }

         return false;
      }

      /// <summary>
      /// A square test with inclusive edges, not a circle: each axis may differ by up to range.
      /// </summary>
      private static bool InRange(double x, double y, double centerX, double centerY, double range) =>
         (centerX - range <= x) && (x <= centerX + range) && (centerY - range <= y) && (y <= centerY + range);
      #endregion

      /// <summary>
      /// The highlight group's location inside EditedObject.Group. Hit tests subtract it to turn
      /// expression coordinates into coordinates local to that group.
      /// </summary>
      internal System.Windows.Point GetGroupOffset()
      {
         Point location = new Point();
         //This assumes highlightGroup is part of editedObject.Group
         EditedObject.Group.GetLocation(highlightGroup, ref location);
         return location;
      }

      #region Commands

      /// <summary>
      /// Adds the editor's commands to the base bindings. Edit symbol, edit scaling, set direction,
      /// add to scaling, exit scaling and view mode have no CanExecute handler.
      /// </summary>
      internal override CommandBindingCollection SetupCommands()
      {
         var bindings = base.SetupCommands();
         bindings.Add(new CommandBinding(CommandList.PasteCommand, ExecutePaste, CanExecutePaste));
         bindings.Add(new CommandBinding(CommandList.DeleteCommand, ExecuteDelete, CanExecuteDelete));
         bindings.Add(new CommandBinding(CommandList.AddParameterCommand, ExecuteAddParameter, CanExecuteAddParameter));
         bindings.Add(new CommandBinding(CommandList.AddParamCopyCommand, ExecuteAddParamCopy, CanExecuteAddParamCopy));
         bindings.Add(new CommandBinding(CommandList.AddSymbolCommand, ExecuteAddSymbol, CanExecuteAddSymbol));
         bindings.Add(new CommandBinding(CommandList.AddLineCommand, ExecuteAddLine, CanExecuteAddLine));
         bindings.Add(new CommandBinding(CommandList.AddGroupCommand, ExecuteAddGroup, CanExecuteAddGroup));
         bindings.Add(new CommandBinding(CommandList.EditSymbolCommand, ExecuteEditSymbol));
         bindings.Add(new CommandBinding(CommandList.EditScalingCommand, ExecuteEditScaling));
         bindings.Add(new CommandBinding(CommandList.SetScalingDirection, ExecuteSetScalingDirection));
         bindings.Add(new CommandBinding(CommandList.AddScalingCommand, ExecuteAddScaling, CanExecuteAddScaling));
         bindings.Add(new CommandBinding(CommandList.AddParameterToScalingCommand, ExecuteAddToScaling));
         bindings.Add(new CommandBinding(CommandList.ExitScalingCommand, ExecuteExitScaling));
         bindings.Add(new CommandBinding(CommandList.ViewModeCommand, ExecuteViewMode));

         return bindings;
      }

      /// <summary>
      /// A special node in the tree takes precedence. Only Scaling and ScalesTo nodes can be
      /// deleted, and other special nodes are reported handled but disabled. Without such a node,
      /// deletion needs a highlight. With neither, the event is left unhandled.
      /// </summary>
      internal void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = false;
         if (EditorTree.Selected is REDisplayTextContent node)
         {
            switch (node.NodeType)
            {
               case RESpecialNodeType.Scaling:
                  e.CanExecute = true;
                  break;
               case RESpecialNodeType.ScalesTo:
                  e.CanExecute = true;
                  break;
            }

            e.Handled = true;
         }
         else if (HighlightChild != null)
         {
            e.CanExecute = true;
            e.Handled = true;
         }
      }

      internal void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
      {
         // Deleting a Scaling node clears every ScalesTo entry of the symbol that owns it.
         // Deleting a ScalesTo node removes one entry; that node sits under a scaling node, which
         // sits under the symbol's tree item.
         if (EditorTree.Selected is REDisplayTextContent node)
         {
            if (node.NodeType == RESpecialNodeType.Scaling)
            {
               var myObj = (SymObj)((node.ParentContent as RETreeItemContent).DisplayObject);
               myObj.ScalesTo.Clear();
               EditorTree.DeleteSelected();
               HighlightChild = myObj;
               EditorTree.SetSelected(myObj);
               Changed = true;
            }
            else if (node.NodeType == RESpecialNodeType.ScalesTo)
            {
               var scalesToContent = (REScalesToContent)node;
               RETreeItemContent symContent = (RETreeItemContent)node.ParentContent;
               var displayObj = (SymObj)((symContent.ParentContent as RETreeItemContent).DisplayObject);
               displayObj.ScalesTo.Remove(scalesToContent.ScalesTo);
               EditorTree.DeleteSelected();
               symContent.IsSelected = true;
               Changed = true;
            }
         }
         else if (HighlightChild != null)
         {
            //do not delete last parameter - as this will mess up paramIndex for new parameters
            if (HighlightChild is ParamDispObj param && !param.IsCopy)
            {
               // Parameter indexes run from 1 among the non-copies. Only the one whose index
               // equals their count can be deleted: with a, b and c at 1 to 3, only c. Copies are
               // exempt.
               var count = editedObject.Parameters.Count(p => !p.IsCopy);
               if (param.ParamIndex != count)
               {
                  MessageBox.Show("Can't delete parameter - only the last parameter in the rendering can be deleted", "Object Editor Error", MessageBoxButton.OK, MessageBoxImage.Error);
                  return;
               }
            }

            // Groups that are not Normal (list and mirror groups) cannot be deleted, and neither
            // can a group that holds parameters.
            if (HighlightChild is MathGroupObj highlightedGroupObj)
            {
               if (highlightedGroupObj.GroupType != MathGroupType.Normal)
               {
                  MessageBox.Show("Can't delete the list groups - these groups are required for rendering list objects (Type :: type[] -> type)", "Object Editor Error", MessageBoxButton.OK, MessageBoxImage.Error);
                  return;
               }

               if (highlightedGroupObj.Parameters.Any())
               {
                  MessageBox.Show("Can't delete a group that contains parameters - the number of parameters is set when the object is defined", "Object Editor Error", MessageBoxButton.OK, MessageBoxImage.Error);
                  return;
               }
            }

            // A non-negative position from DeleteChild selects the child at that index of the
            // highlight group. Otherwise the group itself is selected, or nothing when it is
            // EditedObject.Group. The tree is updated before the rebuild, and the highlight is set
            // after it.
            var deletedObject = HighlightChild;
            var position = highlightGroup.DeleteChild(HighlightChild);
            MathDispObj newHighlight = highlightGroup;
            if (highlightGroup == editedObject.Group)
               newHighlight = null;

            if (position >= 0)
               newHighlight = highlightGroup[position];

            EditorTree.DeleteSelected();
            EditorTree.UpdateCenterLines();
            EditorTree.UpdateAfterDelete(deletedObject);

            UpdateAfterChange();
            HighlightChild = newHighlight;
            EditorTree.SetSelected(newHighlight);
         }
      }

      internal void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
      {
      }

      internal void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
      {
      }

      private void CanExecuteAddParameter(object sender, CanExecuteRoutedEventArgs e)
      {
         // CanExecute stays false at the cap: with maxParamCount 2 and parameters a and b, adding
         // is disabled. Copies do not count.
         if (editedObject.Parameters.Count(p => !p.IsCopy) < maxParamCount)
            e.CanExecute = true;
         e.Handled = true;
      }

      private void CanExecuteAddParamCopy(object sender, CanExecuteRoutedEventArgs e)
      {
         // Always enabled. ExecuteAddParamCopy does nothing unless a parameter is highlighted.
         e.CanExecute = true;
         e.Handled = true;
      }

      private void CanExecuteAddSymbol(object sender, CanExecuteRoutedEventArgs e)
      {
         // Disabled while a mirror group is highlighted; see IsHighlightMirrorGroup.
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
         // Disabled in scales mode, where the scaling of the highlighted symbol is already being
         // edited.
         e.CanExecute = Mode != EditGraphicMode.eg_Scales;
         e.Handled = true;
      }

      private void ExecuteAddParameter(object sender, ExecutedRoutedEventArgs e)
      {
         // The name is a letter counted from 'a' by the number of non-copy parameters, so none
         // gives "a" and two give "c". It is registered in the "Local" namespace, and the index is
         // that count plus one.
         var nParams = editedObject.Parameters.Count(p => !p.IsCopy);
         var chr = 'a';
         chr += (char)nParams;
         var newParam = new ParamDispObj(new MathOnlyObj(MathCommon.NameList.RegisterName(chr.ToString(), "Local")), nParams + 1) { OffsetObj = null, IsCopy = false };
         AddParameter(newParam);
      }

      /// <summary>
      /// A highlighted group receives the parameter; otherwise the highlight group does. It is
      /// added, connected, listed in the tree, and then highlighted and selected after the rebuild.
      /// </summary>
      private void AddParameter(ParamDispObj newParam)
      {
         var parentGroup = highlightGroup;
         if (HighlightChild is MathGroupObj group)
         {
            parentGroup = group;
         }
         parentGroup.AddChild(newParam);
         parentGroup.InitConnects();
         EditorTree.Add(newParam);
         UpdateAfterChange();
         HighlightChild = newParam;
         EditorTree.SetSelected(newParam);
         SetupDisplayMode();
      }

      private void ExecuteAddParamCopy(object sender, ExecutedRoutedEventArgs e)
      {
         // The copy starts detached and is flagged IsCopy, so it is not counted against the cap or
         // in the rule for deleting the last parameter.
         if (highlightChild is ParamDispObj p)
         {
            ParamDispObj newParam = new ParamDispObj(p) { OffsetObj = null, IsCopy = true };
            AddParameter(newParam);
         }
      }

      /// <summary>
      /// Opens the symbol editor with no starting symbol. On OK the new symbol is created for the
      /// nearest group at or above the highlight and added through AddChild.
      /// </summary>
      private void ExecuteAddSymbol(object sender, ExecutedRoutedEventArgs e)
      {
         var symbolEditorContent = new SymbolEditorContent(notation, DataProvider);
         SymbolEditor symEditor = new SymbolEditor(symbolEditorContent);
         if (symEditor.ShowDialog() == true)
         {
            var parentGroup = GetParentGroup(highlightChild);
            var newObj = new SymStrObj(symbolEditorContent.GetRenderingExpr(), DataProvider.GetClassConverter(notation.NameID), parentGroup);

            AddChild(newObj);
            UpdateAfterChange();
         }
      }

      /// <summary>
      /// Leaves the scales and centerline modes first, so prevMode becomes view or connects. In
      /// line mode CanDrag returns Object on any press, and AddLine or Escape later returns to
      /// prevMode.
      /// </summary>
      private void ExecuteAddLine(object sender, ExecutedRoutedEventArgs e)
      {
         if (Mode == EditGraphicMode.eg_Scales)
            Mode = EditGraphicMode.eg_View;
         if (Mode == EditGraphicMode.eg_CenterLine)
            Mode = EditGraphicMode.eg_View;

         prevMode = Mode;
         Mode = EditGraphicMode.eg_Line;
         Changed = true;
      }

      /// <summary>
      /// Adds an empty group through AddChild, into the nearest group at or above the highlight.
      /// </summary>
      private void ExecuteAddGroup(object sender, ExecutedRoutedEventArgs e)
      {
         MathGroupObj myGroup = new MathGroupObj();
         AddChild(myGroup);
      }

      private void ExecuteEditSymbol(object sender, ExecutedRoutedEventArgs e)
      {
         EditSymbol();
      }

      private void ExecuteEditScaling(object sender, ExecutedRoutedEventArgs e)
      {
         // Only an OK result marks the rendering as changed.
         ScalingEditor scaleEdit = new ScalingEditor();
         if (scaleEdit.ShowDialog() == true)
            Changed = true;
      }

      /// <summary>
      /// When the command comes from the window, the tree's selected node is used; otherwise the
      /// node comes from the data context of the clicked element. A ScalesTo entry resolves to its
      /// parent scaling node, and the symbol is that node's parent display item. Horizontal and
      /// vertical swap, and any other direction stays as it is.
      /// </summary>
      private void ExecuteSetScalingDirection(object sender, ExecutedRoutedEventArgs e)
      {
         REDisplayTextContent node;
         if (e.Source is RenderingEditor)
         {
            if (EditorTree.Selected is REScalesToContent selectedNode)
               node = (REDisplayTextContent)selectedNode.ParentContent;
            else
               node = EditorTree.Selected as REDisplayTextContent;
         }
         else
         {
            var viewModel = ((FrameworkElement)e.OriginalSource).DataContext as RETreeItemViewModel;
            if (viewModel.Content is REScalesToContent scalesToContent)
               node = (REDisplayTextContent)scalesToContent.ParentContent;
            else if (viewModel.Content is REDisplayTextContent txtNode)
               node = txtNode;
            else
               return;
         }

         var displayObj = ((REDisplayItemContent)node.ParentContent).DisplayObject as SymObj;
         if (displayObj.ScalesTo.Direction == HorVerType.Horizontal)
            displayObj.ScalesTo.Direction = HorVerType.Vertical;
         else if (displayObj.ScalesTo.Direction == HorVerType.Vertical)
            displayObj.ScalesTo.Direction = HorVerType.Horizontal;

         EditorTree.SetSelected(node);
         node.UpdateData();

         PropertiesObject = BuildPropertyObject(highlightChild);
         SetupDisplayMode();

         Changed = true;
      }

      /// <summary>
      /// Takes the symbol from the last canvas right-click, falling back to the tree's
      /// right-clicked item. If the symbol already has a scaling node, that node is selected and
      /// scales mode is entered. Otherwise a new scaling node is added without changing the mode.
      /// </summary>
      private void ExecuteAddScaling(object sender, ExecutedRoutedEventArgs e)
      {
         SymObj mySymObj = null;
         if (rightClickObject is SymObj symObj)
         {
            mySymObj = symObj;
         }
         else
         {
            if (this.EditorTree.RightClicked.DisplayObject is SymObj sObj)
            {
               mySymObj = sObj;
            }
         }

         if (mySymObj != null)
         {
            if (EditorTree.HasScalingNode(mySymObj))
            {
               var node = EditorTree.GetScalingNode(mySymObj);
               EditorTree.SetSelected(node);
               Mode = EditGraphicMode.eg_Scales;
               return;
            }

            EditorTree.AddScaling(mySymObj);
            PropertiesObject = BuildPropertyObject(highlightChild);
            SetupDisplayMode();

            Changed = true;
         }
      }

      private void ExecuteAddToScaling(object sender, ExecutedRoutedEventArgs e)
      {
         //This is done this way because we can call add/remove from both the scaleing and group scaling context menus
         var buttonAdd = RenderingEditorScaleParameterContextMenu.AddRemove;
         // A right-clicked group uses the group menu's flag instead of the parameter menu's.
         if (rightClickObject is MathGroupObj)
            buttonAdd = RenderingEditorGroupScalingContextMenu.AddRemove;

         if (buttonAdd)
            AddToScaling(rightClickObject);
         else
            RemoveFromScaling(rightClickObject);
      }

      /// <summary>
      /// Only parameters and groups can be scaling targets, and the highlighted child must be a
      /// SymObj. The new entry takes the symbol's direction, and None becomes Vertical. The entry
      /// is also added under the selected tree node, which is expanded so it shows.
      /// </summary>
      private void AddToScaling(MathDispObj scalesToObject)
      {
         if (scalesToObject is ParamDispObj || scalesToObject is MathGroupObj)
         {
            var parentSym = (SymObj)HighlightChild;
            REDisplayTextContent node = EditorTree.Selected as REDisplayTextContent;

            var scale = new SymScaleObj(scalesToObject, parentSym.ScalesTo.Direction) { Dir = parentSym.ScalesTo.Direction };
            if (scale.Dir == HorVerType.None)
               scale.Dir = HorVerType.Vertical;
            parentSym.ScalesTo.Add(scale);
            node.Add(new REScalesToContent(scale, node));
            node.IsExpanded = true;
            node.ViewModel.OnPropertyChanged("IsExpanded");
            PropertiesObject = BuildPropertyObject(highlightChild);
            SetupDisplayMode();
            node.UpdateData();

            Changed = true;
         }
      }

      /// <summary>
      /// Removes the entry for the object from the symbol's ScalesTo, then removes the tree child
      /// for the returned entry. The highlighted child must be a SymObj.
      /// </summary>
      private void RemoveFromScaling(MathDispObj scalesToObject)
      {
         if (scalesToObject != null)
         {
            var parentSym = (SymObj)HighlightChild;
            REDisplayTextContent node = EditorTree.Selected as REDisplayTextContent;

            var scale = parentSym.ScalesTo.Remove(scalesToObject);
            node.Remove(scale);
            PropertiesObject = BuildPropertyObject(highlightChild);
            SetupDisplayMode();
            node.UpdateData();

            Changed = true;
         }
      }

      private void ExecuteViewMode(object sender, ExecutedRoutedEventArgs e)
      {
         // The flag and the button text always toggle. The mode swaps between view and connects
         // only outside scales and centerline modes; those modes pick up the flag when
         // SetNormalMode runs later.
         showConnects = !showConnects;
         ShowHideButtonText = showConnects ? "Hide connections" : "Show connections";
         ViewModel.OnPropertyChanged(nameof(ShowHideButtonText));
         if (Mode != EditGraphicMode.eg_Scales && Mode != EditGraphicMode.eg_CenterLine)
         {
            switch (showConnects)
            {
               case false when Mode == EditGraphicMode.eg_Connects:
                  Mode = EditGraphicMode.eg_View;
                  break;
               case true when Mode == EditGraphicMode.eg_View:
                  Mode = EditGraphicMode.eg_Connects;
                  break;
            }
         }
      }

      private void ExecuteExitScaling(object sender, ExecutedRoutedEventArgs e)
      {
         // Selects the highlighted child's own node in the tree; Mode is not set here.
         EditorTree.SetSelected(highlightChild);
      }

      internal void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
      {
         // A canvas hit records the child under the cursor in the highlight group and builds the
         // matching menu. Elsewhere on the display the canvas menu is shown, except in scales
         // mode. A right-click in the tree clears rightClickObject, so the commands use the tree's
         // right-clicked item instead.
         if (e.Source is RenderingEditorDisplay)
         {
            if (e.OriginalSource is RenderingCanvas { } renCanvas)
            {
               Point p1 = e.GetPosition(renCanvas);
               Point p2 = renCanvas.PositionInExpression(p1);
               rightClickObject = highlightGroup.SelectedChild(p2);
               SetupContextMenus(rightClickObject);
            }
            else
            {
               ViewModel.CurrentMenu = Mode != EditGraphicMode.eg_Scales ? RenderingEditorCanvasContextMenu.Menu : null;
            }
         }
         else if (e.Source is RenderingEditorTreeView)
         {
            rightClickObject = null;
         }
      }

      internal void SetupContextMenus(MathDispObj rightClickObject)
      {
         if (Mode == EditGraphicMode.eg_Scales)
            SetupScalesContextMenus(rightClickObject);
         else
            SetupNormalContextMenus(rightClickObject);
      }

      private void SetupScalesContextMenus(MathDispObj rightClickObject)
      {
         // Runs in scales mode, where the highlight is the scaled symbol. Right-clicking that
         // symbol or line gives the direction menu, and other symbols or lines leave CurrentMenu
         // as it was. Parameters and groups get an add/remove menu, whose first argument is true
         // when the object is not yet in ScalesTo.
         switch (rightClickObject)
         {
            case SymStrObj s when rightClickObject == highlightChild:
               ViewModel.CurrentMenu = rightClickObject == HighlightChild ? RenderingEditorScalingSymbolContextMenu.Menu : null;
               RenderingEditorScalingSymbolContextMenu.Update(s.ScalesTo.Direction);
               break;
            case PelvetroLineObj l when rightClickObject == highlightChild:
               ViewModel.CurrentMenu = rightClickObject == HighlightChild ? RenderingEditorScalingSymbolContextMenu.Menu : null;
               RenderingEditorScalingSymbolContextMenu.Update(l.ScalesTo.Direction);
               break;
            case SymStrObj:
            case PelvetroLineObj:
               break;
            case ParamDispObj:
               ViewModel.CurrentMenu = RenderingEditorScaleParameterContextMenu.Menu;
               // In this mode HighlightChild is the symbol being scaled, so the cast holds
               // whenever scales mode was entered with a SymObj.
               var highlightParent = (SymObj)HighlightChild;
               RenderingEditorScaleParameterContextMenu.Update(!highlightParent.ScalesTo.Contains(rightClickObject), highlightParent.ScalesTo.Direction);
               break;
            case MathGroupObj:
               ViewModel.CurrentMenu = RenderingEditorGroupScalingContextMenu.Menu;
               var highlightGroupParent = (SymObj)HighlightChild;
               RenderingEditorGroupScalingContextMenu.Update(!highlightGroupParent.ScalesTo.Contains(rightClickObject), highlightGroupParent.ScalesTo.Direction);
               break;
            default:
               ViewModel.CurrentMenu = null;
               break;
         }
      }

      private void SetupNormalContextMenus(MathDispObj rightClickObject)
      {
         // Symbols and lines get a menu that knows whether a scaling node exists. Parameters get
         // the copy or original menu, groups get no menu, and empty space gets the canvas menu.
         switch (rightClickObject)
         {
            case SymStrObj s:
               ViewModel.CurrentMenu = RenderingEditorSymbolContextMenu.Menu;
               RenderingEditorSymbolContextMenu.Update(EditorTree.HasScalingNode(s));
               break;
            case PelvetroLineObj l:
               ViewModel.CurrentMenu = RenderingEditorLineContextMenu.Menu;
               RenderingEditorLineContextMenu.Update(EditorTree.HasScalingNode(l));
               break;
            case ParamDispObj p:
               ViewModel.CurrentMenu = p.IsCopy ? RenderingEditorParameterCopyContextMenu.Menu : RenderingEditorParameterContextMenu.Menu;
               break;
            case MathGroupObj:
               ViewModel.CurrentMenu = null;
               break;
            default:
               ViewModel.CurrentMenu = RenderingEditorCanvasContextMenu.Menu;
               break;
         }
      }

      internal void MouseDown(object sender, MouseButtonEventArgs e)
      {
         // A right press also selects, like a left press, except in scales mode, where
         // right-clicks only feed the context menus.
         if (e.ChangedButton == MouseButton.Left)
            LeftMouseDown(e);
         else if (e.ChangedButton == MouseButton.Right && Mode != EditGraphicMode.eg_Scales)
            LeftMouseDown(e);
      }

      private void LeftMouseDown(MouseButtonEventArgs e)
      {
         // A press outside the canvas clears the highlight and the tree selection and leaves the
         // centerline and scales modes. The event is always marked handled.
         if (e.OriginalSource is RenderingCanvas canvas)
            MouseDownOnCanvas(e, canvas);
         else
         {
            HighlightChild = null;
            EditorTree.SetSelected((MathDispObj)null);
            if (Mode == EditGraphicMode.eg_CenterLine || Mode == EditGraphicMode.eg_Scales)
               SetNormalMode();
         }
        
         e.Handled = true;
      }

      private void MouseDownOnCanvas(MouseButtonEventArgs e, RenderingCanvas canvas)
      {
         if (!canvas.IsFocused)
            canvas.Focus();
         // In scales mode, clicking a parameter or group toggles its membership in the highlighted
         // symbol's ScalesTo. Clicking a symbol flips that symbol's direction between horizontal
         // and vertical. Clicking empty space, or a parameter or group when the highlight is not a
         // SymObj, does nothing.
         if (Mode == EditGraphicMode.eg_Scales)
         {
            Point p = e.GetPosition(canvas);
            var expPoint = canvas.PositionInExpression(p);
            MathDispObj mathDispObj = highlightGroup.SelectedChild(expPoint);
            switch (mathDispObj)
            {
               case ParamDispObj param when highlightChild is SymObj highlightedSymObj && highlightedSymObj.ScalesTo != null:
                  {
                     if (highlightedSymObj.ScalesTo.Contains(param))
                        RemoveFromScaling(param);
                     else
                        AddToScaling(param);
                     break;
                  }
               case MathGroupObj group when highlightChild is SymObj highlightedSymObj && highlightedSymObj.ScalesTo != null:
                  {
                     if (highlightedSymObj.ScalesTo.Contains(group))
                        RemoveFromScaling(group);
                     else
                        AddToScaling(group);
                     break;
                  }
               case SymObj symObj:
                  {
                     if (symObj.ScalesTo.Direction == HorVerType.Horizontal)
                        symObj.ScalesTo.Direction = HorVerType.Vertical;
                     else if (symObj.ScalesTo.Direction == HorVerType.Vertical)
                        symObj.ScalesTo.Direction = HorVerType.Horizontal;

                     PropertiesObject = BuildPropertyObject(highlightChild);
                     SetupDisplayMode();
                     ((REDisplayTextContent)EditorTree.Selected).UpdateData();

                     PropertiesObject = BuildPropertyObject(highlightChild);
                     SetupDisplayMode();
                     Changed = true;

                     break;
                  }
            }
         }
         else
         {
            // A double click goes to MouseDoubleClick. A single click selects a different child of
            // the highlight group, while clicking empty space or the current highlight keeps the
            // selection.
            if (e.ClickCount == 2)
            {
               Point p = e.GetPosition(canvas);
               var exprPos = canvas.PositionInExpression(p);
               MouseDoubleClick(exprPos);
            }
            else
            {
               if (!e.Handled)
               {
                  Point p = e.GetPosition(canvas);
                  var exprPos = canvas.PositionInExpression(p);
                  var child = highlightGroup.SelectedChild(exprPos);
                  if (child != highlightChild && child != null)
                  {
                     HighlightChild = child;
                     EditorTree.SetSelected(highlightChild);
                  }
               }
            }
         }
      }

      public void MouseDoubleClick(Point exprPosition)
      {
         // ChildAt on EditedObject.Group is tried first. When it finds nothing, SelectedChild is
         // used, and a non-empty group found that way yields its first child, which is how a
         // double click reaches into a group. A second double click on the current highlight opens
         // the symbol editor, which acts only on a SymStrObj.
         var child = EditedObject.Group.ChildAt(exprPosition);
         if (child == null)
         {
            child = EditedObject.Group.SelectedChild(exprPosition);
            if (child is MathGroupObj grp && grp.Count > 0)
            {
               child = grp[0];
            }
         }

         if (child == HighlightChild)
         {
            // In scales and centerline modes the tree selection is set again before the editor
            // opens.
            if (Mode == EditGraphicMode.eg_Scales || Mode == EditGraphicMode.eg_CenterLine)
               EditorTree.SetSelected(child);
            EditSymbol();
         }
         else
         {
            HighlightChild = child;
            EditorTree.SetSelected(highlightChild);
         }
      }

      internal void PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         // Plain arrows move by 1.0 and Ctrl+arrows by 0.1, and Up is negative y, so y grows
         // downward. Any other combination of modifiers is ignored. Escape is marked handled only
         // when it ended line drawing.
         var modifiers = e.KeyboardDevice.Modifiers;
         switch (modifiers)
         {
            case ModifierKeys.None:
               switch (e.Key)
               {
                  case Key.Escape:
                     e.Handled = EscapeKey();
                     break;
                  case Key.Up:
                     e.Handled = MoveHighlight(0, -largeMove);
                     break;
                  case Key.Down:
                     e.Handled = MoveHighlight(0, largeMove);
                     break;
                  case Key.Right:
                     e.Handled = MoveHighlight(largeMove, 0);
                     break;
                  case Key.Left:
                     e.Handled = MoveHighlight(-largeMove, 0);
                     break;
               }
               break;
            case ModifierKeys.Control:
               switch (e.Key)
               {
                  case Key.Up:
                     e.Handled = MoveHighlight(0, -smallMove);
                     break;
                  case Key.Down:
                     e.Handled = MoveHighlight(0, smallMove);
                     break;
                  case Key.Right:
                     e.Handled = MoveHighlight(smallMove, 0);
                     break;
                  case Key.Left:
                     e.Handled = MoveHighlight(-smallMove, 0);
                     break;
               }
               break;
         }
      }
      #endregion
   }
}
