/*
 * Mirrors a bool Variable in a check box and its Title in a label. Toggling the box writes the
 * Variable back, and Refresh pulls later changes from it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Core
{
    /// <summary>
    /// Interaction logic for BoolInput.xaml
    /// </summary>
    internal partial class BoolInputControl : UserControl, IVarValueEditor
    {
        private Variable varValue;
        private DataType category;

        public BoolInputControl()
        {
            InitializeComponent();
        }

        public DataType GetKind() => category;
        public void SetKind(DataType category) => this.category = category;

        public Variable VarValue
        {
            get => varValue;

            set
            {
                varValue = value;

                // Value must be a boxed bool or the cast throws. Setting IsChecked can raise
                // Checked or Unchecked, which writes the same value back.
                CbxValue.IsChecked = (bool) varValue.Value;

                LbTitle.Text = varValue.Title;
            }
        }

        public void RegisterEvent()
        {
        }

        public void UnRegisterEvent()
        {
        }

        public void Refresh()
        {
            var bValue = (bool) varValue.Value;
            // A null (indeterminate) IsChecked counts as false, and the box is written only when
            // it differs, avoiding a needless write-back.
            if ((CbxValue.IsChecked.HasValue && CbxValue.IsChecked.Value) != bValue)
            {
                CbxValue.IsChecked = bValue;
            }
        }

        private void CbxValue_OnChecked(object sender, RoutedEventArgs e)
        {
            // Wired in the XAML to both Checked and Unchecked.
            VarValue.Value = CbxValue.IsChecked.HasValue && CbxValue.IsChecked.Value;
        }
    }
}
