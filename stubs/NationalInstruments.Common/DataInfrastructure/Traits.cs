// Stand-in for NI DataInfrastructure's buffer traits.
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.DataInfrastructure
{
    /// <summary>What a trait applies to.</summary>
    public enum TraitScope
    {
        /// <summary>The whole buffer.</summary>
        BufferScope
    }

    /// <summary>A piece of information attached to a buffer.</summary>
    public abstract class Trait
    {
        /// <summary>Creates the trait.</summary>
        protected Trait(TraitScope scope)
        {
            Scope = scope;
        }

        /// <summary>What the trait applies to.</summary>
        public TraitScope Scope { get; private set; }
    }

    /// <summary>The traits of a buffer.</summary>
    public sealed class TraitSet : Collection<Trait>
    {
    }

    /// <summary>A named value attached to a buffer.</summary>
    public sealed class NamedValueTrait : Trait
    {
        /// <summary>Creates the trait.</summary>
        public NamedValueTrait(TraitScope scope, string name, object value)
            : base(scope)
        {
            Name = name;
            Value = value;
        }

        /// <summary>Name of the value.</summary>
        public string Name { get; private set; }

        /// <summary>The value.</summary>
        public object Value { get; private set; }

        /// <summary>Returns the value named <paramref name="name"/> in <paramref name="traits"/>, or null.</summary>
        public static object GetNamedValue(TraitSet traits, TraitScope scope, string name)
        {
            var trait = traits.OfType<NamedValueTrait>().LastOrDefault(t => t.Scope == scope && t.Name == name);
            return trait == null ? null : trait.Value;
        }
    }

    /// <summary>Distance between neighbouring values, relative to the display size.</summary>
    public struct RelativeInterval
    {
        /// <summary>Creates the interval.</summary>
        public RelativeInterval(double value)
            : this()
        {
            Value = value;
        }

        /// <summary>The interval.</summary>
        public double Value { get; private set; }
    }

    /// <summary>Tells the relative interval of a buffer's values.</summary>
    public sealed class RelativeIntervalTrait : Trait
    {
        /// <summary>Creates the trait.</summary>
        public RelativeIntervalTrait(TraitScope scope, RelativeInterval interval)
            : base(scope)
        {
            Interval = interval;
        }

        /// <summary>The interval.</summary>
        public RelativeInterval Interval { get; private set; }
    }
}
