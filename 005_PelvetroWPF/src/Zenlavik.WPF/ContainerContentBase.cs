/*
 * Ties a content node to one MemberContainer. Container then comes from this node instead of being
 * looked up through the parent chain. The notation ID is read from the data provider for that
 * container. Container commands that pass through without a container are given this one before
 * they travel further up.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public abstract class ContainerContentBase : ContentBase
    {
        protected MemberContainer container;
        public override Engine.MemberContainer Container { get { return container; } }

        /// <summary>
        /// DataProvider is still inherited from the parent chain, so this node must sit under a
        /// parent that supplies a provider.
        /// </summary>
        public override int NotationID { get { return DataProvider.GetNotationID(container); } }
        public ContainerContentBase(Engine.MemberContainer container, ContentBase parentContent)
            : base(parentContent)
        {
            this.container = container;
        }

        protected override void UpdateCommand(IActionCommand command)
        {
            base.UpdateCommand(command);
            // A container that is already set is kept, so a command raised deeper in the tree
            // keeps the container closest to where it started.
            if (command is ActionCommandContainer containerCommand && containerCommand.Container == null)
                containerCommand.Container = Container;
        }

        public override string ToString()
        {
            // The null check uses the field, and the read goes through the Container property,
            // which returns that same field.
            string of = container != null ? Container.Member.Name : "(null)";
            return $"ContainerContentBase - {of}";
        }
    }
}
