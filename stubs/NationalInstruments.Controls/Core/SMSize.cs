// Stand-in for NI's SMSize (a size of doubles, convertible to a WPF Size).
using System.Windows;

namespace NationalInstruments.Core
{
    /// <summary>A width and a height.</summary>
    public struct SMSize
    {
        /// <summary>Creates the size.</summary>
        public SMSize(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        /// <summary>Width.</summary>
        public double Width { get; private set; }

        /// <summary>Height.</summary>
        public double Height { get; private set; }

        /// <summary>Converts to a WPF size.</summary>
        public static implicit operator Size(SMSize size)
        {
            return new Size(size.Width, size.Height);
        }
    }
}
