// Stand-in for Silverlight's item controls (System.Windows.Controls): ItemsControl with Items/ItemsSource, containers built from ItemTemplate on demand, ListBox, ComboBox.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    /// <summary>The items of an ItemsControl: its own list (filled from XAML), or (when ItemsSource is set) a live read-only view of the source.</summary>
    public sealed class ItemCollection : IList, IEnumerable<object>
    {
        private readonly ItemsControl owner;
        private readonly List<object> own = new List<object>();
        private IEnumerable source;

        internal ItemCollection(ItemsControl owner)
        {
            this.owner = owner;
        }

        /// <summary>The source's own Count, indexer and IndexOf when it is a list (no enumeration).</summary>
        public int Count
        {
            get { return List.Count; }
        }

        public object this[int index]
        {
            get { return List[index]; }
            // Setting an item through the indexer always throws here, while Silverlight's
            // ItemCollection lets you replace an item as long as ItemsSource is not set.
            set { throw new NotSupportedException(); }
        }

        public int Add(object item)
        {
            if (source != null)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
            }
            own.Add(item);
            owner.OnItemAdopted(null, item);
            Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, own.Count - 1));
            return own.Count - 1;
        }

        public bool Contains(object item)
        {
            return IndexOf(item) >= 0;
        }

        public int IndexOf(object item)
        {
            return List.IndexOf(item);
        }

        public IEnumerator<object> GetEnumerator()
        {
            return Snapshot().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal IEnumerable Source
        {
            get { return source; }
        }

        internal void SetSource(IEnumerable newSource)
        {
            INotifyCollectionChanged old = source as INotifyCollectionChanged;
            if (old != null)
            {
                old.CollectionChanged -= OnSourceChanged;
            }
            source = newSource;
            INotifyCollectionChanged observable = source as INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged += OnSourceChanged;
            }
            Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Changed(e);
        }

        private IList List
        {
            get { return source == null ? own : (source as IList ?? Snapshot()); }
        }

        private List<object> Snapshot()
        {
            if (source == null)
            {
                return new List<object>(own);
            }
            List<object> items = new List<object>();
            foreach (object item in source)
            {
                items.Add(item);
            }
            return items;
        }

        private void Changed(NotifyCollectionChangedEventArgs e)
        {
            owner.OnItemsChangedCore(e);
        }

        #region IList (the app only adds, from XAML)

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return source != null; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return own; }
        }

        /// <summary>
        /// Insert, Remove, RemoveAt and Clear always throw NotSupportedException here.
        /// Silverlight's ItemCollection allows them when ItemsSource is not set and refuses them
        /// only while a source is in use.
        /// </summary>
        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        void IList.Clear()
        {
            throw new NotSupportedException();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)Snapshot()).CopyTo(array, index);
        }

        #endregion
    }

    /// <summary>Makes item containers on demand (one per item, kept): the item itself when it is its own container, else a container whose Content is ItemTemplate.LoadContent() (or the item) and whose DataContext is the item.</summary>
    public sealed class ItemContainerGenerator
    {
        private readonly ItemsControl owner;
        private readonly List<KeyValuePair<object, DependencyObject>> containers = new List<KeyValuePair<object, DependencyObject>>();

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Makes the container on the spot if it does not exist yet. Silverlight's generator
        /// returns only containers the items panel has already realized, and gives null for the
        /// rest.
        /// </summary>
        public DependencyObject ContainerFromIndex(int index)
        {
            if (index < 0 || index >= owner.Items.Count)
            {
                return null;
            }
            return ContainerFor(owner.Items[index]);
        }

        public DependencyObject ContainerFromItem(object item)
        {
            if (item == null || !owner.Items.Contains(item))
            {
                return null;
            }
            return ContainerFor(item);
        }

        /// <summary>The containers made so far, in item order.</summary>
        internal List<DependencyObject> Existing()
        {
            List<DependencyObject> list = new List<DependencyObject>();
            foreach (object item in owner.Items)
            {
                DependencyObject container = Find(item);
                if (container != null)
                {
                    list.Add(container);
                }
            }
            return list;
        }

        internal DependencyObject ContainerFor(object item)
        {
            if (owner.IsOwnContainer(item))
            {
                return (DependencyObject)item;
            }
            DependencyObject container = Find(item);
            if (container == null)
            {
                container = owner.MakeContainer();
                lock (containers)
                {
                    containers.Add(new KeyValuePair<object, DependencyObject>(item, container));
                }
                UIElement element = container as UIElement;
                if (element != null)
                {
                    element.LogicalParent = owner;
                }
                owner.Prepare(container, item);
            }
            return container;
        }

        internal void Reset()
        {
            lock (containers)
            {
                containers.Clear();
            }
        }

        internal void Forget(object item)
        {
            lock (containers)
            {
                containers.RemoveAll(delegate(KeyValuePair<object, DependencyObject> pair) { return Object.Equals(pair.Key, item); });
            }
        }

        private DependencyObject Find(object item)
        {
            if (owner.IsOwnContainer(item))
            {
                return (DependencyObject)item;
            }
            lock (containers)
            {
                foreach (KeyValuePair<object, DependencyObject> pair in containers)
                {
                    if (Object.Equals(pair.Key, item))
                    {
                        return pair.Value;
                    }
                }
            }
            return null;
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourcePropertyChanged));

        private readonly ItemCollection items;
        private readonly ItemContainerGenerator generator;

        public ItemsControl()
        {
            items = new ItemCollection(this);
            generator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items
        {
            get
            {
                // A bound ItemsSource is evaluated when the items are read
                IEnumerable current = ItemsSource;
                if (current != null && !ReferenceEquals(current, items.Source))
                {
                    items.SetSource(current);
                }
                return items;
            }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate { get; set; }

        public ItemsPanelTemplate ItemsPanel { get; set; }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return generator; }
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            // Gives a ContentControl as the default container; Silverlight's ItemsControl gives a
            // ContentPresenter.
            return new ContentControl();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        /// <summary>Sets the container's DataContext to the item and its Content to the built ItemTemplate (or the item).</summary>
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            FrameworkElement container = element as FrameworkElement;
            if (container == null)
            {
                return;
            }
            container.DataContext = item;
            object content = item;
            if (ItemTemplate != null)
            {
                // The loaded template root becomes the container's Content, and the item reaches
                // it only through the DataContext set above. Silverlight instead keeps the item as
                // Content and uses ItemTemplate as the container's ContentTemplate.
                content = ItemTemplate.LoadContent();
            }
            ContentControl contentControl = container as ContentControl;
            if (contentControl != null)
            {
                contentControl.Content = content;
            }
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        internal bool IsOwnContainer(object item)
        {
            return IsItemItsOwnContainerOverride(item);
        }

        internal DependencyObject MakeContainer()
        {
            return GetContainerForItemOverride();
        }

        internal void Prepare(DependencyObject container, object item)
        {
            PrepareContainerForItemOverride(container, item);
        }

        internal void OnItemAdopted(object oldItem, object newItem)
        {
            UIElement.Adopt(this, oldItem, newItem);
            if (oldItem != null)
            {
                generator.Forget(oldItem);
            }
        }

        internal void OnItemsChangedCore(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                generator.Reset();
            }
            else if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    generator.Forget(item);
                }
            }
            OnItemsChanged(e);
        }

        /// <summary>Logical children: every item's container (made on demand when asked to generate, else those made so far).</summary>
        protected internal override void CollectChildren(List<DependencyObject> children, bool generate)
        {
            if (!generate)
            {
                children.AddRange(generator.Existing());
                return;
            }
            foreach (object item in items)
            {
                children.Add(generator.ContainerFor(item));
            }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl control = (ItemsControl)d;
            control.items.SetSource((IEnumerable)e.NewValue);
        }
    }

    public class ListBoxItem : ContentControl
    {
        /// <summary>
        /// A plain property here: setting it only flips the flag and does not select or deselect
        /// the item in the parent ListBox, which it does in Silverlight.
        /// </summary>
        public bool IsSelected { get; set; }
    }

    public class ListBox : Selector
    {
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();

        public SelectionMode SelectionMode { get; set; }

        /// <summary>Selects every item (Multiple/Extended mode) and raises SelectionChanged with the newly selected ones.</summary>
        public void SelectAll()
        {
            if (SelectionMode == SelectionMode.Single)
            {
                throw new InvalidOperationException("SelectAll is not valid in Single selection mode.");
            }
            List<object> added = new List<object>();
            foreach (object item in Items)
            {
                if (!selectedItems.Contains(item))
                {
                    selectedItems.Add(item);
                    added.Add(item);
                }
                ListBoxItem container = ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (container != null)
                {
                    container.IsSelected = true;
                }
            }
            if (added.Count > 0)
            {
                OnSelectionChanged(new SelectionChangedEventArgs(new object[0], added));
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        internal override void OnSelectionMoved(object oldItem, object newItem)
        {
            if (oldItem != null)
            {
                selectedItems.Remove(oldItem);
            }
            if (newItem != null && !selectedItems.Contains(newItem))
            {
                selectedItems.Add(newItem);
            }
        }
    }

    /// <summary>
    /// Adds nothing to Selector. The ComboBox members Silverlight has, such as IsDropDownOpen,
    /// DropDownOpened and DropDownClosed, do not exist here.
    /// </summary>
    public class ComboBox : Selector
    {
    }
}
