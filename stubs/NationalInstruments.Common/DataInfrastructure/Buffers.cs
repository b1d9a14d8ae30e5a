// Stand-in for NI DataInfrastructure's data buffers and buffer pools.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NationalInstruments.Common;

namespace NationalInstruments.DataInfrastructure
{
    /// <summary>Unit of the values in a buffer.</summary>
    public sealed class Unit
    {
        /// <summary>No unit.</summary>
        public static readonly Unit None = new Unit();
    }

    /// <summary>A block of values with traits.</summary>
    public abstract class Buffer : IDisposable
    {
        private readonly TraitSet traits = new TraitSet();

        /// <summary>Number of values.</summary>
        public abstract int Size { get; }

        /// <summary>Traits that describe the values.</summary>
        public TraitSet Traits
        {
            get { return traits; }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }
    }

    /// <summary>A read-only block of values.</summary>
    public sealed class Buffer<T> : Buffer
    {
        private readonly T[] values;

        internal Buffer(T[] values)
        {
            this.values = values;
        }

        /// <inheritdoc/>
        public override int Size
        {
            get { return values.Length; }
        }

        /// <summary>Gets the value at <paramref name="index"/>.</summary>
        public T this[int index]
        {
            get { return values[index]; }
        }
    }

    /// <summary>A block of values being written; <see cref="MakeReadable"/> hands it over as a <see cref="Buffer{T}"/>.</summary>
    public sealed class WritableBuffer<T> : IDisposable
    {
        private readonly T[] values;

        internal WritableBuffer(int size)
        {
            values = new T[size];
        }

        /// <summary>Returns an indexer that writes straight into the values.</summary>
        public object TryGetArrayIndexer()
        {
            return new ArrayDataStoreIndexer(values);
        }

        /// <summary>Returns the written values as a read-only buffer.</summary>
        public Buffer<T> MakeReadable()
        {
            return new Buffer<T>(ArrayUtility.Copy(values));
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }

        /// <summary>Writes values of a <see cref="WritableBuffer{T}"/>.</summary>
        public sealed class ArrayDataStoreIndexer
        {
            private readonly T[] values;

            internal ArrayDataStoreIndexer(T[] values)
            {
                this.values = values;
            }

            /// <summary>Gets or sets the value at <paramref name="index"/>.</summary>
            public T this[int index]
            {
                get { return values[index]; }
                set { values[index] = value; }
            }
        }
    }

    /// <summary>A set of buffers of the same type.</summary>
    public sealed class BufferCollection<T> : ReadOnlyCollection<Buffer<T>>
    {
        /// <summary>Creates the collection.</summary>
        public BufferCollection(IList<Buffer<T>> buffers)
            : base(buffers)
        {
        }
    }

    /// <summary>Hands out buffers.</summary>
    public sealed class BufferPool
    {
        /// <summary>The shared pool.</summary>
        public static readonly BufferPool Default = new BufferPool();

        /// <summary>Returns a buffer holding a copy of <paramref name="values"/>.</summary>
        public Buffer<T> GetBuffer<T>(T[] values, Unit unit)
        {
            return new Buffer<T>(ArrayUtility.Copy(values));
        }

        /// <summary>Returns a buffer of <paramref name="size"/> values to write.</summary>
        public WritableBuffer<T> GetWritableBuffer<T>(int size)
        {
            return new WritableBuffer<T>(size);
        }

        /// <summary>Returns one buffer holding the values of all <paramref name="buffers"/> in order.</summary>
        public static Buffer<T> Join<T>(IEnumerable<Buffer<T>> buffers, Unit unit)
        {
            return new Buffer<T>(buffers.SelectMany(b => Enumerable.Range(0, b.Size).Select(i => b[i])).ToArray());
        }
    }

    /// <summary>Creates buffers of computed sequences.</summary>
    public static class SequenceBufferPool
    {
        /// <summary>
        /// Returns <paramref name="size"/> values starting at <paramref name="start"/> that grow by <paramref name="interval"/>
        /// every <paramref name="repeat"/> values.
        /// </summary>
        public static Buffer<double> CreateIntervalBuffer(int size, Unit unit, double start, double interval, int repeat)
        {
            var values = new double[Math.Max(size, 0)];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = start + (interval * (i / repeat));
            }

            return new Buffer<double>(values);
        }

        /// <summary>Returns <paramref name="size"/> copies of <paramref name="value"/>.</summary>
        public static Buffer<double> CreateConstantBuffer(int size, Unit unit, double value)
        {
            return new Buffer<double>(Enumerable.Repeat(value, Math.Max(size, 0)).ToArray());
        }
    }

    /// <summary>Creates buffers from arrays.</summary>
    public static class NumericArrayBufferPool
    {
        /// <summary>Returns a buffer holding a copy of <paramref name="values"/>.</summary>
        public static Buffer<double> CreateNumericArrayBuffer(double[] values)
        {
            return new Buffer<double>(ArrayUtility.Copy(values));
        }
    }
}
