using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>Side a handle points to.</summary>
    public enum ArrowDirection
    {
        Left,
        Right,
    }

    /// <summary>
    /// The handle of a software bus on the logic analyzer graph: its name and, when expanded, the names of the
    /// lines of the bus drawn under it, one per line of the graph.
    /// </summary>
    public class BusHandle : Handle
    {
        private IEnumerable<string> lines = new string[0];
        private bool isExpanded;
        private string text;
        private double signalHeight, lineHeight, linePadding;

        public new string Text
        {
            get { return text; }
            set { text = value; UpdateContent(); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; UpdateContent(); }
        }

        /// <summary>Names of the lines of the bus, top to bottom.</summary>
        public IEnumerable<string> Lines
        {
            get { return lines; }
            set { lines = value ?? new string[0]; UpdateContent(); }
        }

        /// <summary>Height of the bus's own row in pixels.</summary>
        public double SignalHeight
        {
            get { return signalHeight; }
            set { signalHeight = value; UpdateContent(); }
        }

        /// <summary>Height of the row of each line in pixels.</summary>
        public double LineHeight
        {
            get { return lineHeight; }
            set { lineHeight = value; UpdateContent(); }
        }

        /// <summary>Space between the rows of the lines in pixels.</summary>
        public double LinePadding
        {
            get { return linePadding; }
            set { linePadding = value; UpdateContent(); }
        }

        /// <summary>Keeps the lines shown when the name is set through <see cref="Handle.Text"/>.</summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            var name = newContent as string;
            if (name != null)
            {
                Text = name;
            }
        }

        private void UpdateContent()
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = text, Height = signalHeight > 0 ? signalHeight : double.NaN, VerticalAlignment = VerticalAlignment.Center });
            if (isExpanded)
            {
                foreach (string line in lines)
                {
                    panel.Children.Add(new TextBlock { Text = line, Height = lineHeight > 0 ? lineHeight : double.NaN, Margin = new Thickness(0, linePadding, 0, 0) });
                }
            }
            Content = panel;
        }
    }
}
