// Stands in for the XAML namespace mapping of the NI Measurement Studio WPF controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.ni.com/controls/2009/xaml/presentation", "NationalInstruments.Controls")]
