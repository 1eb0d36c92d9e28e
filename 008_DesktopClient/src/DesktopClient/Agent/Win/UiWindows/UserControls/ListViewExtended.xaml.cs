/*
 * Wraps a ListView so that each item's Selected flag in the view model follows the control's
 * selection, and shows a translated "selected of total" count. Item clicks set or toggle the model
 * flag directly. SelectionChanged copies the ListView's added and removed rows into the model
 * flags, with a flag that makes re-entrant calls return at once. A select-all checkbox selects or
 * deselects every row. CollectionChanged on the bound collection is hooked when ItemsSource is
 * assigned and unhooked on unload, and every collection change recomputes the count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.WinUI.UI;
using DesktopClient.Agent.Library.Collections;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Win.Providers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Win.UiWindows.UserControls;

public sealed partial class ListViewExtended : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Static and shared by all instances; the constructor already formats the count with it, so it
    /// must be assigned before any control is created.
    /// </summary>
    internal static TranslationProvider TranslationProvider { get; set; }

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
        typeof(string), typeof(ListViewExtended), new PropertyMetadata(null));

    public static readonly DependencyProperty SelectAllVisibilityProperty =
        DependencyProperty.Register(nameof(SelectAllVisibility),
            typeof(Visibility), typeof(ListViewExtended), new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Changes go through OnItemsSourceChanged, which moves the CollectionChanged subscription from
    /// the old collection to the new one.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource),
        typeof(UiRangeObservableCollection<IListItemView>), typeof(ListViewExtended),
        new PropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
        nameof(ItemTemplate),
        typeof(DataTemplate), typeof(ListViewExtended),
        new PropertyMetadata(null));

    public static readonly DependencyProperty ExpandableListItemProperty = DependencyProperty.Register(
        nameof(ExpandableListItem),
        typeof(bool), typeof(ListViewExtended),
        new PropertyMetadata(false));

    /// <summary>
    /// Last clicked item, compared by reference in ListView_ItemClick to tell a repeat click from a
    /// click on another item.
    /// </summary>
    private object _selectedItem;
    /// <summary>
    /// True while SelectionChanged is being handled, so selection changes made inside the handler,
    /// such as SelectRange, are ignored rather than processed again.
    /// </summary>
    private bool _processingSelectionChangedEvent;
    /// <summary>
    /// True only for the duration of the DeselectAll call in SelectAll_Click.
    /// </summary>
    private bool _processingDeselectAll;

    public ListViewExtended()
    {
        InitializeComponent();

        UpdateSelectedCount(SelectedText, ListView.Items.OfType<IListItemView>());
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public Visibility SelectAllVisibility
    {
        get => (Visibility)GetValue(SelectAllVisibilityProperty);
        set => SetValue(SelectAllVisibilityProperty, value);
    }

    public event EventHandler<RoutedEventArgs> SelectAllClicked;
    public event PropertyChangedEventHandler PropertyChanged;

    public bool ExpandableListItem
    {
        get => (bool)GetValue(ExpandableListItemProperty);
        set => SetValue(ExpandableListItemProperty, value);
    }

    /// <summary>
    /// False when no collection is bound, and true for an empty collection because All over no
    /// items is true.
    /// </summary>
    public bool SelectAllChecked => ItemsSource is not null && ItemsSource.All(x => x.Selected);

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);

        set => SetValue(ItemTemplateProperty, value);
    }

    public UiRangeObservableCollection<IListItemView> ItemsSource
    {
        get => (UiRangeObservableCollection<IListItemView>)GetValue(ItemsSourceProperty);

        set => SetValue(ItemsSourceProperty, value);
    }

    public void SelectAllSafe()
    {
        ListView.SelectAllSafe();
    }

    public void SelectAll()
    {
        ListView.SelectAll();
    }

    [SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Event handler")]
    private async void ListView_Loaded(object sender, RoutedEventArgs e)
    {
        if (SelectAllVisibility == Visibility.Visible)
        {
            // All rows are selected only when the select-all box is visible, and only after a 100
            // ms delay.
            await Task.Delay(100);
            ListView.SelectAllSafe();
        }
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The callback is registered only on this type's ItemsSourceProperty, so d is this
        // control.
        var control = d as ListViewExtended;

        if (e.OldValue is UiRangeObservableCollection<IListItemView> oldCollection)
            oldCollection.CollectionChanged -= control.OnListCollectionChanged;

        if (e.NewValue is UiRangeObservableCollection<IListItemView> newCollection)
        {
            newCollection.CollectionChanged += control.OnListCollectionChanged;
            UpdateSelectedCount(control.SelectedText, newCollection);
        }
    }

    private void OnListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateSelectedCount(SelectedText, ListView.Items.OfType<IListItemView>());
    }

    /// <summary>
    /// The template takes the selected count as {0} and the total as {1}; with 2 of 5 items
    /// selected, the arguments are 2 and 5.
    /// </summary>
    private static void UpdateSelectedCount(TextBlock textBlock, IEnumerable<IListItemView> items)
    {
        var selectedCount = items.Count(x => x.Selected);
        var total = items.Count();

        textBlock.Text = string.Format(TranslationProvider.GetTranslation("SelectedItemsCounts.Text"), selectedCount, total);
    }

    private void ListView_ItemClick(object sender, ItemClickEventArgs e)
    {
        var item = e.ClickedItem as IListItemView;

        // In expandable mode, a click on a different item always selects it, and a second click on
        // the same item toggles it. Clicking A selects A, clicking A again clears it, and clicking
        // B selects B. Otherwise every click toggles.
        if (ExpandableListItem)
        {
            if (_selectedItem != e.ClickedItem)
            {
                item.Selected = true;
            }
            else
            {
                item.Selected = !item.Selected;
            }
        }
        else
        {
            item.Selected = !item.Selected;
        }

        _selectedItem = e.ClickedItem;

        ItemClick?.Invoke(this, e);
    }

    public event EventHandler<ItemClickEventArgs> ItemClick;

    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_processingSelectionChangedEvent)
        {
            return;
        }

        _processingSelectionChangedEvent = true;

        var listView = sender as ListView;

        // Keeps rows the model still marks Selected: the ListView's deselection is undone and the
        // row is dropped from RemovedItems, unless the row has left the list. This is skipped
        // during deselect-all so that rows really clear.
        if (ExpandableListItem && !_processingDeselectAll)
        {
            // Looks for the first removed row whose model flag is still true.
            var removedSelectedItem = e.RemovedItems.FirstOrDefault(x => (x as IListItemView).Selected);

            if (removedSelectedItem is not null && listView.Items.Contains(removedSelectedItem))
            {
                var removedSelectedItemIndex = listView.Items.IndexOf(removedSelectedItem);
                listView.SelectRange(new ItemIndexRange(removedSelectedItemIndex, 1));
                e.RemovedItems.Remove(removedSelectedItem);
            }

            // If nothing is left to apply after the row is restored, the guard is cleared and the
            // method returns without recounting or raising events.
            if (!e.RemovedItems.Any() && !e.AddedItems.Any())
            {
                _processingSelectionChangedEvent = false;
                return;
            }
        }

        e.AddedItems.ForEach(x => (x as IListItemView).Selected = true);
        e.RemovedItems.ForEach(x => (x as IListItemView).Selected = false);

        // The guard is cleared before the events are raised, so selection changes made by
        // SelectionChanged subscribers are handled normally.
        _processingSelectionChangedEvent = false;
        UpdateSelectedCount(SelectedText, ItemsSource);
        SelectionChanged?.Invoke(this, e);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectAllChecked)));
    }

    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
        // Unchecking sets _processingDeselectAll around DeselectAll so that expandable mode does
        // not re-select rows whose model flag is still true. SelectAllClicked is raised in both
        // cases.
        if ((sender as CheckBox).IsChecked.Value)
        {
            ListView.SelectAll();
        }
        else
        {
            _processingDeselectAll = true;
            ListView.DeselectAll();
            _processingDeselectAll = false;
        }

        SelectAllClicked?.Invoke(this, e);
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        // Removing its own handler means this cleanup runs only once, on the first unload.
        Unloaded -= UserControl_Unloaded;

        if (ItemsSource is not null)
            ItemsSource.CollectionChanged -= OnListCollectionChanged;
    }
}
