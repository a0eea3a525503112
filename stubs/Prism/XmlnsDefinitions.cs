// Stand-in for the Prism library (not the real package): maps the XAML namespace
// http://prismlibrary.com/ to the stand-in's namespaces used in the app's XAML.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Navigation.Regions")]
