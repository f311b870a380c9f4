using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF;

/// <summary>
/// Data of the Symbol Editor dialog: the symbol string being edited and the styles it is drawn with;
/// gives back the symbol string rendering expression that a rendering's symbol is built from.
/// </summary>
public class SymbolEditorContent : MathNotifyBase {
    private readonly MathOnlyObj stylesAndClasses;
    private string symbol;

    public string Symbol {
        get => symbol;
        set {
            symbol = value;
            // Raises the change notification on every set, even when the value is unchanged.
            OnPropertyChanged(nameof(Symbol));
        }
    }

    /// <summary>A new symbol, drawn in the symbols style.</summary>
    public SymbolEditorContent(MathOnlyObj notation, IDataProvider dataProvider) {
        // A new symbol starts as an empty string, never null.
        symbol = string.Empty;
        stylesAndClasses = new MathOnlyObj(NamesStyleSheets.Symbols);
    }

    /// <summary>Edits the text of an existing symbol, keeping its styles.</summary>
    public SymbolEditorContent(SymStrObj sym, MathOnlyObj notation, IDataProvider dataProvider) {
        // Null text becomes empty, and missing styles fall back to the symbols style sheet, so
        // GetRenderingExpr always has a style object to build with.
        symbol = sym.DisplayText ?? string.Empty;
        stylesAndClasses = sym.StylesAndClasses ?? new MathOnlyObj(NamesStyleSheets.Symbols);
    }

    /// <summary>
    /// Wraps the current text in its styles first, then turns that text into the symbol string.
    /// </summary>
    public MathOnlyObj GetRenderingExpr() {
        return NamesRenderingDefinition.BuildSymbolString(MathCommon.BuildText(Symbol, stylesAndClasses));
    }
}
