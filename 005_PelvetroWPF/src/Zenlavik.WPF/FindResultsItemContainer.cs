/*
 * A results-tree node for one member container; BuildSearchResults puts the container's expression
 * rows under it and puts it under its owner's document node.
 */
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public class FindResultsItemContainer : FindResultsItemContent
    {
        private readonly MemberContainer container;
        public override MemberContainer Container { get { return container; } }

        public override int Count
        {
            get
            {
                // Counts only the direct children, which are the expression rows.
                return Items.Count;
            }
        }

        public override string Name { get { return Container.Member.ToString(); } }
        public FindResultsItemContainer(MemberContainer container, FindReplaceMode mode, ContentBase parentContent) : base(mode, parentContent)
        {
            this.container = container;
            // With a null container no image is set.
            if (container != null)
            {
                ImageSource = UICommon.GetImageForMember(container.Member, true);
            }
            ViewModel = new FindResultsContainerViewModel(this);
        }

        /// <summary>
        /// Raises the notifications for the computed values after children are added, removed or
        /// rechecked.
        /// </summary>
        public void Update()
        {
            ViewModel.OnPropertyChanged("Name");
            ViewModel.OnPropertyChanged("Count");
            ViewModel.OnPropertyChanged("IsSelected");
        }

    }
}
