/*
 * Keeps the object-definition section of the properties panel in step with the current expression.
 * On each update it resolves the sub-expression's name to a registered object definition, or
 * builds an inferred one when none is registered, then takes the name, namespace and type
 * expression from it. It also collects the property expressions of every matching definition.
 * Displays are rebuilt only when the type expression or the property list actually differs, and
 * the view model is then told to re-read its bound values.
 */
using System.Collections.ObjectModel;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF;

public class ObjDefPropertiesContent : ContentBase
{
    public bool Visible { get; private set; }
    public string Name { get; private set; }
    public string Namespace { get; private set; }
    public bool InferredDef { get; private set; }
    /// <summary>
    /// Rebuilt only when the definition's type expression differs from the one already shown; stays
    /// null until the first update that has a sub-expression.
    /// </summary>
    public MathExpressionContent? TypeExpression;

    /// <summary>
    /// Holds the rendered, read-only property expressions. When the definitions have no properties
    /// it holds one "(none)" text entry instead of being empty.
    /// </summary>
    private readonly ViewModelList<MathExpressionViewModel, MathExpressionContent> definedPropertyExpressions;

    public ObservableCollection<MathExpressionViewModel> DefinedPropertyExpressions
    {
        get { return definedPropertyExpressions.Items; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public ObjDefPropertiesContent(ContentBase parentContent) : base(parentContent)
    {
        Visible = false;
        definedPropertyExpressions = new ViewModelList<MathExpressionViewModel, MathExpressionContent>();

        ViewModel = new ObjectDefPropertiesViewModel(this);
    }

    public override void Shutdown()
    {
        definedPropertyExpressions.Shutdown();
        TypeExpression?.Shutdown();

        base.Shutdown();
    }

    internal void Update(IPropertiesInfo info)
    {
        // Any other kind of properties info hides the section, and the previously built displays
        // are left in place.
        if (info is ExprPropertiesInfo exprPropertiesInfo)
        {
            UpdateObjDefProperties(exprPropertiesInfo);
        }
        else
        {
            Visible = false;
        }

        // Runs on both paths, so bindings refresh even when the section has just been hidden.
        PropertyChanged();
    }

    private void PropertyChanged()
    {
        if (ViewModel != null)
        {
            // Visible and the property collection are not announced here; only the scalar values
            // and the inferred/defined label are.
            ViewModel.OnPropertyChanged(nameof(Name));
            ViewModel.OnPropertyChanged(nameof(Namespace));
            ViewModel.OnPropertyChanged(nameof(TypeExpression));
            ViewModel.OnPropertyChanged(nameof(ObjectDefPropertiesViewModel.UndefinedDefinition));
        }
    }

    private void UpdateObjDefProperties(ExprPropertiesInfo info)
    {
        MathInfo exprInfo = info.SubExprInfo;

        // With no sub-expression nothing changes, and Visible keeps whatever value it had before.
        if (exprInfo != null)
        {
            IObjectDefinition definition;

            IObjectTypeList objDefList = TypeComparer.GetObjectDefinitionList(exprInfo.NameID);

            if (objDefList != null)
            {
                // Name, namespace and type come from the first registered definition only, while
                // the property list further down draws on every definition in the list.
                definition = objDefList.Items.FirstOrDefault();
                InferredDef = false;
            }
            else // display inferred definition
            {
                definition = new InferredObjectDefinition(exprInfo.NameID);
                InferredDef = true;
            }

            Name = MathCommon.NameList.GetName(definition.NameID);
            Namespace = MathCommon.NameList.GetNamespaceName(definition.NameID);

            // Skipping the rebuild when IsSameAs matches avoids regenerating and re-rendering the
            // same type display on every update.
            if (TypeExpression == null || !definition.TypeDefinition.TypeDefinition.IsSameAs(TypeExpression.HighlightExpression.MathExpr))
            {
                TypeExpression = new MathExpressionContent(definition.TypeDefinition.TypeDefinition, null, this);
                TypeExpression.GenerateDisplay(true);
                TypeExpression.RenderVisuals(RenderType.Immediate);
            }

            // ToList runs the lazy iterator once, so the same objects are both compared and
            // rendered.
            var properties = GetDefinedPropertyExpressions(exprInfo).ToList();

            if (PropertiesChanged(properties))
            {
                this.definedPropertyExpressions.Clear();

                foreach (var property in properties)
                {
                    var propertyContent = new MathExpressionContent(property, null, this);
                    propertyContent.GenerateDisplay(true);
                    propertyContent.RenderVisuals(RenderType.Immediate);
                    // Property displays are only for viewing here, so editing is turned off on
                    // each one.
                    propertyContent.SetEditable(false);
                    this.definedPropertyExpressions.Add(propertyContent);
                }
            }

            Visible = true;
        }
    }

    /// <summary>
    /// Compares by position, so reordering counts as a change. For example, shown [a, b] against
    /// new [a, c] has equal counts, passes index 0, then fails IsSameAs at index 1 and returns
    /// true, so the whole list is rebuilt.
    /// </summary>
    private bool PropertiesChanged(List<MathOnlyObj> properties)
    {
        if (properties.Count != definedPropertyExpressions.Count)
        {
            return true;
        }
        else
        {
            for (int i = 0; i < properties.Count; ++i)
            {
                var p1 = definedPropertyExpressions[i].HighlightExpression.MathExpr;
                var p2 = properties[i];

                if (!p1.IsSameAs(p2))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Yields lazily and looks the name up again rather than reusing the definition chosen by the
    /// caller. It walks every definition in the list and yields a copy of each property expression
    /// with its highlight cleared.
    /// </summary>
    private IEnumerable<MathOnlyObj> GetDefinedPropertyExpressions(MathInfo exprInfo)
    {
        bool none = true;

        IObjectTypeList objTypeList = TypeComparer.GetObjectDefinitionList(exprInfo.NameID);

        if (objTypeList != null)
        {
            foreach (var objDef in objTypeList.Items)
            {
                foreach (ObjectProperty prop in objDef.GetProperties())
                {
                    none = false;

                    var propExpr = new MathOnlyObj(prop.Expression);
                    propExpr.ClearHighlight();
                    yield return propExpr;
                }
            }
        }

        // The flag stays true when there is no definition list or when no definition has any
        // property, and in both cases a single "(none)" text object is yielded.
        if (none)
        {
            var none1 = new MathOnlyObj(NamesText.Text);
            none1.Properties.SetText("(none)");
            yield return none1;
        }
    }
}
