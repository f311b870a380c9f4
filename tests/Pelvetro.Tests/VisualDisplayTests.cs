using System.Globalization;
using Pelvetro.VisualDisplay;

namespace Pelvetro.Tests;

// Page layout of a document module (004_VisualDisplay): no WPF type is touched.
public class VisualDisplayTests
{
    [Fact]
    public void PageMarginsSurviveTheirXml()
    {
        var withWidth = new PageMargins(48, 10);
        var loaded = new PageMargins(0.0);
        loaded.FromXml(withWidth.ToXml());
        // The width of 10 is scaled by DPI to 960, the same scaling the default width gets below.
        Assert.Equal((48.0, 48.0, 48.0, 48.0, 960.0), (loaded.Left, loaded.Right, loaded.Top, loaded.Bottom, loaded.TotalPageWidth));

        // a page without its own width is saved with an empty TotalWidth and keeps the default width
        loaded.FromXml(new PageMargins(24).ToXml());
        Assert.Equal((24.0, PageMargins.DefaultPageWidth * PageMargins.DPI), (loaded.Left, loaded.TotalPageWidth));

        // saved margins load alike on a system whose decimal separator is a comma
        var culture = CultureInfo.CurrentCulture;
        // With "." as group separator, a culture-bound parse of "12.5" would not give 12.5.
        var commaCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        commaCulture.NumberFormat.NumberDecimalSeparator = ",";
        commaCulture.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = commaCulture;
        try
        {
            loaded.FromXml(new PageMargins(12.5).ToXml());
            Assert.Equal(12.5, loaded.Left);
        }
        finally
        {
            // Restored so later tests on this thread keep their culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void EffectiveMarginIsOnThePageOfThePositionOrTheNextWhenCloseToItsEdge()
    {
        var margins = new PageMargins(48, 10);   // page 960 wide, 864 between the margins

        // Right aligns at 48 + (960 − 2 × 48) = 912, and Center at 48 + 864 / 2 = 480.
        Assert.Equal(48 + 864, margins.EffectiveMargin(100, AlignmentType.Right));
        Assert.Equal(48 + 432, margins.EffectiveMargin(100, AlignmentType.Center));
        Assert.Equal(960 + 48, margins.EffectiveMargin(900, AlignmentType.Left));   // less than 200 before the page edge
    }
}
