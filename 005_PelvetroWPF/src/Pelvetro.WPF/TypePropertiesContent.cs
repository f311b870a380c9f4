/*
 * Holds the type-relations section of the properties panel: four lists of subtype, parent type,
 * instance-of and instance type expressions, plus a category taken from the selected
 * sub-expression's object definition. Each update clears all four lists, recomputes the category,
 * and then tells the view model to re-read the per-list visibilities. Visible is worked out from
 * the category together with the list counts.
 */
using System.Collections.ObjectModel;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

public class TypePropertiesContent : ContentBase
{
    /// <summary>
    /// Keeps its last value when an update finds no sub-expression or no definition.
    /// </summary>
    private TypeCategory category;

    protected ViewModelList<MathExpressionViewModel, MathExpressionContent> subtypes;
    protected ViewModelList<MathExpressionViewModel, MathExpressionContent> parentTypes;
    protected ViewModelList<MathExpressionViewModel, MathExpressionContent> instanceOfList;
    protected ViewModelList<MathExpressionViewModel, MathExpressionContent> instanceTypes;

    public bool Visible
    {
        // Explicit types show if any of three lists has entries, generic types only when instance
        // types exist, and every other category is hidden. For example, an explicit type with zero
        // subtypes, one parent type and zero instance-of entries is visible.
        get
        {
            switch (category)
            {
                case TypeCategory.ExplicitType:
                    return subtypes.Count > 0 || parentTypes.Count > 0 || instanceOfList.Count > 0;
                case TypeCategory.GenericType:
                    return instanceTypes.Count > 0;
                default:
                    return false;
            }
        }
    }

    public ObservableCollection<MathExpressionViewModel> Subtypes
    {
        get { return subtypes.Items; }
    }

    public ObservableCollection<MathExpressionViewModel> ParentTypes
    {
        get { return parentTypes.Items; }
    }

    public ObservableCollection<MathExpressionViewModel> InstanceOfList
    {
        get { return instanceOfList.Items; }
    }

    public ObservableCollection<MathExpressionViewModel> InstanceTypes
    {
        get { return instanceTypes.Items; }
    }

    public TypePropertiesContent(ContentBase parentContent) : base(parentContent)
    {
        subtypes = new ViewModelList<MathExpressionViewModel, MathExpressionContent>();
        parentTypes = new ViewModelList<MathExpressionViewModel, MathExpressionContent>();
        instanceOfList = new ViewModelList<MathExpressionViewModel, MathExpressionContent>();
        instanceTypes = new ViewModelList<MathExpressionViewModel, MathExpressionContent>();

        ViewModel = new TypePropertiesViewModel(this);
    }

    public override void Shutdown()
    {
        subtypes.Shutdown();
        parentTypes.Shutdown();
        instanceOfList.Shutdown();
        instanceTypes.Shutdown();

        base.Shutdown();
    }

    internal void Update(IPropertiesInfo info)
    {
        // Clearing first means lists from the previous selection never linger, even when the new
        // info is not an ExprPropertiesInfo.
        Clear();

        if (info is ExprPropertiesInfo exprPropertiesInfo)
        {
            UpdateTypeProperties(exprPropertiesInfo);
        }

        PropertyChanged();
    }

    private void Clear()
    {
        subtypes.Clear();
        parentTypes.Clear();
        instanceOfList.Clear();
        instanceTypes.Clear();
    }

    private void UpdateTypeProperties(ExprPropertiesInfo exprPropertiesInfo)
    {
#pragma warning disable IDE0074 // Use compound assignment
        if (exprPropertiesInfo.SubExprInfo != null)
        {
            IObjectDefinition objDef = TypeComparer.GetObjectDefinition(exprPropertiesInfo.SubExprInfo);

            if (objDef != null)
            {
                // Any definition that is not a type is filed as Object, which Visible treats as
                // hidden.
                if (objDef.IsType)
                {
                    category = TypeCategory.ExplicitType;
                }
                else
                {
                    category = TypeCategory.Object;
                }
            }
        }
#pragma warning restore IDE0074 // Use compound assignment
    }

    private void PropertyChanged()
    {
        if (ViewModel != null)
        {
            // Raised on every update because each visibility depends on a list count that Clear
            // has just reset.
            ViewModel.OnPropertyChanged(nameof(TypePropertiesViewModel.SubtypesVisibility));
            ViewModel.OnPropertyChanged(nameof(TypePropertiesViewModel.ParentTypesVisibility));
            ViewModel.OnPropertyChanged(nameof(TypePropertiesViewModel.InstanceTypesVisibility));
        }
    }
}
