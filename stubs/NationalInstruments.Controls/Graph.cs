// Stand-in for NI Measurement Studio's MixedGraph: holds axes, plots and data; it draws and finds nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.ViewportManagement;

namespace NationalInstruments.Controls
{
    /// <summary>Layer of a graph an item draws in.</summary>
    public enum GraphLayerPosition
    {
        /// <summary>Behind the plots.</summary>
        Background
    }

    /// <summary>A graph that draws its children in layers.</summary>
    public abstract class LayeredGraph : Control
    {
        /// <summary>Identifies the attached Position property.</summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached(
            "Position", typeof(GraphLayerPosition), typeof(LayeredGraph));

        /// <summary>Sets the layer <paramref name="element"/> draws in.</summary>
        public static void SetPosition(DependencyObject element, GraphLayerPosition value)
        {
            element.SetValue(PositionProperty, value);
        }
    }

    /// <summary>Dimensions a graph search compares.</summary>
    [Flags]
    public enum SearchDimensions
    {
        /// <summary>The horizontal plot dimension.</summary>
        PlotX = 1
    }

    /// <summary>Directions a graph search looks in.</summary>
    public enum SearchDirections
    {
        /// <summary>Towards smaller values.</summary>
        Left,

        /// <summary>Towards larger values.</summary>
        Right
    }

    /// <summary>Watches the data of one plot for searches.</summary>
    public interface IPlotObserver
    {
    }

    /// <summary>Watches the data of one plot of type <typeparamref name="TPlot"/>.</summary>
    public abstract class PlotObserverBase<TPlot> : IPlotObserver
    {
    }

    /// <summary>Chooses the plots a search looks at.</summary>
    public class PlotsToSearch
    {
        /// <summary>Returns the plots to search; all by default.</summary>
        protected virtual IEnumerable<IPlotObserver> FilterCore(IEnumerable<IPlotObserver> plots)
        {
            return plots;
        }
    }

    /// <summary>What a graph search looks for.</summary>
    public class GraphQueryArgs
    {
        /// <summary>Creates the search settings.</summary>
        public GraphQueryArgs(PlotsToSearch plotsToSearch, SearchDimensions searchDimensions, SearchDirections searchDirections, bool narrowToProperMultiPointPoint)
        {
            PlotsToSearch = plotsToSearch;
            SearchDimensions = searchDimensions;
            SearchDirections = searchDirections;
            NarrowToProperMultiPointPoint = narrowToProperMultiPointPoint;
        }

        /// <summary>Plots to search.</summary>
        public PlotsToSearch PlotsToSearch { get; private set; }

        /// <summary>Dimensions compared.</summary>
        public SearchDimensions SearchDimensions { get; private set; }

        /// <summary>Direction looked in.</summary>
        public SearchDirections SearchDirections { get; private set; }

        /// <summary>Whether a point of a multi-value sample is narrowed to its proper value.</summary>
        public bool NarrowToProperMultiPointPoint { get; private set; }
    }

    /// <summary>A value found on a plot.</summary>
    public class PlotValue
    {
        private readonly Point relativePosition;

        internal PlotValue(IPlotObserver plotObserver, int valueIndex, IList<object> value, Point relativePosition)
        {
            PlotObserver = plotObserver;
            ValueIndex = valueIndex;
            Value = value;
            this.relativePosition = relativePosition;
        }

        /// <summary>The plot the value is on.</summary>
        public IPlotObserver PlotObserver { get; private set; }

        /// <summary>Index of the value in the plot data.</summary>
        public int ValueIndex { get; private set; }

        /// <summary>The value, one item per dimension.</summary>
        public IList<object> Value { get; private set; }

        /// <summary>Position of the value relative to the plot area.</summary>
        public Point GetRelativePosition()
        {
            return relativePosition;
        }
    }

    /// <summary>A graph of analog and digital plots.</summary>
    public class MixedGraph : LayeredGraph
    {
        private readonly Collection<ICartesianAxis> axes = new Collection<ICartesianAxis>();
        private readonly ObservableCollection<MixedPlot> plots;
        private readonly GraphDataCollection data = new GraphDataCollection();
        private readonly ObservableCollection<object> children = new ObservableCollection<object>();
        private readonly DigitalAxis digitalAxis = new DigitalAxis();

        /// <summary>Creates the graph.</summary>
        public MixedGraph()
        {
            plots = new PlotCollection(this);
            Interactions = new GraphInteractionCollection();
        }

        /// <summary>Axes of the graph.</summary>
        public Collection<ICartesianAxis> Axes
        {
            get { return axes; }
        }

        /// <summary>Plots of the graph.</summary>
        public ObservableCollection<MixedPlot> Plots
        {
            get { return plots; }
        }

        /// <summary>Data of the plots, by plot index.</summary>
        public GraphDataCollection Data
        {
            get { return data; }
        }

        /// <summary>Extra items drawn by the graph (renderers, annotations).</summary>
        public ObservableCollection<object> Children
        {
            get { return children; }
        }

        /// <summary>Mouse and keyboard interactions the graph handles itself.</summary>
        public GraphInteractionCollection Interactions { get; set; }

        /// <summary>Axis of the digital plots.</summary>
        public DigitalAxis DigitalAxis
        {
            get { return digitalAxis; }
        }

        /// <summary>Redraws the graph.</summary>
        public void Refresh()
        {
            // This only invalidates the control. The stub draws no plots, so nothing new shows,
            // whereas Measurement Studio redraws the plots.
            InvalidateVisual();
        }

        /// <summary>Size of the area the plots draw in.</summary>
        public Size GetPlotAreaSize()
        {
            return Viewport.PlotAreaSize(this);
        }

        /// <summary>Maps <paramref name="value"/> on <paramref name="scale"/> to a relative position (0 to 1).</summary>
        public double DataToRelative(AxisDouble scale, double value)
        {
            return scale.CreateMapper().Map(value);
        }

        /// <summary>Finds the values nearest to <paramref name="relativePosition"/> on the plots the graph observes.</summary>
        public IEnumerable<PlotValue> FindNearestValues(ICartesianAxis axis, double relativePosition, GraphQueryArgs args)
        {
            // The stand-in graph keeps no plot observers, so there is nothing to find.
            return Enumerable.Empty<PlotValue>();
        }

        /// <summary>Returns the value at <paramref name="index"/> of an observed plot.</summary>
        public PlotValue GetValue(IPlotObserver plotObserver, int index)
        {
            // This stub observes no plots, so it throws for every plot observer. Measurement
            // Studio's MixedGraph returns the value for a plot it observes.
            throw new ArgumentException("The plot is not observed by this graph.", nameof(plotObserver));
        }
    }
}

namespace NationalInstruments.Controls.Graphs
{
    /// <summary>The data of a graph's plots; setting an index past the end grows the collection to it.</summary>
    public sealed class GraphDataCollection : ObservableCollection<object>
    {
        /// <summary>Gets or sets the data of the plot at <paramref name="index"/>.</summary>
        public new object this[int index]
        {
            get { return base[index]; }
            set
            {
                while (Count <= index)
                {
                    Add(null);
                }
                base[index] = value;
            }
        }
    }

    /// <summary>The plots of a graph; tells each plot its graph.</summary>
    internal sealed class PlotCollection : ObservableCollection<MixedPlot>
    {
        private readonly MixedGraph graph;

        public PlotCollection(MixedGraph graph)
        {
            this.graph = graph;
        }

        protected override void InsertItem(int index, MixedPlot item)
        {
            item.Graph = graph;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Graph = null;
            base.RemoveItem(index);
        }
    }
}

namespace NationalInstruments.Controls.ViewportManagement
{
    /// <summary>Geometry of a graph's viewport.</summary>
    internal static class Viewport
    {
        /// <summary>The stand-in graph has no axes or borders drawn, so the plot area is the whole graph.</summary>
        internal static Size PlotAreaSize(FrameworkElement graph)
        {
            return new Size(graph.ActualWidth, graph.ActualHeight);
        }
    }
}
