/*
 * Code-behind for the pinout window. At construction it builds a map from pinout type to a view
 * taken from the window's resources, choosing the power supply and MSO views by the product type
 * string. It also draws the localized user-load label into a geometry group resource and shifts
 * that label according to its measured width. GetPinoutInstrumentView then serves views from the
 * map.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public sealed partial class PinoutWindow
    {
        private readonly Dictionary<PinoutType, UIElement> viewForPinoutType;

        public PinoutWindow(string productType)
            : base(null)
        {
            InitializeComponent();

            // Both VB-8034 and VB-8054 use the VB8034 power supply view. A productType missing
            // from either map makes the indexer throw KeyNotFoundException when viewForPinoutType
            // is built.
            var powerSupplyViews = new Dictionary<string, UIElement>
            {
                { "NI VB-8012", (UIElement)Resources["VB8012PowerSupplyPinoutView"] },
                { "NI VB-8034", (UIElement)Resources["VB8034PowerSupplyPinoutView"] },
                { "NI VB-8054", (UIElement)Resources["VB8034PowerSupplyPinoutView"] }
            };

            var msoViews = new Dictionary<string, UIElement>
            {
                { "NI VB-8012", (UIElement)Resources["VB8012MsoPinoutView"] },
                { "NI VB-8034", (UIElement)Resources["VB8034MsoPinoutView"] },
                { "NI VB-8054", (UIElement)Resources["VB8054MsoPinoutView"] }
            };

            viewForPinoutType = new Dictionary<PinoutType, UIElement>
            {
                { PinoutType.FGen, (UIElement)Resources["FGenPinoutView"] },
                { PinoutType.PowerSupply, powerSupplyViews[productType] },
                { PinoutType.Digital, (UIElement)Resources["DigitalPinoutView"] },
                { PinoutType.Mso, msoViews[productType] },
                { PinoutType.DmmTwoWireResistance, (UIElement)Resources["DmmTwoWireResistancePinoutView"] },
                { PinoutType.DmmAcVoltage, (UIElement)Resources["DmmAcVoltagePinoutView"] },
                { PinoutType.DmmDcVoltage, (UIElement)Resources["DmmDcVoltagePinoutView"] },
                { PinoutType.DmmCurrentAmp, (UIElement)Resources["DmmCurrentAmpPinoutView"] },
                { PinoutType.DmmCurrentMilliAmp, (UIElement)Resources["DmmCurrentMilliAmpPinoutView"] },
                { PinoutType.DmmDiode, (UIElement)Resources["DmmDiodePinoutView"] }
            };

            var userLoadGroup = (GeometryGroup)Resources["UserLoadGeometryGroup"];
            var userLoadText = ToFormattedText(Strings.UserLoad);
            // Builds the label's outline with its origin at (163, 92) in the group's coordinates
            // and adds it to the group resource.
            var userLoadGeometry = ToGeometry(userLoadText, 163, 92);
            userLoadGroup.Children.Add(userLoadGeometry);

            // Shift based on text length to move the text closer to the right edge of the border.
            var userLoadGeometryTransform = (TranslateTransform)Resources["UserLoadTransform"];
            // For example, text 100 units wide gives X = 35, and a wider label moves further
            // right.
            userLoadGeometryTransform.X = userLoadText.Width - 65;
            userLoadGeometryTransform.Y = -2;
        }

        /// <summary>
        /// Shared typeface used by ToFormattedText, which sets 15-unit black text in the current UI
        /// culture, laid out left to right.
        /// </summary>
        public static readonly Typeface DocumentationFont = new Typeface("Helvetica");

        public static FormattedText ToFormattedText(string text)
        {
            var ft = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, DocumentationFont, 15, Brushes.Black);
            return ft;
        }

        public static Geometry ToGeometry(FormattedText formattedText, double x, double y)
        {
            Geometry geometry = formattedText.BuildGeometry(new Point(x, y));
            // Freezing makes the geometry immutable, which is what allows WPF to use it across
            // threads.
            geometry.Freeze();
            return geometry;
        }

        public UIElement GetPinoutInstrumentView(PinoutType pinout)
        {
            // A pinout type that is not in the map throws KeyNotFoundException.
            return viewForPinoutType[pinout];
        }

        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
