/*
 * Exposes the version list and location name read-only to bindings. SelectedItem writes straight
 * into the content, where the dialog's caller reads it back.
 */
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    public class SelectLocationVersionViewModel : ViewModelBase
    {
        private readonly SelectLocationVersionContent content;

        public override ContentBase Content => content;
        public string LocationName => content.LocationName;
        public List<string> Items => content.Items;

        public string SelectedItem
        {
            get => content.SelectedItem;
            set => content.SelectedItem = value;
        }

        public SelectLocationVersionViewModel(SelectLocationVersionContent content)
        {
            this.content = content;
        }
    }
}
