/*
 * Wraps an AddLocalLocationContent for binding. Directory and LocationName read and write the
 * content's public fields directly, and Content returns that same object to the base class.
 */
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
  public class AddLocalLocationViewModel : ViewModelBase
  {
    protected AddLocalLocationContent content;

    public string Directory
    {
      get { return content.Directory; }
      set { content.Directory = value; }
    }
    public string LocationName
    {
      get { return content.LocationName; }
      set { content.LocationName = value; }
    }

    public override ContentBase Content
    {
      get { return content; }
    }

    public AddLocalLocationViewModel(AddLocalLocationContent content)
    {
      this.content = content;
    }
  }
}
