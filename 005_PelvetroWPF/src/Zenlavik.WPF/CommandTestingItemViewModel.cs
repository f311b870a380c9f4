/*
 * Shows a recorded command test in the Command Testing tree, reading name, status and error live
 * from its content and keeping no state of its own.
 */
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
   // A recorded command test in the tree of the Command Testing form
   public class CommandTestingItemViewModel : ViewModelBase
   {
      private readonly CommandTestingItemContent content;

      public override ContentBase Content => content;

      public string Name => content.Name;

      public CommandTestStatus Status => content.Status;

      public string Error => content.Error;

      /// <summary>
      /// NotRun, and any status other than Passed or Failed, shows the blank image.
      /// </summary>
      public string ImageSource => content.Status switch
      {
         CommandTestStatus.Passed => UICommon.GetImageString(ImageType.GreenCheck),
         CommandTestStatus.Failed => UICommon.GetImageString(ImageType.RedX),
         _ => UICommon.GetImageString(ImageType.Blank)
      };

      public CommandTestingItemViewModel(CommandTestingItemContent content)
      {
         this.content = content;
      }

      public override string ToString() => Name;
   }
}
