/*
 * Exposes a TypeInferencerContent to a WPF view: items come straight from the content, and once a
 * TypeInferencerView is connected, its items control becomes the keyboard focus target.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Pelvetro.Engine;
using Pelvetro.DataController;
using Exceptionless;

namespace Pelvetro.WPF
{
    public class TypeInferencerViewModel : KeyViewModelBase
    {
        readonly TypeInferencerContent content;
        TypeInferencerView typeInferenceDoc;

        public ObservableCollection<TypeInferencerItemViewModel> Items
        {
            get
            {
                // Returns the content's own collection instance, so bound views see changes made
                // through the content.
                return content.Items;
            }
        }

        public override ContentBase Content
        {
            get { return content; }
        }

        public override FrameworkElement KeyboardFocusedControl
        {
            get
            {
                // Stays null until Connect receives a TypeInferencerView, so no focus target
                // exists before then.
                if (typeInferenceDoc != null)
                    return typeInferenceDoc.typeInferenceItemsControl;
                return null;
            }
        }

        public TypeInferencerViewModel(TypeInferencerContent content)
        {
            this.content = content;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Other element types are ignored, and base.Connect is skipped for them.
            if (frameworkElement is TypeInferencerView c)
            {
                base.Connect(frameworkElement);
                typeInferenceDoc = c;
            }
        }
    }
}
