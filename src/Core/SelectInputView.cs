/*
 * Shows a title and one radio button per choice of a Variable, and keeps the checked button and
 * the variable's value in step. Setting VarValue draws the buttons. RegisterEvent then hooks each
 * button so that checking it writes its Tag back to the variable, and UnRegisterEvent unhooks
 * them. Refresh re-checks the button whose Tag equals the current value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Core
{
    /// <summary>
    /// SelectInput.xaml 的交互逻辑
    /// </summary>
    internal partial class SelectInputView : UserControl, IVarValueEditor
    {
        private Variable _varValue;
        public SelectInputView()
        {
            InitializeComponent();
        }

        public Variable VarValue
        {
            get => _varValue;
            set
            {
                _varValue = value;
                TbTitle.Text = _varValue.Title;
                DrawUIFromSelect();
            }
        }

        public void RegisterEvent()
        {
            foreach (var item in ParamPanel.Children)
            {
                ((RadioButton)item).Checked += ChangeData;
            }
        }
        public void UnRegisterEvent()
        {
            foreach (var item in ParamPanel.Children)
            {
                ((RadioButton)item).Checked -= ChangeData;
            }
        }
        public void Refresh()
        {
            var selValue = _varValue.Value;
            foreach (RadioButton item in ParamPanel.Children)
            {
                // Object Equals compares boxed values by value. If no Tag matches, no button's
                // state changes. If events are hooked, checking here writes the same value back
                // through ChangeData.
                if (item.Tag.Equals(selValue))
                {
                    item.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// 绘制UI界面
        /// </summary>
        private void DrawUIFromSelect()
        {
            var selValue = _varValue.Value;
            foreach (Pair<string, object> item in _varValue.GetChildren())
            {
                // Sharing the variable's Name as GroupName makes these buttons exclusive with each
                // other. Tag keeps the choice's value for ChangeData and Refresh.
                var radio = new RadioButton
                {
                    GroupName = _varValue.Name,
                    Content = Extensions.ParsePair(item.Key),
                    Tag = item.Value
                };
                // RegisterEvent only hooks buttons already in the panel, so this initial check
                // does not write to the variable if hooks are added after drawing.
                if (selValue.Equals(item.Value))
                {
                    radio.IsChecked = true;
                }

                ParamPanel.Children.Add(radio);
            }
        }
        /// <summary>
        /// 修改数据
        /// </summary>
        private void ChangeData(object sender, RoutedEventArgs e)
        {
            var rb = (FrameworkElement)sender;
            // For choices ("Low", 1) and ("High", 2), checking High sets Value to 2.
            _varValue.Value = rb.Tag;
        }

    }
}
