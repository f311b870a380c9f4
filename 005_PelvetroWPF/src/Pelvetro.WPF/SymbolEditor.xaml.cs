/*
 * A dialog for editing a symbol string held in the SymbolEditorContent passed in as its
 * DataContext. The OK button accepts only a non-empty symbol, and the Unicode button appends the
 * character for a hexadecimal code point typed into a text box.
 */
using System.Windows;
using System.Globalization;

namespace Pelvetro.WPF;

public partial class SymbolEditor : Window {
    SymbolEditorContent GetEditorContent() => (SymbolEditorContent)this.DataContext;

    public SymbolEditor(SymbolEditorContent data) {
        InitializeComponent();

        this.DataContext = data;
    }

    private void ButtonOk_Click(object sender, RoutedEventArgs e) {
        if (GetEditorContent().Symbol.Length > 0) {
            DialogResult = true;
        } else
            MessageBox.Show("The symbol can't be an empty string", "Error in Symbol Editor");
    }
    private void ButtonUnicode_Click(object sender, RoutedEventArgs e) {
        var data = GetEditorContent();
        // Surrogates D800–DFFF and values above 10FFFF are rejected because char.ConvertFromUtf32
        // throws on them; "1F600" becomes a two-char surrogate pair.
        if (int.TryParse(textBoxUnicode.Text.Trim(), NumberStyles.HexNumber, null, out int codePoint)
            && codePoint >= 0 && codePoint <= 0x10FFFF && (codePoint < 0xD800 || codePoint > 0xDFFF)) {
            string unicodeString = char.ConvertFromUtf32(codePoint);
            data.Symbol += unicodeString;
        } else {
            MessageBox.Show("Please enter a valid hexadecimal Unicode value.", "Invalid Input");
        }
    }
}
