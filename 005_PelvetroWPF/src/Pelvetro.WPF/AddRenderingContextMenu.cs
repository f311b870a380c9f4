/*
 * Base for context menus that show an "Add rendering..." submenu and, in some menus, an item that
 * adds or removes a rendering function. Each subclass creates the addRendering item in Setup, and
 * addFunction where it needs it. The Update methods then rebuild those items from the selected
 * object before the menu is shown. The submenu gets one entry for each step as parameters are
 * stripped from the object.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Linq;
using System.Windows.Controls;

namespace Pelvetro.WPF;

public abstract class AddRenderingContextMenu : SymContextMenu
{
    protected MenuItem addRendering;
    protected MenuItem addFunction;

    internal void Update(ObjectModuleRenderingGroupContent group)
    {
        UpdateAddFunction(group);
        UpdateAddRendering(group.ObjectItem);
    }

    protected void UpdateAddFunction(ObjectModuleRenderingGroupContent group)
    {
        if (addFunction is not null)
        {
            // Exactly two parameters selects the remove command; any other count, including zero,
            // selects add.
            addFunction.Command = group.RenderingDefinitionExpr.ParameterCount == 2 ?
                CommandList.RemoveRenderingFunctionCommand :
                CommandList.AddRenderingFunctionCommand;
        }
    }

    protected void UpdateAddRendering(ObjectModuleItem objectItem)
    {
        // The submenu is cleared first so repeated openings don't pile up entries. There is no
        // null check, so addRendering must already exist from Setup.
        addRendering.Items.Clear();
        addRendering.Command = null;
        int pmtCount = objectItem.Item.TypeDefinition.ParameterCount;
        if (objectItem.Item.TypeDefinition.IsListObject)
        {
            //List objects only implement properties with two parameters, so there 
            //is no need to display more parameter options
            pmtCount = 2;
        }
        MathOnlyObj mathOnly = new MathOnlyObj(objectItem.Item.NameID, pmtCount);
        while (true)
        {
            MenuItem item = new()
            {
                Header = mathOnly.ToString(),
                Command = CommandList.AddRenderingCommand,
                CommandParameter = mathOnly.ParameterCount,
                IsEnabled = true
            };
            addRendering.Items.Add(item);
            // Each pass adds an entry and then strips the last MathOnlyObj element. The loop ends
            // when LastOrDefault gives no MathOnlyObj, for example when nothing is left. Three
            // MathOnlyObj elements therefore give four entries.
            if (mathOnly.LastOrDefault() is not MathOnlyObj last)
            {
                break;
            }
            mathOnly.Remove(last);
        }
    }
}
