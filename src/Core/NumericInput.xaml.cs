/*
 * Shows a Variable as a title, a NumericTextBox and a type label. It passes the Variable's data
 * type and its IsHexadecimal and IsNegative results to NbValue before the value. Edits return
 * through NbValue's ValueChanged and are written to the Variable; Refresh pushes the Variable's
 * current Value into the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Core
{
    /// <summary>
    /// Interaction logic for NumericInput.xaml
    /// </summary>
    internal partial class NumericInputControl : UserControl, IVarValueEditor
    {
        private Variable varValue;

        public NumericInputControl()
        {
            InitializeComponent();
        }

        public Variable VarValue
        {
            get => varValue;

            set
            {
                varValue = value;

                NbValue.SetKind(varValue.GetDataType());
                NbValue.SetIsHexadecimal(varValue.IsHexadecimal());
                NbValue.SetIsNegative(varValue.IsNegative());
                // The kind and both flags must be set before this call, because SetNumericValue
                // negates and formats with them. The Text it sets raises ValueChanged, which
                // writes back to VarValue.Value.
                NbValue.SetNumericValue(varValue.Value);

                TbTitle.Text = varValue.Title;
                TbType.Text = GetCategoryDescription(varValue.GetDataType());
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
            NbValue.SetNumericValue(varValue.Value);
        }

        private string GetCategoryDescription(DataType category)
        {
            // When IsHexadecimal() is true, the hex label is used whatever the kind.
            if (VarValue.IsHexadecimal())
            {
                return LocalizedText.Instance.GetHexFormat();
            }
            else
            {
                string value = string.Empty;

                // Kinds not listed leave the label empty.
                switch (category)
                {
                    case DataType.Sbyte:
                    case DataType.Short:
                    case DataType.Int:
                    case DataType.Long:
                    case DataType.SbytePtr:
                    case DataType.ShortPtr:
                    case DataType.IntPtr:
                    case DataType.LongPtr:
                        value = LocalizedText.Instance.GetIntFormat();
                        break;
                    case DataType.Byte:
                    case DataType.UShort:
                    case DataType.UInt:
                    case DataType.ULong:
                    case DataType.BytePtr:
                    case DataType.UShortPtr:
                    case DataType.UIntPtr:
                    case DataType.ULongPtr:
                        value = LocalizedText.Instance.GetUintFormat();
                        break;
                    case DataType.Float:
                    case DataType.Double:
                    case DataType.FloatPtr:
                    case DataType.DoublePtr:
                        value = LocalizedText.Instance.GetFloatFormat();
                        break;
                }

                return value;
            }
        }

        private void NbValue_OnValueChanged(object value)
        {
            // Wired in the XAML to NbValue's ValueChanged, so it only receives values already
            // clamped to Min and Max.
            VarValue.Value = value;
        }
    }
}
