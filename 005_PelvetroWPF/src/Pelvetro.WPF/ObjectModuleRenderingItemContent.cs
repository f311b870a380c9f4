/*
 * Shows one rendering of an object's rendering group as an expression that cannot be edited in
 * place, built from the rendering and the group object's name ID. Edit opens a modal
 * RenderingEditor whose view model is connected only while the dialog is shown. An accepted edit
 * becomes an edit command, which is validated against the group's rendering definition and then
 * either processed or reported message by message. Deletion and the context menu both act through
 * the parent group content.
 */
using System.Windows;
using System.Windows.Controls;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF;

/// <summary>
///     One rendering of a rendering group: shows the object, with the number of parameters the rendering takes,
///     as the rendering draws it. Edited in the rendering editor.
/// </summary>
public class ObjectModuleRenderingItemContent : MathExpressionContent
{
    /// <summary>
    /// The as cast gives null for any other parent, and NameID, Edit and the context-menu handler
    /// all read through this property.
    /// </summary>
    private ObjectModuleRenderingGroupContent GroupContent => ParentContent as ObjectModuleRenderingGroupContent;

    public ObjectRendering Rendering { get; }

    public int NameID => GroupContent.ObjectItem.Item.NameID;

    /// <summary>
    /// The base gets the expression built for the parent object's name ID, the shared item menu and
    /// the parent, and the item is then made not editable.
    /// </summary>
    public ObjectModuleRenderingItemContent(ObjectRendering rendering, ObjectModuleRenderingGroupContent parentContent)
        : base(rendering.BuildRenderingExpr(parentContent.ObjectItem.Item.NameID), ObjectModuleRenderingItemContextMenu.Menu, parentContent)
    {
        Rendering = rendering;
        LeadingBox = ResourceManager.RenderingLeadBox;
        SetEditable(false);
    }

    public override void UpdateRendering()
    {
        SetRenderingChanged(true);
        base.UpdateRendering();
    }

    /// <summary>
    ///     Opens the rendering editor on this rendering; an accepted, valid edit replaces the rendering.
    /// </summary>
    internal void Edit()
    {
        var editorContent = new RenderingEditorContent(NameID, Rendering.RenderingGeneratorExpression, Rendering.ParameterCount, this);
        var editor = new RenderingEditor { DataContext = editorContent.ViewModel, Owner = Application.Current?.MainWindow };
        editorContent.ViewModel.Connect(editor);
        // ShowDialog returns a bool?, so only an explicit true counts; closing the window with
        // null or false drops the edit.
        bool accepted = editor.ShowDialog() == true;
        editorContent.ViewModel.Disconnect(editor);
        if (accepted)
        {
            var command = new ObjectModuleItemEditRendering(Rendering, editorContent.EditedObject.ToExpression(), this);
            // The command is built first so that it can validate itself, using the name of
            // parameter 1 of the group's rendering definition and the edited object.
            ChangeValidInfo validation = command.ValidateRendering(GroupContent.RenderingDefinitionExpr.Parameter(1).Name, editorContent.EditedObject);
            if (validation.Valid)
            {
                ProcessCommand(command);
            }
            else
            {
                foreach (IErrorMessage msg in validation)
                {
                    MessageBox.Show(msg.Text, "Invalid rendering", MessageBoxButton.OK);
                }
            }
        }
        // This runs whether the edit was accepted, rejected or invalid.
        editorContent.Shutdown();
    }

    internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        ObjectModuleRenderingItemContextMenu.Menu.Update(GroupContent);
    }

    internal override bool DeleteNoneBefore()
    {
        // The delete command goes through ProcessCommand, and true is reported afterwards.
        ProcessCommand(new ObjectModuleItemDeleteRendering(Rendering, GroupContent));
        return true;
    }
}
