// Stand-in for AvalonDock's XmlLayoutSerializer and LayoutSerializationCallbackEventArgs
// (Xceed.Wpf.AvalonDock.Layout.Serialization), which are not served here. The layout is written as XML:
// <LayoutRoot> holding the root <LayoutPanel> and <FloatingWindows>; panels hold <LayoutPanel>,
// <LayoutDocumentPane> and <LayoutAnchorablePane>; panes hold <LayoutDocument>/<LayoutAnchorable> with
// their Title and ContentId. Contents are not written: on reading, LayoutSerializationCallback is raised for
// each document and anchorable so that the caller hands back its content (the content that had the same
// ContentId before is offered first).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>
    /// AvalonDock's arguments derive from CancelEventArgs, so a handler can cancel and have that
    /// content closed; this stub has no Cancel, and every read content stays in the layout, with a
    /// null Content if the handler gives none.
    /// </summary>
    public class LayoutSerializationCallbackEventArgs : EventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        public LayoutContent Model { get; }

        public object Content { get; set; }
    }

    public class XmlLayoutSerializer
    {
        private const string FloatingWindowsName = "FloatingWindows";

        public XmlLayoutSerializer(DockingManager manager)
        {
            Manager = manager;
        }

        public DockingManager Manager { get; }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        /// <summary>
        /// AvalonDock also offers overloads for a Stream, an XmlWriter or a file path; this stub
        /// writes only to a TextWriter.
        /// </summary>
        public void Serialize(TextWriter writer)
        {
            var root = Manager.Layout;
            var element = new XElement(nameof(LayoutRoot),
                Write(root.RootPanel),
                new XElement(FloatingWindowsName, root.FloatingPanes.Select(Write)));
            writer.Write(element.ToString());
        }

        /// <summary>
        /// AvalonDock also reads from a Stream, an XmlReader or a file path; this stub reads only
        /// from a TextReader.
        /// </summary>
        public void Deserialize(TextReader reader)
        {
            var element = XElement.Load(reader);
            var previousContents = Manager.Layout.Descendents().OfType<LayoutContent>()
                .Where(c => c.ContentId != null && c.Content != null)
                .GroupBy(c => c.ContentId)
                .ToDictionary(g => g.Key, g => g.First().Content);

            var root = new LayoutRoot();
            if (element.Element(nameof(LayoutPanel)) is XElement panelElement)
                root.RootPanel = (LayoutPanel)Read(panelElement);
            foreach (var paneElement in element.Element(FloatingWindowsName)?.Elements() ?? Enumerable.Empty<XElement>())
                if (Read(paneElement) is LayoutAnchorablePane pane)
                    root.FloatingPanes.Add(pane);

            foreach (var model in root.Descendents().OfType<LayoutContent>().ToList())
            {
                previousContents.TryGetValue(model.ContentId ?? string.Empty, out var previous);
                var args = new LayoutSerializationCallbackEventArgs(model, previous);
                LayoutSerializationCallback?.Invoke(this, args);
                model.Content = args.Content;
            }
            Manager.Layout = root;
        }

        private static XElement Write(ILayoutElement layoutElement)
        {
            switch (layoutElement)
            {
                case LayoutPanel panel:
                    return new XElement(nameof(LayoutPanel),
                        new XAttribute(nameof(panel.Orientation), panel.Orientation),
                        DockSize(panel),
                        panel.Children.Select(Write));
                case LayoutDocumentPane documentPane:
                    return new XElement(nameof(LayoutDocumentPane), DockSize(documentPane), documentPane.Children.Select(Write));
                case LayoutAnchorablePane anchorablePane:
                    return new XElement(nameof(LayoutAnchorablePane), DockSize(anchorablePane), anchorablePane.Children.Select(Write));
                case LayoutAnchorable anchorable:
                    return new XElement(nameof(LayoutAnchorable), ContentAttributes(anchorable),
                        Attribute(nameof(anchorable.FloatingLeft), anchorable.FloatingLeft),
                        Attribute(nameof(anchorable.FloatingTop), anchorable.FloatingTop),
                        Attribute(nameof(anchorable.FloatingWidth), anchorable.FloatingWidth),
                        Attribute(nameof(anchorable.FloatingHeight), anchorable.FloatingHeight));
                case LayoutContent document:
                    return new XElement(nameof(LayoutDocument), ContentAttributes(document));
                default:
                    return null;
            }
        }

        private static IEnumerable<XAttribute> ContentAttributes(LayoutContent content)
        {
            if (content.Title != null)
                yield return new XAttribute(nameof(content.Title), content.Title);
            if (content.ContentId != null)
                yield return new XAttribute(nameof(content.ContentId), content.ContentId);
            yield return new XAttribute(nameof(content.IsSelected), content.IsSelected);
            yield return new XAttribute(nameof(content.CanClose), content.CanClose);
        }

        private static XAttribute DockSize(LayoutElement element) => Attribute("DockSize", element.DockSize);

        private static XAttribute Attribute(string name, double value) => new XAttribute(name, value.ToString(CultureInfo.InvariantCulture));

        private static double Number(XElement element, string name, double defaultValue) =>
            double.TryParse((string)element.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        private static ILayoutElement Read(XElement element)
        {
            LayoutElement layoutElement;
            switch (element.Name.LocalName)
            {
                case nameof(LayoutPanel):
                    var panel = new LayoutPanel();
                    if (Enum.TryParse((string)element.Attribute(nameof(panel.Orientation)), out Orientation orientation))
                        panel.Orientation = orientation;
                    foreach (var child in element.Elements().Select(Read).OfType<ILayoutPanelElement>())
                        panel.Children.Add(child);
                    layoutElement = panel;
                    break;
                case nameof(LayoutDocumentPane):
                    var documentPane = new LayoutDocumentPane();
                    foreach (var child in element.Elements().Select(Read).OfType<LayoutContent>())
                        documentPane.Children.Add(child);
                    layoutElement = documentPane;
                    break;
                case nameof(LayoutAnchorablePane):
                    var anchorablePane = new LayoutAnchorablePane();
                    foreach (var child in element.Elements().Select(Read).OfType<LayoutAnchorable>())
                        anchorablePane.Children.Add(child);
                    layoutElement = anchorablePane;
                    break;
                case nameof(LayoutAnchorable):
                    layoutElement = ReadContent(element, new LayoutAnchorable
                    {
                        FloatingLeft = Number(element, nameof(LayoutAnchorable.FloatingLeft), 0),
                        FloatingTop = Number(element, nameof(LayoutAnchorable.FloatingTop), 0),
                        FloatingWidth = Number(element, nameof(LayoutAnchorable.FloatingWidth), 0),
                        FloatingHeight = Number(element, nameof(LayoutAnchorable.FloatingHeight), 0)
                    });
                    break;
                case nameof(LayoutDocument):
                    layoutElement = ReadContent(element, new LayoutDocument());
                    break;
                default:
                    return null;
            }
            layoutElement.DockSize = Number(element, "DockSize", layoutElement.DockSize);
            return layoutElement;
        }

        private static LayoutContent ReadContent(XElement element, LayoutContent content)
        {
            content.Title = (string)element.Attribute(nameof(content.Title));
            content.ContentId = (string)element.Attribute(nameof(content.ContentId));
            content.IsSelected = (bool?)element.Attribute(nameof(content.IsSelected)) ?? false;
            content.CanClose = (bool?)element.Attribute(nameof(content.CanClose)) ?? true;
            return content;
        }
    }
}
