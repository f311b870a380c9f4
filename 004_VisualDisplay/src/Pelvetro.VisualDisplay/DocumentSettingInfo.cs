/*
 * Reduces a settings expression to only the notation, parent-content and reference-list-ID
 * settings, and pulls the active notation out of it. The constructor filters the input through
 * SimplifyDocumentSettings, then runs ParseSetting on each remaining setting, and falls back to
 * the standard notation when none was found. Equality and hashing look only at the notation, the
 * filtered settings and the optional required type.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public class DocumentSettingInfo
    {
        public MathOnlyObj Notation { get; private set; }
        public MathOnlyObj DocumentSettings { get; private set; }
        public MathInfo RequiredType { get; private set; }

        public DocumentSettingInfo()
        {
            Notation = new MathOnlyObj(NamesNotation.Standard);
            DocumentSettings = new MathOnlyObj(NamesCore.None);
            RequiredType = null;
        }

        /// <summary>
        /// documentSettings must not be null, since its NameID is read first. If several notation
        /// settings survive the filter, each overwrites Notation in turn, so the last one in list
        /// order wins.
        /// </summary>
        public DocumentSettingInfo(MathOnlyObj documentSettings, MathInfo requiredType=null)
        {
            DocumentSettings = SimplifyDocumentSettings(documentSettings);
            RequiredType = requiredType;

            if (DocumentSettings.NameID == NamesCode.List)
            {
                foreach (MathOnlyObj setting in DocumentSettings)
                {
                    ParseSetting(setting);
                }
            }
            else
            {
                ParseSetting(DocumentSettings);
            }

            // Notation starts out null in this constructor and is only assigned by a notation
            // setting with exactly one parameter.
            if (Notation == null) Notation = new MathOnlyObj(NamesNotation.Standard);
        }

        /// <summary>
        /// A list becomes a new list of the items IsIncluded accepts, and a single setting is kept
        /// as is or replaced by None. For example, a list of a notation setting and one other
        /// setting filters to a one-item list, which is then unwrapped to the notation setting
        /// itself. A list whose items are all rejected stays an empty list rather than None.
        /// </summary>
        private static MathOnlyObj SimplifyDocumentSettings(MathOnlyObj documentSettings)
        {
            MathOnlyObj returnValue = null;
            if (documentSettings.NameID == NamesCode.List)
            {
                returnValue = new MathOnlyObj(NamesCode.List);
                foreach (MathOnlyObj itm in documentSettings)
                {
                    if (IsIncluded(itm)) returnValue.Add(itm);
                }
            }
            else if (IsIncluded(documentSettings)) returnValue = documentSettings;

            if (returnValue == null) return new MathOnlyObj(NamesCore.None);
            if (returnValue.NameID == NamesCode.List && returnValue.ParameterCount == 1) return returnValue.Parameter(1);
            return returnValue;
        }

        private static bool IsIncluded(MathOnlyObj setting)
        {
            if (setting.NameID == NamesSettings.NotationSetting) return true;
            if (setting.NameID == NamesSettings.ParentContentSetting) return true;
            if (setting.NameID == NamesSettings.ReferenceListIDSetting) return true;

            return false;
        }

        private void ParseSetting(MathOnlyObj setting)
        {
            // Settings with any other name or parameter count leave Notation unchanged.
            if (setting.NameID == NamesSettings.NotationSetting &&
                setting.ParameterCount == 1)
            {
                Notation = new MathOnlyObj(setting.Parameter(1));
            }
        }

        public override bool Equals(object obj)
        {
            DocumentSettingInfo other = obj as DocumentSettingInfo;
            if (other != null)
            {
                if (!Notation.IsSameAs(other.Notation)) return false;
                if (!DocumentSettings.IsSameAs(other.DocumentSettings)) return false;

                // A required type on only one side makes the objects unequal, while two null
                // required types count as a match.
                if (RequiredType != null || other.RequiredType != null)
                {
                    if (RequiredType == null) return false;
                    if (other.RequiredType == null) return false;
                    if (!RequiredType.IsSameAs(other.RequiredType)) return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sums the part hashes, adding the required type only when present, over the same three
        /// parts Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            int returnValue = Notation.GetHashCode();
            returnValue += DocumentSettings.GetHashCode();
            if (RequiredType != null) returnValue += RequiredType.GetHashCode();

            return returnValue;
        }
    }


   
}
