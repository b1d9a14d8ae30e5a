using System;
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// Base of the attributes: holds availability and access and tells its owner, through the
    /// callback given at construction, each time anything of the attribute changes.
    /// </summary>
    public abstract class AttributeBase : IAttribute
    {
        private readonly Action<IAttribute> changed;
        private bool available = true;
        private AttributeAccess access = AttributeAccess.ReadWrite;

        /// <param name="changed">Told when the attribute changes (e.g. <see cref="Instrument.OnAttributeChanged"/>); may be null.</param>
        protected AttributeBase(Action<IAttribute> changed)
        {
            this.changed = changed;
            (changed?.Target as Instrument)?.Own(this);
        }

        public bool Available
        {
            get => available;
            set => Set(ref available, value);
        }

        public AttributeAccess Access
        {
            get => access;
            set => Set(ref access, value);
        }

        /// <summary>Stores <paramref name="value"/> and tells the owner if it differs.</summary>
        protected void Set<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnChanged();
            }
        }

        protected void OnChanged() => changed?.Invoke(this);
    }

    /// <summary>
    /// An attribute holding a value. Setting <see cref="CurrentValue"/> is refused when the access is
    /// read-only and goes through <see cref="Coerce"/>; the owner writes any value with <see cref="Update"/>.
    /// </summary>
    public abstract class ValueAttribute<T> : AttributeBase
    {
        private T current;

        protected ValueAttribute(Action<IAttribute> changed, T value)
            : base(changed)
        {
            current = value;
        }

        public T CurrentValue
        {
            get => current;
            set
            {
                if (Access == AttributeAccess.ReadWrite && Coerce(ref value))
                {
                    Update(value);
                }
            }
        }

        /// <summary>Sets the value as the owner (e.g. read from the device), whatever the access.</summary>
        public void Update(T value)
        {
            if (!ValueEquals(current, value))
            {
                current = value;
                OnChanged();
            }
        }

        /// <summary>Brings a value set by the user into the valid ones; false refuses it.</summary>
        protected virtual bool Coerce(ref T value) => true;

        protected virtual bool ValueEquals(T first, T second) => EqualityComparer<T>.Default.Equals(first, second);
    }
}
