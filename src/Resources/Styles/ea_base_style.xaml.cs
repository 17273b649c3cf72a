/*
 * Code-behind for a MAUI resource dictionary filled from its paired XAML.
 */
using Microsoft.Maui.Controls;

namespace norvinia.Resources.Styles {
    public partial class ea_base_style : ResourceDictionary {
        public ea_base_style() {
            // Loads the XAML-declared resources; without this call, the dictionary stays empty.
            InitializeComponent();
        }
    }
}
