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
    /// <summary>
    /// The items of an ItemsControl: its own list, or (when ItemsSource is set) a live read-only view of the source.
    /// </summary>
    public sealed class ItemCollection : IList<object>, IList, INotifyCollectionChanged
    {
        private readonly ItemsControl owner;
        private readonly List<object> own = new List<object>();
        private IEnumerable source;

        internal ItemCollection(ItemsControl owner)
        {
            this.owner = owner;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get
            {
                if (source == null)
                {
                    return own.Count;
                }
                ICollection collection = source as ICollection;
                if (collection != null)
                {
                    return collection.Count;
                }
                return Snapshot().Count;
            }
        }

        public bool IsReadOnly
        {
            get { return source != null; }
        }

        public object this[int index]
        {
            get
            {
                if (source == null)
                {
                    return own[index];
                }
                IList list = source as IList;
                return list != null ? list[index] : Snapshot()[index];
            }
            set
            {
                CheckWritable();
                object old = own[index];
                own[index] = value;
                owner.OnItemAdopted(old, value);
                Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public void Add(object item)
        {
            Insert(own.Count, item);
        }

        public void Insert(int index, object item)
        {
            CheckWritable();
            own.Insert(index, item);
            owner.OnItemAdopted(null, item);
            Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(object item)
        {
            CheckWritable();
            int index = own.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            CheckWritable();
            object item = own[index];
            own.RemoveAt(index);
            owner.OnItemAdopted(item, null);
            Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            CheckWritable();
            foreach (object item in own)
            {
                owner.OnItemAdopted(item, null);
            }
            own.Clear();
            Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(object item)
        {
            return IndexOf(item) >= 0;
        }

        public int IndexOf(object item)
        {
            if (source == null)
            {
                return own.IndexOf(item);
            }
            IList list = source as IList;
            return list != null ? list.IndexOf(item) : Snapshot().IndexOf(item);
        }

        public void CopyTo(object[] array, int arrayIndex)
        {
            Snapshot().CopyTo(array, arrayIndex);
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

        private void CheckWritable()
        {
            if (source != null)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
            }
        }

        private void Changed(NotifyCollectionChangedEventArgs e)
        {
            owner.OnItemsChangedCore(e);
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region IList

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return own; }
        }

        int IList.Add(object value)
        {
            Add(value);
            return own.Count - 1;
        }

        void IList.Remove(object value)
        {
            Remove(value);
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

        public int IndexFromContainer(DependencyObject container)
        {
            object item = ItemFromContainer(container);
            return item == null ? -1 : owner.Items.IndexOf(item);
        }

        public object ItemFromContainer(DependencyObject container)
        {
            lock (containers)
            {
                foreach (KeyValuePair<object, DependencyObject> pair in containers)
                {
                    if (pair.Value == container)
                    {
                        return pair.Key;
                    }
                }
            }
            return owner.Items.Contains(container) ? container : null;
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

        public string DisplayMemberPath { get; set; }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return generator; }
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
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
                content = ItemTemplate.LoadContent();
            }
            ContentControl contentControl = container as ContentControl;
            if (contentControl != null)
            {
                contentControl.ContentTemplate = ItemTemplate;
                contentControl.Content = content;
                return;
            }
            ContentPresenter presenter = container as ContentPresenter;
            if (presenter != null)
            {
                presenter.ContentTemplate = ItemTemplate;
                presenter.Content = content;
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
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), null);

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
    }

    public class ListBox : Selector
    {
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();

        public SelectionMode SelectionMode { get; set; }

        public IList SelectedItems
        {
            get { return selectedItems; }
        }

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

        public void ScrollIntoView(object item)
        {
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

    public class ComboBoxItem : ListBoxItem
    {
    }

    public class ComboBox : Selector
    {
        public bool IsDropDownOpen { get; set; }

        public double MaxDropDownHeight { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ComboBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ComboBoxItem;
        }
    }
}
