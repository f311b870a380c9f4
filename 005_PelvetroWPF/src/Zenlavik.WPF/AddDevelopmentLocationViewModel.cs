/*
 * Exposes the name, URL and development directory of an AddDevelopmentLocationContent as bindable
 * properties. Every getter and setter reads or writes the wrapped content object directly, so that
 * object holds the state and this class stores none of its own.
 */
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
  public class AddDevelopmentLocationViewModel : ViewModelBase
  {
    protected AddDevelopmentLocationContent content;

    public string LocationName
    {
      get { return content.LocationName; }
      set { content.LocationName = value; }
    }

    public string LocationURL
    {
      get { return content.LocationURL; }
      set { content.LocationURL = value; }
    }

    public string DevelopmentDirectory
    {
      get { return content.DevelopmentDirectory; }
      set { content.DevelopmentDirectory = value; }
    }

    public override ContentBase Content
    {
      get { return content; }
    }

    public AddDevelopmentLocationViewModel(AddDevelopmentLocationContent content)
    {
      this.content = content;
    }
  }
}
