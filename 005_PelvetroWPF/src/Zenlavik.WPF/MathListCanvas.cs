/*
 * Displays a bound collection of VisualViewModel items on a DrawingCanvas by adding and removing
 * their SymVisualBase visuals as the collection and the items change. Setting Expressions swaps
 * the collection: the old one is unsubscribed and its items are removed, then each item of the new
 * one is added and its CollectionChanged event is followed. The visualList dictionary records
 * which visuals are on the canvas for each item. Item OnVisualsChanged notifications and
 * collection Remove or Reset actions use that record to take away exactly those visuals. Caret is
 * a separate property whose visual is swapped in and out on its own.
 */
using Zenlavik.DataController;
using Zenlavik.VisualDisplay;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ScrollViewer = System.Windows.Controls.ScrollViewer;

namespace Zenlavik.WPF
{
    internal class MathListCanvas : DrawingCanvas
    {
        /// <summary>
        /// Declared as IEnumerable, but the change handler follows a value only when it is an
        /// ObservableCollection&lt;VisualViewModel&gt;; any other value leaves the canvas with no
        /// items.
        /// </summary>
        public static readonly DependencyProperty ExpressionsProperty =
                    DependencyProperty.Register("Expressions",
                                                typeof(IEnumerable),
                                                typeof(MathListCanvas),
                                                new FrameworkPropertyMetadata(null, OnExpressionsChanged));

        public static readonly DependencyProperty CaretProperty =
                    DependencyProperty.Register("Caret",
                                                typeof(DrawingVisual),
                                                typeof(MathListCanvas),
                                                new FrameworkPropertyMetadata(null, OnCaretChanged));

        /// <summary>
        /// These static property callbacks forward to the instance handlers, and the type check
        /// skips any object that is not a MathListCanvas.
        /// </summary>
        private static void OnCaretChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var mathListCanvas = obj as MathListCanvas;
            if (mathListCanvas != null)
                mathListCanvas.OnCaretChanged(e);
        }

        private static void OnExpressionsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var mathListCanvas = obj as MathListCanvas;
            if (mathListCanvas != null)
                mathListCanvas.OnExpressionsChanged(e);
        }

        /// <summary>
        /// Gets or sets the expressions to display. This is a dependency property.
        /// </summary>
        public ObservableCollection<VisualViewModel> Expressions
        {
            // The getter casts, so a non-null value of another type set through the dependency
            // property throws InvalidCastException here.
            get { return (ObservableCollection<VisualViewModel>)GetValue(ExpressionsProperty); }
            set { SetValue(ExpressionsProperty, value); }
        }

        public DrawingVisual Caret
        {
            get { return (DrawingVisual)GetValue(CaretProperty); }
            set { SetValue(CaretProperty, value); }
        }

        private void OnCaretChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only a visual that is a SymVisualBase is removed or added, so other DrawingVisual
            // values change the property without touching the canvas.
            if (e.OldValue is SymVisualBase oldVisual)
                RemoveVisual(oldVisual);

            if (e.NewValue is SymVisualBase newVisual)
                AddVisual(newVisual);
        }

        private void OnExpressionsChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ObservableCollection<VisualViewModel> expressionsAsNotifier)
                expressionsAsNotifier.CollectionChanged -= ExpressionsSourceAsNotifier_CollectionChanged;

            // Items are removed before the new collection is read, and this also detaches the
            // OnVisualsChanged handler from every old item.
            RemoveAllItems();

            if (e.NewValue is ObservableCollection<VisualViewModel> expressionsAsNotifierNew)
            {
                expressionsAsNotifierNew.CollectionChanged += ExpressionsSourceAsNotifier_CollectionChanged;

                Clear();
                // Add new items if created by deserialization
                foreach (VisualViewModel item in expressionsAsNotifierNew)
                    AddItem(item);
            }
            else
            {
                Clear();
            }

            UpdateAdorners();
        }

        /// <summary>
        /// Maps each VisualViewModel passed to AddItem to the visuals that were placed on the
        /// canvas for it.
        /// </summary>
        private readonly Dictionary<IVisual, List<SymVisualBase>> visualList =
            new Dictionary<IVisual, List<SymVisualBase>>();

        private void AddItem(VisualViewModel item)
        {
            var newVisuals = new List<SymVisualBase>();
            // The visuals are copied into a new list, so ItemOnVisualsChanged later compares
            // against what was actually added rather than the item's current Visuals.
            newVisuals.AddRange(item.Visuals);

            foreach (var visual in newVisuals)
                AddVisual(visual);

            // Dictionary.Add throws if the same item instance is added again, for example when it
            // appears twice in the collection.
            visualList.Add(item, newVisuals);

            // Attach events
            item.OnVisualsChanged += ItemOnVisualsChanged;
        }

        private void RemoveItem(VisualViewModel item)
        {
            // Items that were never added are ignored.
            if (visualList.ContainsKey(item))
            {
                foreach (SymVisualBase visual in visualList[item])
                    RemoveVisual(visual);

                visualList.Remove(item);

                // Detach events
                item.OnVisualsChanged -= ItemOnVisualsChanged;
            }
        }

        private void RemoveAllItems()
        {
            // The keys are copied to a list first because RemoveItem deletes entries from
            // visualList during the loop.
            foreach (VisualViewModel item in visualList.Keys.ToList())
                RemoveItem(item);
        }

        /// <summary>
        /// Diffs the item's new visuals against the ones recorded for it. Example: recorded A and
        /// B, new B and C, so A is removed, B stays, C is added, and B and C are recorded. The item
        /// must already be in visualList, or the indexer throws KeyNotFoundException.
        /// </summary>
        private void ItemOnVisualsChanged(IVisual item)
        {
            var newItemVisuals = new HashSet<SymVisualBase>();
            foreach (var visual in item.Visuals)
                newItemVisuals.Add(visual);

            // Get current visuals
            var currentVisuals = visualList[item];
            // Get current visuals
            var currentItemsVisuals = new HashSet<SymVisualBase>();
            foreach (var visual in currentVisuals)
                currentItemsVisuals.Add(visual);

            // Remove current visuals that are not in new visuals
            foreach (var currentVisual in currentVisuals)
                if (!newItemVisuals.Contains(currentVisual))
                    RemoveVisual(currentVisual);

            // Add visuals that are in the new visuals
            foreach (var newVisual in newItemVisuals)
                if (!currentItemsVisuals.Contains(newVisual))
                    AddVisual(newVisual);

            // The recorded list is rebuilt from the set, so duplicate visuals are dropped and the
            // order follows the set's enumeration.
            visualList[item] = new List<SymVisualBase>(newItemVisuals);
        }

        private void ExpressionsSourceAsNotifier_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove handle only the items named in the event. Reset removes every tracked
            // item and adds none back. Replace and Move reach the default case and change nothing.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (VisualViewModel item in e.NewItems)
                        AddItem(item);
                    UpdateAdorners();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (VisualViewModel item in e.OldItems)
                        RemoveItem(item);
                    UpdateAdorners();
                    break;
                case NotifyCollectionChangedAction.Reset:
                    RemoveAllItems();
                    UpdateAdorners();
                    break;
                default:
                    break;
            }
        }

        private void UpdateAdorners()
        {
        }
    }
}
