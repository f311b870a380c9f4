using System.Windows;
using System.Windows.Documents;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
  /// <summary>
  /// Paginator that hands the module's view to printing as a document with a fixed page count.
  /// </summary>
  public class SymDocumentPaginator : DocumentPaginator
  {
    #region Private fields
    private readonly int pageCount;

    private readonly ModuleContentBase documentSource;

    #endregion Private fields

    #region Public properties

    /// <summary>
    /// Title of the document.
    /// </summary>
    public string DocumentTitle { get; set; }

    /// <summary>
    /// Margin of the page.
    /// </summary>
    public Thickness PageMargin { get; set; }

    /// <summary>
    /// Sets/gets page size (WPF DIPs, i.e. 1 DIP = 1/96 inch)
    /// </summary>
    public override Size PageSize { get; set; }

    #endregion Public properties

    #region Public interface

    /// <summary>
    ///   Sets/gets whether page count is valid
    /// </summary>
    /// <value>true if page count is valid, false otherwise</value>
    public override bool IsPageCountValid
    {
      // The count is fixed in the constructor, so it is always reported as final.
      get { return true; }
    }

    /// <summary>
    ///   Sets/gets total page count
    /// </summary>
    /// <value>Total page count</value>
    public override int PageCount
    {
      get { return pageCount; }
    }

    /// <summary>
    ///   Sets/gets paginated content
    /// </summary>
    /// <value>paginated content</value>
    public override IDocumentPaginatorSource Source
    {
      // No paginator source backs this document; pages come only from GetPage.
      get { return null; }
    }

    public SymDocumentPaginator(ModuleContentBase documentSource, string documentTitle, Size pageSize, Thickness pageMargin)
    {
      this.documentSource = documentSource;
      DocumentTitle = documentTitle;
      PageSize = pageSize;
      PageMargin = pageMargin;
      pageCount = CalculatePageCount();
    }

    #endregion Public interface

    #region Private methods

    /// <summary>
    /// Always one page, whatever the page size, margin or content.
    /// </summary>
    private int CalculatePageCount()
    {
      return 1;
    }

    public override DocumentPage GetPage(int pageNumber)
    {
      // Every page number gives a page that shows the module's whole view.
      var page = new DocumentPage(documentSource.View);
      return page;
    }

    #endregion Private methods
  }
}
