/*
 * Key for reusing a rendering. It combines an expression with everything that changes how it is
 * drawn: its setting properties, an optional type error, the document settings and three flags.
 * The hash is computed once in the constructor. Equals compares each of these parts in depth, so
 * two keys match only when every part matches.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public class RenderingKey
    {
        public MathOnlyObj Expr { get; private set; }
        private readonly bool isFunction;
        private readonly bool isParameterOfGrid;
        private readonly List<MathOnlyObj> settingProperties = [];
        private readonly DocumentSettingInfo docSettings;
        private readonly bool renderTransparent;
        private readonly TypeErrorMessage errMsg;
        private readonly int hash;

        public RenderingKey(MathOnlyObj expr, DocumentSettingInfo docSettings, TypeErrorMessage errMsg, 
                            bool renderTransparent, bool isFunction, bool isParameterOfGrid)
        {
            this.docSettings = docSettings;
            this.errMsg = errMsg;
            this.renderTransparent = renderTransparent;
            this.isFunction = isFunction;
            this.isParameterOfGrid = isParameterOfGrid;
            // Setting properties are taken from the caller's expression, in the order they appear
            // in its property list.
            BuildSettingPropertyList(expr);

            Expr = new MathOnlyObj(expr);
            // The hash is computed last because it reads Expr and the settings list. These fields
            // do not change after construction, so the stored hash stays valid.
            hash = CalculateHash();
        }

        private void BuildSettingPropertyList(MathOnlyObj expr)
        {
            foreach(IProperty property in expr.Properties.Items)
            {
                if(property is SettingProperty setting)
                {
                    settingProperties.Add(setting.Expression);
                }
            }
        }

        int CalculateHash()
        {
            int newHash = Expr.GetRenderingHashCode();
            foreach(MathOnlyObj mathOnly in settingProperties)
            {
                // Summing ignores the order of the settings, while IsSameSettingProperties
                // compares them by position.
                newHash += mathOnly.GetHashCode();
            }
            if (errMsg != null) newHash += errMsg.GetHashCode();
            newHash += docSettings.GetHashCode();
            // Each flag adds its own constant, so keys that differ only in a flag usually get
            // different hashes.
            if (renderTransparent) newHash += 71615141;
            if (isFunction) newHash += 18437207;
            if (isParameterOfGrid) newHash += 124519431;
            return newHash;
        }

        public override int GetHashCode()
        {
            return hash;
        }

        public override bool Equals(object other)
        {
            return other is RenderingKey key && Equals(key);
        }

        public bool Equals(RenderingKey other)
        {
            if(other == null) return false;
            if (!IsSameSettingProperties(other)) return false;
            if (!Expr.IsSameAs(other.Expr)) return false;
            if (!Expr.IsPropertiesSameAs(other.Expr, false)) return false;
            // The error message counts only when present: both null passes, exactly one null
            // fails, and two messages must be IsSameAs.
            if(errMsg != null || other.errMsg != null)
            {
                if (errMsg == null) return false;
                if (other.errMsg == null) return false;
                if (!errMsg.IsSameAs(other.errMsg)) return false;
            }
            if (!docSettings.Equals(other.docSettings)) return false;
            if(renderTransparent != other.renderTransparent) return false;
            if(isFunction != other.isFunction) return false;
            if(isParameterOfGrid != other.isParameterOfGrid) return false;
            return true;
        }

        private bool IsSameSettingProperties(RenderingKey other)
        {
            // Lists of different length fail at once. Otherwise each setting must match the one at
            // the same position, so [a, b] against [b, a] fails.
            if (other.settingProperties.Count != settingProperties.Count) return false;
            for (int i = 0; i < settingProperties.Count; i++)
            {
                if (!settingProperties[i].IsSameAs(other.settingProperties[i])) return false;
            }
            return true;
        }

        public override string ToString()
        {
            return "RenderingKey : " + Expr.ToString();
        }
    }
}
