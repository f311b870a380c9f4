/*
 * Wraps engine math objects and name ids in small WPF view-model types. Bullet and numbering
 * styles each hold a MathOnlyObj, and name items pair an integer id with display text. A name item
 * gets its text from the caller, or from a one-parameter DisplayName property on the id's object
 * definitions when a data provider is given, and otherwise from the shared name list. Equality and
 * hashing use only the id, and the font family and typeface items inherit that identity.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Reflection;
using System.Windows.Media;

namespace Pelvetro.WPF
{
    public class BulletType
    {
        public string BulletChar;
        public MathOnlyObj BulletExpr;

        public BulletType(MathOnlyObj bulletTypeExpr)
        {
            BulletExpr = bulletTypeExpr;

            // BulletChar is set only for text expressions and stays null for any other bullet
            // expression.
            if (BulletExpr.NameID == NamesText.Text)
            {
                BulletChar = BulletExpr.Properties.GetText();
            }
        }
    }

    public class NumberingType
    {
        public MathOnlyObj NumberingExpr;

        public NumberingType(MathOnlyObj numberingTypeExpr)
        {
            NumberingExpr = numberingTypeExpr;
        }
    }

    public class NameItemViewModel : MathNotifyBase
    {
        public string Name { get; set; }
        public int NameID;

        public NameItemViewModel(int nameId, string name)
        {
            NameID = nameId;
            Name = name;
        }

        public NameItemViewModel(int nameId, IDataProvider dataProvider = null)
        {
            NameID = nameId;

            if (dataProvider != null)
            {
                IObjectTypeList list = dataProvider.GetObjectDefinitionList(nameId);
                if (list != null)
                {
                    // Each matching DisplayName overwrites Name, so the last match across all
                    // definitions and properties wins.
                    foreach (IObjectDefinition objectDef in list.Items)
                    {
                        foreach (Pelvetro.Engine.ObjectProperty property in objectDef.GetProperties())
                        {
                            if (property.Expression.NameID == Pelvetro.Engine.NamesProperties.DisplayName && property.Expression.ParameterCount == 1)
                            {
                                MathOnlyObj textObj = property.Expression.Parameter(1);
                                Name = textObj.Properties.GetText();
                            }
                        }
                    }
                }
            }

            // Name is still null here when no provider was given, the list was null or no property
            // matched.
            if (Name == null)
            {
                Name = Pelvetro.Engine.MathCommon.NameList.GetName(nameId);
            }
        }

        /// <summary>
        /// Returning the id keeps hashing consistent with Equals, so items with equal ids but
        /// different names collide and compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return NameID;
        }

        public override bool Equals(object obj)
        {
            return obj is NameItemViewModel && ((NameItemViewModel)obj).NameID == NameID;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class FontFamilyItemViewModel : NameItemViewModel
    {
        public FontFamily Font { get; set; }

        /// <summary>
        /// The index becomes the NameID, so it alone decides equality between font items.
        /// </summary>
        public FontFamilyItemViewModel(int index, string name, FontFamily font)
            : base(index, name)
        {
            Font = font;
        }
    }

    public class FontTypefaceItemViewModel : NameItemViewModel
    {
        public FamilyTypeface Typeface { get; set; }

        public FontTypefaceItemViewModel(int index, string name, FamilyTypeface typeface)
            : base(index, name)
        {
            Typeface = typeface;
        }
    }
}
