/*
 * The button type the panels place in their XAML.
 */
using System.Windows.Controls;

namespace Core
{
    internal class LabeledButton : Button
    {
    }
}
