using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// A binding to the target's inherited <see cref="InstrumentModeBehavior"/> monitor mode that gives
    /// <see cref="MonitorValue"/> while the instrument is monitored and <see cref="ControllerValue"/> otherwise.
    /// </summary>
    public class MonitorBinding : Binding, IValueConverter
    {
        public MonitorBinding()
        {
            Path = new PropertyPath("(0)", InstrumentModeBehavior.MonitorModeProperty);
            RelativeSource = RelativeSource.Self;
            Converter = this;
        }

        public object MonitorValue { get; set; }

        public object ControllerValue { get; set; }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mode = value as MonitorMode?;
            return mode == MonitorMode.Monitor || mode == MonitorMode.Monitoring ? MonitorValue : ControllerValue;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
