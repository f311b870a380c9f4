/*
 * Defines the shared shape of an autocomplete list. Subclasses fill NameList in Update, refresh
 * item visuals in UpdateRendering, and write the chosen item back in ApplyResult. The base holds
 * the expression content the list was built for. GetAutocompleteLocator turns that content's
 * highlighted sub-expression into a locator used to place the popup. SetupResult prepares a chosen
 * expression so the right part of it is highlighted after insertion.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    internal abstract class AutocompleteListBase
    {
        /// <summary>
        /// Reports how far the list has got with building; each subclass decides where this value
        /// is stored.
        /// </summary>
        public abstract AutocompleteStatus Status { get; protected set; }


        public abstract bool ShowAllVisible { get; }

        /// <summary>
        /// Defaults to false; a subclass overrides it when its list can hold items that the Show
        /// all option would reveal.
        /// </summary>
        internal virtual bool ShowAllEnabled
        {
            get { return false; }
        }

        public virtual bool ShortcutsEnabled
        {
            get { return false; }
        }

        public MathExpressionContent Content
        {
            get { return exprContent; }
        }

        protected MathExpressionContent exprContent;

        /// <summary>
        /// True as soon as any item in NameList reports a rendering change; an empty list gives
        /// false.
        /// </summary>
        public virtual bool RenderingChanged
        {
            get { return NameList.FirstOrDefault(item => item.RenderingChanged) != null; }
        }


        /// <summary>
        /// Items shown in the popup, in display order. Update rebuilds it, and the index that
        /// Update returns refers to a position in it.
        /// </summary>
        public List<AutocompleteItemContent> NameList = new List<AutocompleteItemContent>();


        #region Constructor

        public AutocompleteListBase(MathExpressionContent exprContent)
        {
            this.exprContent = exprContent;
        }

        #endregion


        #region Object Locator

        /// <summary>
        /// With no expression content the result is null. When a sub-expression exists, its
        /// position is recorded as a location relative to the highlight expression so the locator
        /// can find it again later; otherwise an empty location is used.
        /// </summary>
        public virtual ILocator GetAutocompleteLocator(EditableContentBase docContent)
        {
            if (exprContent != null)
            {
                MathLocation location = (exprContent.SubExpr != null) ? MathLocation.Create(exprContent.HighlightExpression.MathExpr, exprContent.SubExpr.MathExpr) : new MathLocation();
     
                return new ExpressionLocator(exprContent, location, docContent);
            }

            return null;
        }

        #endregion


        #region Overridable

        public abstract int Update(string selectedName, AutocompleteSettings settings, Canceler cancel);
        public abstract void ApplyResult(AutocompleteItemContent selectedContent);

        public abstract void UpdateRendering();
        
        internal virtual void UpdateOnSettingsChange()
        {}

        #endregion

        /// <summary>
        /// Highlights an empty box found by name in the result, so editing continues inside it;
        /// with no empty box, the whole result is highlighted instead. The same object is modified
        /// in place and returned.
        /// </summary>
        protected MathOnlyObj SetupResult(MathOnlyObj result)
        {
            // if result is an emptyBox, highlight it
            MathOnlyObj emptyBox = result.GetByName(NamesCore.EmptyBox);
            if (emptyBox == null)
            {
                result.SetHighlightProperty();
            }
            else
            {
                emptyBox.SetHighlightProperty();
            }
            return result;
        }

        protected void ClearNameList()
        {
            NameList.Clear() ;
        }
    }
}
