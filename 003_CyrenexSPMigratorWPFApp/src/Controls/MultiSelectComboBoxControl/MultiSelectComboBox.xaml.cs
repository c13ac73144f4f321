/*
 * Keeps a list of check box entries and a bound selection in step in both directions. Changes to
 * ItemsSource or to its collection re-subscribe to every entry's PropertyChanged (WatchItems) and
 * re-tick the entries from SelectedItems (MarkSelectedItems). Changes to SelectedItems or to its
 * collection only re-tick. A user tick reaches OnItemPropertyChanged, which writes a fresh
 * collection of the ticked check boxes to SelectedItems and raises SelectionChanged. The syncing
 * flag, set around these writes, keeps the control's own IsSelected and selection updates from
 * looping back, and every path ends in UpdateText, which recomputes SelectedText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl
{
    /// <summary>
    /// A combo box whose list holds check boxes (plus optional captions and action buttons). The ticked
    /// entries are written back to <see cref="SelectedItems"/> as a new collection, so a view model's
    /// setter sees every change. Entries are matched to a selection by Id, so a selection rebuilt from
    /// new item objects still ticks the right entries.
    /// </summary>
    public partial class MultiSelectComboBox : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(MultiSelectComboBox),
            new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            nameof(SelectedItems), typeof(IList), typeof(MultiSelectComboBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemsChanged));

        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(
            nameof(DefaultText), typeof(string), typeof(MultiSelectComboBox),
            new PropertyMetadata(string.Empty, (d, e) => ((MultiSelectComboBox)d).UpdateText()));

        /// <summary>
        /// AllSelectedText defaults to "All"; an empty value turns the all-ticked caption off, and
        /// the ticked texts are listed instead.
        /// </summary>
        public static readonly DependencyProperty AllSelectedTextProperty = DependencyProperty.Register(
            nameof(AllSelectedText), typeof(string), typeof(MultiSelectComboBox),
            new PropertyMetadata("All", (d, e) => ((MultiSelectComboBox)d).UpdateText()));

        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register(
            nameof(DisplayMemberPath), typeof(string), typeof(MultiSelectComboBox),
            new PropertyMetadata(null, (d, e) => ((MultiSelectComboBox)d).UpdateText()));

        /// <summary>
        /// Registered read-only, so bindings can read SelectedText but only UpdateText sets it,
        /// through this key.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedTextPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(SelectedText), typeof(string), typeof(MultiSelectComboBox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SelectedTextProperty = SelectedTextPropertyKey.DependencyProperty;

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(MultiSelectComboBox), new PropertyMetadata(null));

        /// <summary>
        /// Two-way by default so a view model can open or close the list; every change to false
        /// raises DropDownClosed.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            nameof(IsDropDownOpen), typeof(bool), typeof(MultiSelectComboBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

        public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register(
            nameof(MaxDropDownHeight), typeof(double), typeof(MultiSelectComboBox), new PropertyMetadata(300d));

        public static readonly DependencyProperty ButtonCommandProperty = DependencyProperty.Register(
            nameof(ButtonCommand), typeof(ICommand), typeof(MultiSelectComboBox), new PropertyMetadata(null));

        /// <summary>
        /// Raised when a Button entry is clicked; the event's OriginalSource is the control and
        /// <see cref="ButtonItemClickEventArgs.Item"/> the clicked entry.
        /// </summary>
        public static readonly RoutedEvent ButtonItemClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ButtonItemClick), RoutingStrategy.Bubble, typeof(EventHandler<ButtonItemClickEventArgs>), typeof(MultiSelectComboBox));

        /// <summary>Raised when the user ticks or clears an entry (after SelectedItems holds the new selection).</summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectionChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiSelectComboBox));

        /// <summary>Raised when the list closes.</summary>
        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent(
            nameof(DropDownClosed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiSelectComboBox));

        /// <summary>Set while the control itself writes selection state, so the echoes are ignored.</summary>
        private bool syncing;

        /// <summary>
        /// Entries whose PropertyChanged this control subscribed to, kept so WatchItems can
        /// unsubscribe them when ItemsSource or its contents change.
        /// </summary>
        private readonly List<MultiSelectComboBoxItem> watchedItems = new List<MultiSelectComboBoxItem>();

        public MultiSelectComboBox()
        {
            InitializeComponent();
            // Sets SelectedText to DefaultText (empty unless set) before any items or selection
            // arrive.
            UpdateText();
        }

        /// <summary>The entries (MultiSelectComboBoxItem) the list shows.</summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>The ticked entries; two-way by default.</summary>
        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        /// <summary>Text the closed box shows when nothing is ticked.</summary>
        public string DefaultText
        {
            get => (string)GetValue(DefaultTextProperty);
            set => SetValue(DefaultTextProperty, value);
        }

        /// <summary>Text the closed box shows when every check box entry is ticked.</summary>
        public string AllSelectedText
        {
            get => (string)GetValue(AllSelectedTextProperty);
            set => SetValue(AllSelectedTextProperty, value);
        }

        /// <summary>Property of an entry's DataItem the closed box shows (e.g. "Name"); the DataItem's text when empty.</summary>
        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        /// <summary>What the closed box shows: the ticked entries' texts, AllSelectedText or DefaultText.</summary>
        public string SelectedText => (string)GetValue(SelectedTextProperty);

        /// <summary>Template of an entry's DataItem inside the list.</summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public double MaxDropDownHeight
        {
            get => (double)GetValue(MaxDropDownHeightProperty);
            set => SetValue(MaxDropDownHeightProperty, value);
        }

        /// <summary>Run with the clicked Button entry as its parameter.</summary>
        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        public event EventHandler<ButtonItemClickEventArgs> ButtonItemClick
        {
            add => AddHandler(ButtonItemClickEvent, value);
            remove => RemoveHandler(ButtonItemClickEvent, value);
        }

        public event RoutedEventHandler SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        public event RoutedEventHandler DropDownClosed
        {
            add => AddHandler(DropDownClosedEvent, value);
            remove => RemoveHandler(DropDownClosedEvent, value);
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
                ((MultiSelectComboBox)d).RaiseEvent(new RoutedEventArgs(DropDownClosedEvent));
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiSelectComboBox)d;
            // Moves the CollectionChanged handler from the old collection to the new one, so adds
            // and removes reach WatchItems; a collection without change notification is only
            // re-watched when ItemsSource itself is replaced.
            if (e.OldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= control.OnItemsCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += control.OnItemsCollectionChanged;
            // Subscriptions are renewed before ticking, so the ticks MarkSelectedItems writes
            // reach OnItemPropertyChanged, which ignores them while syncing is set.
            control.WatchItems();
            control.MarkSelectedItems();
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiSelectComboBox)d;
            // A selection collection edited in place (Add, Remove or Clear by the view model)
            // re-ticks the entries through OnSelectedCollectionChanged.
            if (e.OldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= control.OnSelectedCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += control.OnSelectedCollectionChanged;
            // Also runs when OnItemPropertyChanged assigns the new selection; the entries already
            // match it, and IsSelected's setter skips equal values, so no further change notices
            // follow.
            control.MarkSelectedItems();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, a reset included, re-watches every entry rather than only the added
            // ones, so removed entries stop reporting and added ones are ticked if the selection
            // already holds them.
            WatchItems();
            MarkSelectedItems();
        }

        private void OnSelectedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignored while the control itself is writing, so its own selection writes are not
            // echoed back into the entries.
            if (!syncing) MarkSelectedItems();
        }

        /// <summary>Follows the IsSelected of every entry the list holds now.</summary>
        private void WatchItems()
        {
            foreach (var item in watchedItems)
                item.PropertyChanged -= OnItemPropertyChanged;
            watchedItems.Clear();
            // Items that are not MultiSelectComboBoxItem are skipped by Entries, so they are never
            // watched, ticked or counted.
            watchedItems.AddRange(Entries());
            foreach (var item in watchedItems)
                item.PropertyChanged += OnItemPropertyChanged;
        }

        private IEnumerable<MultiSelectComboBoxItem> Entries() =>
            ItemsSource?.OfType<MultiSelectComboBoxItem>() ?? Enumerable.Empty<MultiSelectComboBoxItem>();

        /// <summary>Ticks the entries the selection holds (same object, or same Id) and clears the rest.</summary>
        private void MarkSelectedItems()
        {
            // Objects in the selection that are not entries are ignored; a null selection clears
            // every tick.
            var selected = SelectedItems?.OfType<MultiSelectComboBoxItem>().ToList() ?? new List<MultiSelectComboBoxItem>();
            syncing = true;
            try
            {
                foreach (var item in Entries())
                {
                    // Header and Button entries are always cleared, even if the selection names
                    // them; e.g. a selection holding a new item with Id "Read" ticks the listed
                    // check box whose Id is "READ".
                    item.IsSelected = item.ItemType == ComboBoxItemType.CheckBox && selected.Any(s => IsSameEntry(s, item));
                }
            }
            finally
            {
                syncing = false;
            }
            UpdateText();
        }

        private static bool IsSameEntry(MultiSelectComboBoxItem a, MultiSelectComboBoxItem b)
        {
            if (ReferenceEquals(a, b)) return true;
            // A selection item with a null Id matches by reference only; a listed entry with a
            // null Id never equals a selection item that has an Id, since string.Equals gives
            // false for that pair.
            return a.Id != null && string.Equals(a.Id, b.Id, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A check box was ticked or cleared in the list: hand the ticked entries back as a new selection.</summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (syncing || e.PropertyName != nameof(MultiSelectComboBoxItem.IsSelected)) return;
            // Built from the entries, not from the old selection, so the new selection follows the
            // list's order and drops any selection item that no entry matches.
            var ticked = Entries().Where(s => s.ItemType == ComboBoxItemType.CheckBox && s.IsSelected).ToList();
            syncing = true;
            try
            {
                // Assigning a new collection, rather than editing the old one, lets the two-way
                // binding push the value to the source property's setter.
                SelectedItems = NewSelection(ticked);
            }
            finally
            {
                syncing = false;
            }
            UpdateText();
            // Raised last, so handlers read the new SelectedItems and SelectedText.
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent));
        }

        /// <summary>
        /// A new collection of the kind the bound property holds (ObservableCollection, BindableCollection ...),
        /// so the two-way binding can write it back.
        /// </summary>
        private IList NewSelection(List<MultiSelectComboBoxItem> ticked)
        {
            IList selection = null;
            var current = SelectedItems;
            // Reuses the bound collection's type only when it can grow and be built without
            // arguments; e.g. a BindableCollection<MultiSelectComboBoxItem> yields a new empty
            // one, while an array, being fixed size, falls back to ObservableCollection.
            if (current != null && !current.IsFixedSize && current.GetType().GetConstructor(Type.EmptyTypes) != null)
                selection = Activator.CreateInstance(current.GetType()) as IList;
            if (selection == null)
                selection = new ObservableCollection<MultiSelectComboBoxItem>();
            foreach (var item in ticked)
                selection.Add(item);
            return selection;
        }

        private void UpdateText()
        {
            var checkBoxes = Entries().Where(s => s.ItemType == ComboBoxItemType.CheckBox).ToList();
            var ticked = checkBoxes.Where(s => s.IsSelected).ToList();
            string text;
            // E.g. three check boxes, all ticked, give "All"; a list with one check box, ticked,
            // gives its text, since the all-caption needs more than one; two of three ticked with
            // texts "A" and "B" give "A, B".
            if (ticked.Count == 0)
                text = DefaultText;
            else if (ticked.Count == checkBoxes.Count && checkBoxes.Count > 1 && !string.IsNullOrEmpty(AllSelectedText))
                text = AllSelectedText;
            else
                text = string.Join(", ", ticked.Select(TextOf));
            // A null DefaultText or AllSelectedText becomes an empty string here.
            SetValue(SelectedTextPropertyKey, text ?? string.Empty);
        }

        private string TextOf(MultiSelectComboBoxItem item)
        {
            var data = item.DataItem;
            if (data == null) return string.Empty;
            if (!string.IsNullOrEmpty(DisplayMemberPath))
            {
                // Looked up by reflection on the DataItem's runtime type each time; a name that no
                // public property has falls back to the DataItem's ToString, and a property
                // holding null gives an empty text.
                var property = data.GetType().GetProperty(DisplayMemberPath);
                if (property != null) return property.GetValue(data)?.ToString() ?? string.Empty;
            }
            return data.ToString();
        }

        private void OnItemButtonClick(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the entry it was generated for; a click from any
            // other source is ignored.
            if (!((sender as FrameworkElement)?.DataContext is MultiSelectComboBoxItem item)) return;
            // Closing first raises DropDownClosed before ButtonItemClick; the command then runs
            // only if CanExecute allows the entry.
            IsDropDownOpen = false;
            RaiseEvent(new ButtonItemClickEventArgs(ButtonItemClickEvent, this, item));
            if (ButtonCommand?.CanExecute(item) == true)
                ButtonCommand.Execute(item);
        }
    }
}
