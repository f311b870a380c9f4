/*
 * Drops an editing mode that no longer fits once the highlight has changed, and is the base for
 * content that has a painted position. A name edit falls back to NonEdit when the content can't be
 * edited or can't be in name mode. A text edit falls back only when it can't be edited. The new
 * mode is applied through UpdateEditMode, and the return value reports whether anything changed.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Windows;

namespace Pelvetro.WPF
{
  public abstract class PositionedContent : ContentBase
  {
    public abstract PositionedPaintObj PositionedObject { get; }

    protected PositionedContent(ContentBase parentContent) : base(parentContent)
    { }

    internal abstract Point GetNearestPointInExpr(Point position);


    public bool EditModeAfterChangeHighlight()
    {
      EditType newMode = EditMode;

      switch (EditMode)
      {
        case EditType.NameEdit:
          if (!Editable)
            newMode = EditType.NonEdit;
          // CanBeNameMode returns false unless a subclass overrides it, so by default NameEdit
          // always becomes NonEdit here.
          if (!CanBeNameMode(TypeComparer))
            newMode = EditType.NonEdit;
          break;
        case EditType.TextEdit:
          if (!Editable)
            newMode = EditType.NonEdit;
          break;
        case EditType.NonEdit:
          break;
      }
      // Only a real change reaches UpdateEditMode; for example, TextEdit on editable content keeps
      // its mode and returns false.
      if (newMode != EditMode)
      {
        UpdateEditMode(newMode, false, true);
        return true;
      }
      return false;
    }

    public virtual bool CanBeNameMode(ITypeComparer typeComparer)
    {
      return false;
    }
  }
}
