using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Pelvetro.Engine;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace Pelvetro.WPF
{
    /// <summary>
    /// A tool window (form) of the UIManager: its title, id and content, where it is shown,
    /// the anchorable that shows it while it is open and where it was when it closed.
    /// The view of the content is built once, on first use: the user control named like the content
    /// (XxxContent is shown by XxxView or Xxx), with the content's view model as its data context.
    /// </summary>
    public class FormInfo
    {
        // contents whose view is not named after them
        private static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>
        {
            { nameof(DocumentExplorerContent), typeof(ExplorerTreeView) }
        };

        private UserControl userControl;

        public string Title { get; }
        public string ID { get; }
        public ContentBase Content { get; }
        public AnchorableShowStrategy ShowStrategy { get; }
        public MemberType MemberType { get; }
        public LayoutAnchorable Form { get; set; }
        public LayoutAnchorableParentInfo FormPosition { get; set; }

        public UserControl UserControl => userControl ??= BuildView();

        public FormInfo(string title, string id, ContentBase content, AnchorableShowStrategy showStrategy, MemberType memberType)
        {
            Title = title;
            ID = id;
            Content = content;
            ShowStrategy = showStrategy;
            MemberType = memberType;
        }

        private UserControl BuildView()
        {
            var viewType = FindViewType(Content.GetType());
            if (viewType == null)
                throw new InvalidOperationException($"No view found for {Content.GetType().Name} ({Title})");

            var view = (UserControl)Activator.CreateInstance(viewType);
            view.DataContext = Content.ViewModel;
            Content.ViewModel?.Connect(view);
            return view;
        }

        private static Type FindViewType(Type contentType)
        {
            if (viewTypes.TryGetValue(contentType.Name, out var viewType))
                return viewType;

            var name = contentType.Name.EndsWith("Content") ? contentType.Name[..^"Content".Length] : contentType.Name;
            var views = typeof(FormInfo).Assembly.GetTypes()
                .Where(type => typeof(UserControl).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
            return views.FirstOrDefault(type => type.Name == name + "View") ?? views.FirstOrDefault(type => type.Name == name);
        }
    }
}
