// Stand-in for NI Measurement Studio's graph configuration attached properties and interaction collection.
using System.Collections.ObjectModel;
using System.Windows;

namespace NationalInstruments.Controls.Primitives
{
    /// <summary>Drawing settings attached to a graph.</summary>
    public static class GraphConfiguration
    {
        /// <summary>Identifies the attached IsAntiAliased property.</summary>
        public static readonly DependencyProperty IsAntiAliasedProperty = DependencyProperty.RegisterAttached(
            "IsAntiAliased", typeof(bool), typeof(GraphConfiguration), new PropertyMetadata(true));

        /// <summary>Identifies the attached ImmediateUpdates property.</summary>
        public static readonly DependencyProperty ImmediateUpdatesProperty = DependencyProperty.RegisterAttached(
            "ImmediateUpdates", typeof(bool), typeof(GraphConfiguration));

        /// <summary>Sets whether lines of <paramref name="graph"/> are anti-aliased.</summary>
        public static void SetIsAntiAliased(DependencyObject graph, bool value)
        {
            graph.SetValue(IsAntiAliasedProperty, value);
        }

        /// <summary>Sets whether <paramref name="graph"/> draws changes at once.</summary>
        public static void SetImmediateUpdates(DependencyObject graph, bool value)
        {
            graph.SetValue(ImmediateUpdatesProperty, value);
        }
    }

    /// <summary>Mouse and keyboard interactions a graph handles itself.</summary>
    public sealed class GraphInteractionCollection : Collection<object>
    {
    }
}
