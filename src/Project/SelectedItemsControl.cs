/*
 * Summarises a multi-selection of scene nodes as groups by semantic key, lets the user narrow the
 * selection to one group, and toggles visibility or enablement of the selected nodes. Assigning
 * SelectedItems attaches a weak collection listener. Each collection change refreshes a private
 * snapshot of the nodes, and RegenerateItems builds Items, SelectedItem and the two flags from it.
 * Picking an entry rewrites SelectedItems from that snapshot. Two skip flags stop each side's
 * updates from re-triggering the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Common;
using AstraSW.Common.Collections;
using BuildingDesign.Properties;
using System.Windows.Input;

namespace BuildingDesign.Project
{
    /// <summary>
    /// Listens through the weak event manager, so the SelectedItems collection holds no strong
    /// reference that keeps the control alive.
    /// </summary>
    public class SelectedItemsControl : Control, IWeakEventListener
    {
        /// <summary>
        /// Assigning a new collection moves the weak listener from the old collection to the new
        /// one.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(ObservableCollectionEx<object>), typeof(SelectedItemsControl),
            new PropertyMetadata(null, OnSelectedItemsChanged));

        public static readonly DependencyProperty ItemsProperty = 
            DependencyProperty.Register("Items", typeof(IList<Tuple<string, int, string>>), typeof(SelectedItemsControl),
            new PropertyMetadata());

        /// <summary>
        /// The default entry has an empty semantic key, which OnSelectedItemChanged treats as all
        /// cached nodes.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(Tuple<string, int, string>), typeof(SelectedItemsControl),
            new PropertyMetadata(Tuple.Create(string.Empty, 0, string.Empty), OnSelectedItemChanged));

        /// <summary>
        /// Changing this writes IsEnabled onto every node in SelectedItems, except while
        /// RegenerateItems is setting it.
        /// </summary>
        public static readonly DependencyProperty ItemsAreEnabledProperty =
            DependencyProperty.Register("ItemsAreEnabled", typeof(bool), typeof(SelectedItemsControl),
            new PropertyMetadata(false, OnItemsAreEnabledChanged));

        public static readonly DependencyProperty ItemsAreVisibleProperty =
            DependencyProperty.Register("ItemsAreVisible", typeof(bool), typeof(SelectedItemsControl),
            new PropertyMetadata(false, OnItemsAreVisibleChanged));

        public static readonly DependencyProperty CanDisableItemsProperty =
            DependencyProperty.Register("CanDisableItems", typeof(bool), typeof(SelectedItemsControl),
            new PropertyMetadata(true));

        /// <summary>
        /// True while RegenerateItems sets Items, SelectedItem and the flags, so their change
        /// callbacks don't write back to the nodes or to SelectedItems.
        /// </summary>
        private bool _skipSelectedItemChange;
        /// <summary>
        /// True while OnSelectedItemChanged rewrites SelectedItems, so the collection-changed
        /// events raised by its Clear and Add calls don't refresh the cache and rebuild Items.
        /// </summary>
        private bool _skipSelectedItemsChange;
        /// <summary>
        /// Snapshot of the full selection that stays intact when SelectedItems is narrowed to one
        /// group, so picking another entry or All can restore nodes no longer in SelectedItems.
        /// </summary>
        private List<ISceneNode<Vector3>> _selectedItemsCache = new List<ISceneNode<Vector3>>();

        static SelectedItemsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectedItemsControl), new FrameworkPropertyMetadata(typeof(SelectedItemsControl)));
        }

        public ObservableCollectionEx<object> SelectedItems
        {
            get { return (ObservableCollectionEx<object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public IList<Tuple<string, int, string>> Items
        {
            get { return (IList<Tuple<string, int, string>>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public Tuple<string, int, string> SelectedItem
        {
            get { return (Tuple<string, int, string>)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool ItemsAreEnabled
        {
            get { return (bool)GetValue(ItemsAreEnabledProperty); }
            set { SetValue(ItemsAreEnabledProperty, value); }
        }

        public bool ItemsAreVisible
        {
            get { return (bool)GetValue(ItemsAreVisibleProperty); }
            set { SetValue(ItemsAreVisibleProperty, value); }
        }

        public bool CanDisableItems
        {
            get { return (bool)GetValue(CanDisableItemsProperty); }
            set { SetValue(CanDisableItemsProperty, value); }
        }

        #region IWeakEventListener Members

        /// <summary>
        /// Called by CollectionChangedEventManager for each change of SelectedItems; returning true
        /// reports the event as handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (_skipSelectedItemsChange) return true;

            //We need to clone the selected items so we's sure that we don't get a
            //collection was modified exception (it can and it will happen)
            _selectedItemsCache.Clear();
            // Only items that are ISceneNode<Vector3> reach the cache; OfType drops any other
            // objects in SelectedItems.
            _selectedItemsCache.Add(SelectedItems.OfType<ISceneNode<Vector3>>());

            RegenerateItems();

            return true;
        }

        #endregion

        /// <summary>
        /// Example: 3 walls and 2 doors give [All,5,""], [walls,3,key] and [doors,2,key] with All
        /// selected. 4 walls alone give only [walls,4,key], because the All entry is added only for
        /// two or more groups.
        /// </summary>
        private void RegenerateItems()
        {
            // One node or none needs no group picker, so the control hides.
            if (_selectedItemsCache.Count < 2)
            {
                _skipSelectedItemChange = true;
                Items = null;
                Visibility = Visibility.Collapsed;
                _skipSelectedItemChange = false;
            }
            else
            {
                // The group key is the node's semantic string; it becomes Item3, which
                // OnSelectedItemChanged filters on.
                var groups = _selectedItemsCache.GroupBy(n => Helper.Semantic(n));
                List<Tuple<string, int, string>> items = new List<Tuple<string, int, string>>();
                foreach (var g in groups)
                {
                    items.Add(Tuple.Create(TreeView.GetSemanticName(g.Key), g.Count(), g.Key));
                }

                if (items.Count > 1)
                {
                    items.Insert(0, Tuple.Create(BuildingDesign.Properties.Resources.All, _selectedItemsCache.Count, string.Empty));
                }

                _skipSelectedItemChange = true;

                // items[0] is All (empty key) when several groups exist, otherwise the only group,
                // so the flags below describe exactly the nodes that entry selects.
                var semantic = items[0].Item3;

                IEnumerable<ISceneNode<Vector3>> set = string.IsNullOrEmpty(semantic) ? _selectedItemsCache : _selectedItemsCache.Where(n => Helper.Semantic(n) == semantic);
                // Any means a flag reads true if at least one node in the set is visible or
                // enabled; each node must implement IVisibleWritable and IEnableableWritable or
                // the casts throw.
                ItemsAreVisible = set.Any(n => ((IVisibleWritable)n).IsVisible);
                ItemsAreEnabled = set.Any(n => ((IEnableableWritable)n).IsEnabled);
                // Items is set before SelectedItem so the chosen entry is already in the list.
                Items = items;
                SelectedItem = items[0];
                _skipSelectedItemChange = false;
                this.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Moves the weak listener off the old collection and onto the new one, then rebuilds from
        /// the current cache.
        /// </summary>
        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SelectedItemsControl;
            //We just took the ownership...
            if (e.OldValue is ObservableCollectionEx<object>)
            {
                CollectionChangedEventManager.RemoveListener(e.OldValue as ObservableCollectionEx<object>, sc);
            }
            if (e.NewValue is ObservableCollectionEx<object>)
            {
                CollectionChangedEventManager.AddListener(e.NewValue as ObservableCollectionEx<object>, sc);
            }
            sc.RegenerateItems();
        }

        private static void OnItemsAreEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SelectedItemsControl;
            if (sc._skipSelectedItemChange) return;

            // Applies to every node in SelectedItems, which after a group pick holds only that
            // group's nodes.
            foreach (var n in sc.SelectedItems)
            {
                ((IEnableableWritable)(n as ISceneNode<Vector3>)).IsEnabled = (bool)e.NewValue;
            }
        }

        private static void OnItemsAreVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SelectedItemsControl;
            if (sc._skipSelectedItemChange) return;

            foreach (var n in sc.SelectedItems)
            {
                ((IVisibleWritable)(n as ISceneNode<Vector3>)).IsVisible = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// Rebuilds SelectedItems from the cache rather than from itself, because the Clear below
        /// empties it first.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sc = d as SelectedItemsControl;
            if (sc._skipSelectedItemChange) return;

            sc._skipSelectedItemsChange = true;
            var selItems = sc.SelectedItems;
            selItems.Clear();
            var semantic = sc.SelectedItem.Item3;
            // An empty key, from the All entry or the default value, restores every cached node.
            if (string.IsNullOrEmpty(semantic))
            {
                foreach (var n in sc._selectedItemsCache)
                {
                    selItems.Add(n);
                }
            }
            else
            {
                foreach (var n in sc._selectedItemsCache.Where(n => Helper.Semantic(n) == semantic))
                {
                    selItems.Add(n);
                }
            }
            sc._skipSelectedItemsChange = false;
        }
    }
}
