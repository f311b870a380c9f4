/*
 * Exports the selected expressions of the current document module to a text file. Execute calls
 * WriteExportFile, which checks that the container's member carries export information. It then
 * asks Export to build the output by running the ExportModule command function, whose module
 * settings have their exporter entry forced to the configured exporter by GetSettings and
 * FindExporter. Before writing, it asks the user about overwriting an existing file, then writes
 * one text line for each child of the returned expression. The ExportFileResult outcome is finally
 * mapped onto the command's Result and Status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public class ExportModuleCommand : ActionCommandContainer
    {
        private readonly EditableContentBase docContent;

        /// <summary>
        /// Looked up again on every access; null when the container's member is not a
        /// DocumentModule, which WriteExportFile checks before anything else.
        /// </summary>
        private ExportModuleInfo Info
        {
            get
            {
                DocumentModule moduleMember = docContent.Container.Member as DocumentModule;
                if (moduleMember == null) return null;
                return moduleMember.ExportInfo;
            }
        }

        public ExportModuleCommand(EditableContentBase content)
            : base(ActionCommandType.Export)
        {
            this.docContent = content;
        }

        public override void Execute()
        {
            try
            {
                // WriteExportFile records its own error text in ErrorMessage; this switch only
                // turns its outcome into Result and Status.
                switch (WriteExportFile())
                {
                    case ExportFileResult.Completed:
                        // A completed export reports Yes only when the export information is
                        // flagged as changed.
                        Result = Info.Changed ? ActionCommandResult.Yes : ActionCommandResult.No;
                        Status = ActionCommandStatus.Complete;
                        break;
                    case ExportFileResult.Error:
                        Result = ActionCommandResult.No;
                        Status = ActionCommandStatus.Error;
                        break;
                    case ExportFileResult.Cancelled:
                        Result = ActionCommandResult.No;
                        Status = ActionCommandStatus.Cancelled;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception that escapes the export marks the command as failed, and Result
                // keeps whatever value it already had.
                ErrorMessage = $"Exception during export: {e.Message}";
                Status = ActionCommandStatus.Error;
            }
        }

        /// <summary>
        /// Returns Completed only after the file has been written and Error when writing throws; a
        /// null Info, a null result from Export, or a declined overwrite all return Cancelled.
        /// </summary>
        public ExportFileResult 
        WriteExportFile()
        {
            if (Info == null)
            {
                ErrorMessage = "There is no export information for this module";
                Status = ActionCommandStatus.Error;
            }
            else
            {
                // Export returns null whenever it could not produce an expression, after setting
                // ErrorMessage.
                MathOnlyObj exprsToExport = Export();
                if (exprsToExport != null)
                {
                    try
                    {
                        // The user is only asked when the target already exists; Cancel returns
                        // before the file is opened, and OK lets the writer below overwrite it.
                        if (File.Exists(Info.ExportFile.FullName))
                        {
                            if (System.Windows.MessageBox.Show($"The file \"{Info.ExportFile.FullName}\" already exists.  Replace this file?",
                                                               "Export file exists",
                                                               System.Windows.MessageBoxButton.OKCancel) ==
                                System.Windows.MessageBoxResult.Cancel)
                            {
                                return ExportFileResult.Cancelled;
                            }
                        }

                        // This StreamWriter constructor overwrites an existing file, and the using
                        // block closes it even if a write throws.
                        using (StreamWriter sw = new StreamWriter(Info.ExportFile.FullName))
                        {
                            foreach (MathOnlyObj item in exprsToExport)
                            {
                                sw.WriteLine(item.ToText());
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // File and writing errors are caught here and reported as Error instead of
                        // reaching the handler in Execute.
                        ErrorMessage = $"Error writing export file: {e.Message}";
                        return ExportFileResult.Error;
                    }

                    return ExportFileResult.Completed;
                }
            }

            return ExportFileResult.Cancelled;
        }

        /// <summary>
        /// A single selected item is exported as it is, several are wrapped together in one
        /// ContentList object, and an empty selection gives null with "No content to export". The
        /// ExportModule function is set up with the Expression and ModuleSettings parameters and
        /// the settings from GetSettings, then processes the expression; its result is wrapped in a
        /// new MathOnlyObj.
        /// </summary>
        private MathOnlyObj Export()
        {
            List<MathOnlyObj> selected = docContent.GetExportList().ToList();
            MathOnlyObj exprsToExport = null;
            if (selected.Count == 1)
            {
                exprsToExport = selected[0];
            }
            else if (selected.Count > 1)
            {
                exprsToExport = new MathOnlyObj(NamesActiveDotRegions.ContentList);
                foreach (MathOnlyObj item in selected)
                {
                    exprsToExport.Add(item);
                }
            }

            if (exprsToExport != null)
            {
                MathOnlyObj parameters = new MathOnlyObj(NamesProperties.CommandParameters)
                {
                    new MathOnlyObj(NamesProperties.Expression), 
                    new MathOnlyObj(NamesProperties.ModuleSettings)
                };
                CommandFunctionInfo exportFunction = new CommandFunctionInfo(NamesCore.ExportModule, this.Controller);
                exportFunction.Update(parameters, null);

                // Module settings are applied to the function before ProcessExpression runs.
                MathOnlyObj settings = GetSettings();
                exportFunction.UpdateModuleSettings(settings);
                MathInfo result = exportFunction.ProcessExpression(exprsToExport, this.Controller);
                // A reported function error takes precedence over checking the result, so a
                // function that fails always yields null with its error text.
                if (exportFunction.ErrorMessage.HasError)
                {
                    ErrorMessage = exportFunction.ErrorMessage.BuildErrorString();
                    return null;
                }
                else
                {
                    if (result != null)
                    {
                        return new MathOnlyObj(result);
                    }
                    ErrorMessage = $"The CopyText function for exporter '{Info.Exporter}' did not return an export expression" ;
                    return null;
                }
            }
            else
            {
                ErrorMessage = "No content to export";
            }

            return exprsToExport;
        }

        /// <summary>
        /// Starts from the document's module settings and makes the exporter setting hold
        /// Info.Exporter. An ExporterSetting found anywhere by FindExporter has the node at its
        /// location replaced, and when none is found a new one is appended at the top level.
        /// </summary>
        private MathOnlyObj GetSettings()
        {
            MathOnlyObj rtn = docContent.BuildModuleSettings();

            MathLocation exporterLocation = FindExporter(rtn, new MathLocation());
            if (exporterLocation == null)
            {
                rtn.Add(new MathOnlyObj(NamesSettings.ExporterSetting) { MathCommon.NewText(Info.Exporter) });
            }
            else
            {
                MathOnlyObj exporterSetting = exporterLocation.Get(rtn);
                MathOnlyObj newExporterSetting = MathCommon.NewText(Info.Exporter);
                exporterSetting.ReplaceBy(newExporterSetting);
            }

            return rtn;
        }

        /// <summary>
        /// Depth-first search that returns the location of the first ExporterSetting node with
        /// exactly one parameter. Locations of children are built by extending currentLoc, and null
        /// means no such node exists in the tree.
        /// </summary>
        private MathLocation FindExporter(MathOnlyObj expr, MathLocation currentLoc)
        {
            if (expr.NameID == NamesSettings.ExporterSetting && expr.ParameterCount == 1)
            {
                return currentLoc.Add(0);
            }

            for (int i = 0; i < expr.ParameterCount; i++)
            {
                // Parameter is called with 1 through ParameterCount, while the location is
                // extended with the loop index i.
                MathLocation resultLoc = FindExporter(expr.Parameter(i + 1), currentLoc.Add(i));
                if (resultLoc != null)
                {
                    return resultLoc;
                }
            }

            return null;
        }
    }
}
