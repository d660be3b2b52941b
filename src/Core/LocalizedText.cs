/*
 * The texts the controls show, in the language of the Trainer panel.
 */
namespace Core
{
    internal class LocalizedText
    {
        public static readonly LocalizedText Instance = new LocalizedText();

        public string GetClickToSetHotkey()
        {
            return "点击这里更改热键";
        }

        public string GetPressHotkeyPrompt()
        {
            return "现在按下你的热键";
        }

        public string GetNotSet()
        {
            return "未设置";
        }

        public string GetXpadLabel()
        {
            return "手柄";
        }

        public string GetHexFormat()
        {
            return "十六进制";
        }

        public string GetIntFormat()
        {
            return "整数";
        }

        public string GetUintFormat()
        {
            return "无符号整数";
        }

        public string GetFloatFormat()
        {
            return "浮点数";
        }
    }
}
