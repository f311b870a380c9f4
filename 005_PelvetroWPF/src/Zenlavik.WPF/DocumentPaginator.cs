/*
 * Presents a module's view as a printable document of one page. The page count is computed once in
 * the constructor and is always 1. GetPage returns the module content's View as the page visual
 * for any page number it is given, and Source returns null.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlavik.WPF
{
  public class PelvetroDocumentPaginator : DocumentPaginator
  {

    readonly int pageCount;
    readonly ModuleContentBase documentSource;

    public string DocumentTitle { get; set; }
    public Thickness PageMargin { get; set; }

    public override Size PageSize { get; set; }
    public override bool IsPageCountValid { get { return true; } }
    public override int PageCount { get { return pageCount; } }
    public override IDocumentPaginatorSource Source { get { return null; } }

    public PelvetroDocumentPaginator(ModuleContentBase documentSource, string documentTitle, Size pageSize, Thickness pageMargin)
    {
      this.documentSource = documentSource;
      this.DocumentTitle = documentTitle;
      this.PageSize = pageSize;
      this.PageMargin = pageMargin;

      pageCount = CalculatePageCount();

    }

    private int CalculatePageCount()
    {
      return 1;
    }
    public override DocumentPage GetPage(int pageNumber)
    {
      return new DocumentPage(documentSource.View);
    }

  }
}
