/*
 * Plain view model whose three string properties raise PropertyChanged solely through the INPC
 * aspect.
 */
using PostSharpAOP.Attributes;

namespace PostSharpAOP.ViewModels
{
    [INPC]
    public class MainWindowViewModel
    {
        public string DummyProp1 { get; set; }
        public string DummyProp2 { get; set; }
        public string DummyProp3 { get; set; }
    }
}
