/*
 * The check box type the input views place in their XAML.
 */
using System.Windows.Controls;

namespace Core
{
    internal class ViewSizeCheckBox : CheckBox
    {
    }
}
