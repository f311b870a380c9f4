/*
 * Rewrites expression trees so that settings held as properties on a term become explicit
 * Settings(term, ...) wrappers, and reads the edit mode from module settings. AddTermSettings is
 * the shared step: it gathers a term's SettingProperty expressions and display-digit count into a
 * list, strips the Setting properties, and wraps the term. AddRenderingSettings applies this step
 * to a paragraph's direct parameters, wraps highlighted parameters, then runs type inference on
 * the result. AddHighlightSettings applies it over the whole tree, children before parents.
 */
using System.Collections.Generic;
using System.Linq;


namespace Pelvetro.Engine
{
    public static class SettingExpressions
    {
        public static MathInfo AddRenderingSettings(MathOnlyObj expr, ITypeComparer typeComparer)
        {
            foreach (var param in expr)
            {
                // IncludeRenderingSettings tests expr, not param, so for a Paragraph every direct
                // parameter is wrapped and for anything else none is.
                if (IncludeRenderingSettings(expr))
                {
                    AddTermSettings(param);
                }

                // Add semantic highlight info.
                if (expr.NameID == param.NameID && param.HasHighlightProperty())
                {
                    // A parameter that has the same NameID as its parent and carries a highlight
                    // property is replaced by Highlight(param).
                    var settingsValue = new MathOnlyObj(NamesSettings.Highlight) {param};
                    param.ReplaceBy(settingsValue);
                }
            }
            // The root term is wrapped last, after its parameters, whether or not it is a
            // paragraph.
            AddTermSettings(expr);
            return TypeInferencer.Inference(expr, typeComparer, null);
        }

        static bool IncludeRenderingSettings(MathOnlyObj expr)
        {
            return expr.NameID == NamesRegions.Paragraph;
        }

        public static void AddHighlightSettings(MathOnlyObj expr, ITypeComparer typeComparer)
        {
            if (expr.NameID == NamesSettings.Highlight || expr.NameID == NamesSettings.Highlight1)
            {
                // A highlight node with parameters recurses only into its first parameter and then
                // wraps itself. Parameters after the first are not visited.
                if (expr.ParameterCount > 0)
                {
                    AddHighlightSettings(expr.Parameter(1), typeComparer);
                    AddTermSettings(expr);
                    return;
                }
            }
            // Otherwise every parameter is processed before the node itself, giving a post-order
            // walk.
            foreach (var param in expr)
            {
                AddHighlightSettings(param, typeComparer);
            }

            AddTermSettings(expr);
        }
        
        static void AddTermSettings(MathOnlyObj expr)
        {
            // The list is built from the Setting properties before RemoveByType deletes them from
            // the term.
            var settingsExpr = BuildSettingsExpr(expr);

            expr.Properties.RemoveByType(PropertyType.Setting);

            // Example: one setting A gives Settings(expr, A), and settings A and B give
            // Settings(expr, List(A, B)). No settings and zero digits leave expr untouched.
            if (settingsExpr.ParameterCount == 1)
            {
                var newExpr = new MathOnlyObj(NamesSettings.Settings) {expr, settingsExpr.Parameter(1)};
                expr.ReplaceBy(newExpr);
            }
            else if (settingsExpr.ParameterCount > 0)
            {
                var newExpr = new MathOnlyObj(NamesSettings.Settings) {expr, settingsExpr};
                expr.ReplaceBy(newExpr);
            }
        }

        static MathOnlyObj BuildSettingsExpr(MathOnlyObj expr)
        {
            var settingsExpr = new MathOnlyObj(NamesCode.List);
            foreach (var settingProperty in expr.Properties.Items.Select(p => p as SettingProperty))
            {
                if (settingProperty != null)
                {
                    settingsExpr.Add(settingProperty.Expression);
                }
            }

            // A DisplayDigits(n) entry is added only when the term has a Value with a non-zero
            // Digits count, and it comes after any SettingProperty expressions.
            if (expr.Value != null)
            {
                var digits = expr.Value.Digits;
                
                if (digits != 0)
                {
                    var displayDigitsExpr = new MathOnlyObj(NamesSettings.DisplayDigits) { MathCommon.NewNumber(digits) };
                    settingsExpr.Add(displayDigitsExpr);
                }
            }

            return settingsExpr;
        }


        public static EditType GetEditMode(MathOnlyObj moduleSettings)
        {
            if (moduleSettings != null)
            {
                // Accepts either a List of settings, where the first EditModeSetting with exactly
                // one parameter wins, or a single EditModeSetting.
                if (moduleSettings.NameID == NamesCode.List)
                {
                    foreach (var setting in moduleSettings)
                    {
                        if (setting.NameID == NamesSettings.EditModeSetting && setting.ParameterCount == 1)
                        {
                            return GetEditType(setting.Parameter(1).NameID);
                        }
                    }
                }
                else if (moduleSettings.NameID == NamesSettings.EditModeSetting && moduleSettings.ParameterCount == 1)
                {
                    return GetEditType(moduleSettings.Parameter(1).NameID);
                }
            }

            // Null settings, no matching entry, or an entry with the wrong parameter count all
            // fall back to Expression mode.
            return EditType.Expression;
        }

        static EditType GetEditType(int editTypeNameId)
        {
            if (editTypeNameId == NamesSettings.ExpressionMode)
            {
                return EditType.Expression;
            }

            if (editTypeNameId == NamesSettings.NameMode)
            {
                return EditType.Name;
            }

            if (editTypeNameId == NamesSettings.TextMode)
            {
                return EditType.Text;
            }

            // Unknown mode names also map to Expression.
            return EditType.Expression;
        }
    }
}
