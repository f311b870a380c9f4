/*
 * Gives bindings read-only access to the validation report text that PositionerValidationContent
 * builds.
 */
namespace Zenlavik.WPF
{
    public class PositionerValidationViewModel : ViewModelBase
    {
        private readonly PositionerValidationContent content;

        public override ContentBase Content => content;
        public string ValidationNotes => content.ValidationNotes;

        public PositionerValidationViewModel(PositionerValidationContent content)
        {
            this.content = content;
        }
    }
}
