/*
 * Describes the focused content as a Content(type, name, properties, data) expression so a test
 * can compare UI state. Each part comes from its own helper. The type comes from the content's
 * class, and the name from the container member or the content's string form. The properties are
 * an EditMode equation plus an Autocomplete equation for editable content, and the data comes from
 * ToSymData. Properties and data pass through AdjustParameters, which collapses an empty or
 * one-item list. The content is read on the calling thread; uiContext is not used.
 */
using System.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class UITestGetActive : UITestStep
    {
        public UITestGetActive(MathInfo expr) : base(expr)
        {
        }

        protected override void ValidateExpr()
        {
            valid = expr.ParameterCount == 0;
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            var activeContent = UICommon.FocusedContent;
            // With no focused content nothing is built and the step result is null.
            if (activeContent != null)
            {
                var contentType = GetContentType(activeContent);
                var name = GetName(activeContent);
                var properties = GetProperties(activeContent);
                var data = GetData(activeContent);

                return new MathInfo(NamesUITest.Content, MathCommon.GetParameters(contentType, name, properties, data), null, Predefined.TypeObject, typeComparer: activeContent.TypeComparer);
            }
            return null;
        }

        /// <summary>
        /// The checks run in this order, and any other content falls back to the generic name
        /// Content. Type names are registered in the Local scope.
        /// </summary>
        private MathInfo GetContentType(ContentBase content)
        {
            if (content is DocumentModuleContent)
                return BuildNameExpr("Document Module", content.TypeComparer);
            if (content is UnitTestContent)
                return BuildNameExpr("Unit Test Module", content.TypeComparer);
            if (content is ObjectModuleContent)
                return BuildNameExpr("Object Module", content.TypeComparer);
            return BuildNameExpr("Content", content.TypeComparer); 
        }

        /// <summary>
        /// A container is named after its member, so a member called Main gives the name Main;
        /// other content uses its ToString text.
        /// </summary>
        private MathInfo GetName(ContentBase content)
        {
            var containerContent = content as ContainerContentBase;
            if (containerContent != null)
                return BuildContainerExpression(containerContent);
            return BuildNameExpr(content.ToString(), content.TypeComparer);
        }

        private static MathInfo BuildNameExpr(string name, ITypeComparer typeComparer)
        {
            return new MathInfo(MathCommon.NameList.RegisterName(name, "Local"), null, null, Predefined.TypeObject, typeComparer: typeComparer);
        }

        /// <summary>
        /// Starts from an empty PlainList. EditMode is always added, while Autocomplete is added
        /// only for editable content. A non-editable content therefore has one item, and
        /// AdjustParameters returns that lone EditMode equation instead of a list.
        /// </summary>
        private MathInfo GetProperties(ContentBase content)
        {
            var properties = new MathInfo(NamesCore.PlainList, null, null, Predefined.TypeObject, typeComparer: content.TypeComparer);
            properties = properties.Add(ToPelvetroEditMode(content));
            
            var editableContent = content as EditableContentBase;
            if (editableContent != null)
                properties = properties.Add(ToPelvetroAutocompleteStatus(editableContent));

            return AdjustParameters(properties);
        }

        /// <summary>
        /// The member's name is registered in the Local scope, the same scope BuildNameExpr uses
        /// for type names.
        /// </summary>
        private MathInfo BuildContainerExpression(ContainerContentBase containerContent)
        {
            var typeComparer = containerContent.TypeComparer;
            return new MathInfo(MathCommon.NameList.RegisterName(containerContent.Container.Member.Name, "Local"), null, null, Predefined.TypeObject, typeComparer: typeComparer);
        }

        /// <summary>
        /// Maps the content's EditType to a UITest-scope name and pairs it as EditMode = value; for
        /// example, EditType.Name gives EditMode = Name.
        /// </summary>
        private MathInfo ToPelvetroEditMode(ContentBase content)
        {
            var typeComparer = content.TypeComparer;
            var editing = string.Empty;
            switch (content.EditMode)
            {
                case EditType.Expression:
                    editing = "Expression";
                    break;
                case EditType.Name:
                    editing = "Name";
                    break;
                case EditType.Text:
                    editing = "Text";
                    break;
            }

            var leftExpr = BuildNameExpression("EditMode", typeComparer);
            var rightExpr = BuildNameExpression(editing, typeComparer);
            return BuildEqualExpression(leftExpr, rightExpr, typeComparer);
        }

        /// <summary>
        /// Yields Autocomplete = Open when AutoComplete.IsOpen is true, and Autocomplete = Closed
        /// otherwise.
        /// </summary>
        private MathInfo ToPelvetroAutocompleteStatus(EditableContentBase editableContent)
        {
            var typeComparer = editableContent.TypeComparer;
            var status = "Closed";
            if (editableContent.AutoComplete.IsOpen)
                status = "Open";

            var leftExpr = BuildNameExpression("Autocomplete", typeComparer);
            var rightExpr = BuildNameExpression(status, typeComparer);
            return BuildEqualExpression(leftExpr, rightExpr, typeComparer);
        }

        /// <summary>
        /// Wraps ToSymData's items in a PlainList so AdjustParameters can collapse it: no items
        /// give CoreNone, and a single item is returned on its own.
        /// </summary>
        private MathInfo GetData(ContentBase content)
        {
            return AdjustParameters(new MathInfo(NamesCore.PlainList, content.ToSymData(), null, Predefined.TypeObject, typeComparer:content.TypeComparer));
        }

        /// <summary>
        /// Unlike BuildNameExpr, this registers in the UITest scope and is used for property names
        /// and their values.
        /// </summary>
        private static MathInfo BuildNameExpression(string name, ITypeComparer typeComparer)
        {
            return new MathInfo(MathCommon.NameList.RegisterName(name, "UITest"), null, null, Predefined.TypeObject, typeComparer: typeComparer);
        }

        /// <summary>
        /// Equations are typed as Boolean, while every other expression built here is typed as an
        /// object.
        /// </summary>
        private static MathInfo BuildEqualExpression(MathInfo leftExpr, MathInfo rightExpr, ITypeComparer typeComparer)
        {
            return new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(leftExpr, rightExpr), null, Predefined.TypeBool, typeComparer: typeComparer);
        }

        /// <summary>
        /// Normalises a list. Zero parameters become CoreNone, one parameter becomes that element,
        /// and two or more stay a list. For example, a list holding EditMode = Text and
        /// Autocomplete = Open stays a two-item list.
        /// </summary>
        private static MathInfo AdjustParameters(MathInfo result)
        {
            if (result.ParameterCount == 0)
                return Predefined.CoreNone;
            if (result.ParameterCount == 1)
                return result.Parameter(1);
            return result;
        }
    }
}
