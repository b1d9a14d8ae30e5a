/*
 * Builds WPF tooltips from two attached properties, Title and Description. A change to either
 * rebuilds the element's tooltip content, and clearing both removes the tooltip. Each ToolTip
 * created is kept in a static list so Close can shut them all at once. The list holds them until
 * OnTextChanged removes one or ClearReferences empties it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>Tooltips made of a title and a description, set on any element.</summary>
    internal static class Tooltip
    {
        /// <summary>
        /// Both properties share OnTextChanged, so setting Title and then Description rebuilds the
        /// content twice, and only the second rebuild sees both values.
        /// </summary>
        private static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached(
            "Title", typeof(string), typeof(Tooltip), new PropertyMetadata(null, OnTextChanged));

        private static readonly DependencyProperty DescriptionProperty = DependencyProperty.RegisterAttached(
            "Description", typeof(string), typeof(Tooltip), new PropertyMetadata(null, OnTextChanged));

        private static readonly List<ToolTip> tips = new List<ToolTip>();

        public static void SetTitle(DependencyObject element, string title)
        {
            element.SetValue(TitleProperty, title);
        }

        public static void SetDescription(DependencyObject element, string description)
        {
            element.SetValue(DescriptionProperty, description);
        }

        /// <summary>Removes the tooltip of <paramref name="element"/>.</summary>
        public static void SetClear(DependencyObject element)
        {
            // Each ClearValue fires OnTextChanged; once both values are empty, the tooltip is
            // detached and dropped from the list.
            element.ClearValue(TitleProperty);
            element.ClearValue(DescriptionProperty);
        }

        /// <summary>Closes every open tooltip.</summary>
        public static void Close()
        {
            foreach (ToolTip tip in tips)
            {
                tip.IsOpen = false;
            }
        }

        /// <summary>Forgets the tooltips made so far (e.g. those of a window that was replaced).</summary>
        public static void ClearReferences()
        {
            // The tooltips stay attached to their elements, but Close no longer reaches them. A
            // later text change reuses the element's existing tip without adding it back to the
            // list.
            tips.Clear();
        }

        private static void OnTextChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            var title = (string)element.GetValue(TitleProperty);
            var description = (string)element.GetValue(DescriptionProperty);
            // The as cast yields null when the element's tooltip is something other than a
            // ToolTip, so a new ToolTip replaces it.
            var tip = ToolTipService.GetToolTip(element) as ToolTip;
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(description))
            {
                ToolTipService.SetToolTip(element, null);
                // When tip is null, Remove just returns false.
                tips.Remove(tip);
                return;
            }
            if (tip == null)
            {
                tip = new ToolTip();
                tips.Add(tip);
                ToolTipService.SetToolTip(element, tip);
            }
            // A fresh panel replaces the old content each time. The title line is always added,
            // even when empty: with Title null and Description "Gain", an empty bold line sits
            // above "Gain".
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
            if (!string.IsNullOrEmpty(description))
            {
                // The description wraps at 300 device-independent units.
                panel.Children.Add(new TextBlock { Text = description, TextWrapping = TextWrapping.Wrap, MaxWidth = 300 });
            }
            tip.Content = panel;
        }
    }
}
