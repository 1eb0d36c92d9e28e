/*
 * An ItemsRepeater that sets DataContext on realized items and stripes rows. After each layout
 * pass it collects descendants whose string Tag contains AlternateForTag and sorts them top to
 * bottom relative to the repeater. It sets every second one's Background to AlternateBackground
 * and clears it on the rest. The toggle is reset at the start of each pass, so the topmost tagged
 * row is never striped.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Application = Microsoft.UI.Xaml.Application;
using UIElement = Microsoft.UI.Xaml.UIElement;

namespace DesktopClient.Agent.Win.Controls;

public class ExtendedItemsRepeater : ItemsRepeater
{
    private bool _alternate;

    // Create a dependency property to map the alternative tag to use.
    public static readonly DependencyProperty AlternateForTagProperty =
        DependencyProperty.Register(nameof(AlternateForTag), typeof(string), typeof(ExtendedItemsRepeater), new(null));

    // Create a dependency property to map to the alternative background color
    public static readonly DependencyProperty AlternateBackgroundProperty =
        DependencyProperty.Register(nameof(AlternateBackground), typeof(Brush), typeof(ExtendedItemsRepeater), new PropertyMetadata(null, OnPropertyChangedCallback));

    public Brush AlternateBackground
    {
        get => (Brush)GetValue(AlternateBackgroundProperty);
        set => SetValue(AlternateBackgroundProperty, value);
    }

    /// <summary>
    /// Changing AlternateBackground forces a layout update so the stripes can take the new brush.
    /// Changing AlternateForTag has no such callback.
    /// </summary>
    private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ExtendedItemsRepeater extendedItemsRepeater)
        {
            extendedItemsRepeater.UpdateLayout();
        }
    }

    public string AlternateForTag
    {
        set => SetValue(AlternateForTagProperty, value);
        get => (string)GetValue(AlternateForTagProperty);
    }

    public ExtendedItemsRepeater()
    {
        LayoutUpdated += OnLayoutUpdated;

        // For virtualizing ItemsRepeater we also want the DataTemplate supplied DataContext.
        // Unfortunately the implementation of ItemsRepeater currently doesn't set the DataContext
        // of virtualized items. To make ItemsRepeater useable until DataContext support is added,
        // we'll do it here.
        ElementPrepared += OnElementPrepared;
    }

    private void OnElementPrepared(ItemsRepeater sender, ItemsRepeaterElementPreparedEventArgs args)
    {
        // The index is checked against the source count, so a negative or stale index never
        // reaches GetAt.
        if (args.Element is FrameworkElement element && args.Index >= 0 && args.Index < sender.ItemsSourceView.Count)
        {
            element.DataContext = sender.ItemsSourceView.GetAt(args.Index);
        }
    }

    private void OnLayoutUpdated(object sender, object e)
    {
        _alternate = false;
        // Without a tag nothing is recolored, and any earlier backgrounds stay as they were.
        if (AlternateForTag != null)
        {
            UpdateBackground();
        }
    }

    private void UpdateBackground()
    {
        var allElementsWithTag = new List<object>();
        GetElementsWithTag(this, AlternateForTag, ref allElementsWithTag);

        foreach (var element in OrderElementsByYPosition(allElementsWithTag))
        {
            // Each tagged element needs a public Background property, which is set by reflection.
            // Example: tagged rows at Y 0, 40 and 80 get null, AlternateBackground and null.
            element.GetType().GetProperty("Background")!.SetValue(element, _alternate ? AlternateBackground : null);
            _alternate = !_alternate;
        }
    }

    private void GetElementsWithTag(DependencyObject reference, string tagName, ref List<object> elementsList)
    {
        if (reference == null)
            return;

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(reference); i++)
        {
            var child = VisualTreeHelper.GetChild(reference, i);
            if (child is FrameworkElement childFrameworkElement)
            {
                // elements placed far off screen are not taken into account
                if (!(childFrameworkElement.ActualOffset.X < -5000 && childFrameworkElement.ActualOffset.Y < -5000))
                {
                    if (childFrameworkElement.Tag is string tagValue)
                    {
                        // Substring match: a tag of rowHeader is matched by an AlternateForTag of
                        // row.
                        if (tagValue.Contains(tagName))
                        {
                            elementsList.Add(child);
                        }
                    }
                }
            }

            // The walk continues below matched elements, so nested tagged elements join the same
            // alternation.
            GetElementsWithTag(child, tagName, ref elementsList);
        }
    }

    private IEnumerable<object> OrderElementsByYPosition(IEnumerable<object> elements)
    {
        // Sorting uses each element's top-left corner mapped into the repeater's coordinates.
        return elements.OrderBy(x => ((FrameworkElement)x).TransformToVisual(this).TransformPoint(new(0, 0)).Y);
    }
}
