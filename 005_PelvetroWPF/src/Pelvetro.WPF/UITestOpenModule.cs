/*
 * Opens a module by name, of the one member type that the factory passes in. ExecuteValid searches
 * the active link list entries of that type for a member whose name equals the argument. On the UI
 * thread it then adds a new container around a clone of that member to the link list and shows it
 * through the form manager.
 */
using System;
using System.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class UITestOpenModule : UITestStep
    {
        private readonly MathInfo moduleName;
        private readonly MemberType whichMember;
        private IDataProvider dataProvider;

        public UITestOpenModule(MathInfo expr, MemberType whichMember) : base(expr)
        {
            if (valid)
            {
                moduleName = expr.Parameter(1);
                this.whichMember = whichMember;
            }
        }

        protected override void ValidateExpr()
        {
            if (expr.ParameterCount == 1)
            {
                valid = true;
            }
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            this.dataProvider = dataProvider;
            // Names are compared by exact string equality, and the first matching module is
            // opened.
            var name = MathCommon.NameList.GetName(moduleName.NameID);
            var modules = dataProvider.Doc.ActiveLinkList.GetByType(whichMember);
            foreach (var module in modules)
            {
                if (module.Member.Name == name)
                {
                    uiContext.Send(OpenContainer, module);
                    return expr;
                }
            }

            // Thrown directly on the calling thread rather than stored in ex, so it passes out of
            // Execute as is.
            throw new Exception($"Module {name} was not found");
        }

        private void OpenContainer(object state)
        {
            try
            {
                var toCopy = state as MemberContainer;
                if (toCopy != null)
                {
                    // The view receives a new container wrapping a cloned member, not the
                    // container that was found in the link list.
                    var container = new MemberContainer(toCopy.Member.CloneMe());
                    dataProvider.Doc.ActiveLinkList.Add(null, container);
                    dataProvider.FormManager.ViewContainer(container, true);
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
        }
    }
}
