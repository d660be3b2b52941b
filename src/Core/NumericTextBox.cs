/*
 * Turns typed or pasted text into a boxed number of the selected DataType and reports it through
 * ValueChanged. Input is checked in stages. OnPreviewTextInput and the paste handler reject
 * characters and strings that cannot belong to the kind. OnTextChanged then parses the whole text
 * with TryParse, clamps it to Min and Max, and raises the event. SetNumericValue works in the
 * other direction: it formats a value into Text, which re-enters OnTextChanged. The kind,
 * hexadecimal and negative flags are plain fields, so they must be set before a value is assigned
 * or text is parsed, because every parse and format reads them.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Core
{
    internal class NumericTextBox : TextBox
    {
        /// <summary>
        /// Unanchored, so IsMatch is true when the text holds at least one digit, dot, plus or
        /// minus anywhere: "a1" passes and "ab" fails.
        /// </summary>
        private static readonly Regex regex_any_number = new Regex(@"[0-9\.\-\+]+", RegexOptions.Compiled);
        /// <summary>
        /// Also unanchored: it matches when any whole word of hex digits appears. "1F" and "x 1F"
        /// pass, but "1G" fails because no word boundary falls between 1 and G.
        /// </summary>
        private static readonly Regex regex_any_hex_full_number = new Regex(@"\b[a-fA-F0-9]+\b", RegexOptions.Compiled);
        /// <summary>
        /// Whole-string signed integer: "-12" and "+7" pass, while "1.0" and an empty string fail.
        /// </summary>
        private static readonly Regex regex_full_int = new Regex(@"^(?:\+|\-)?\d+$", RegexOptions.Compiled);
        /// <summary>
        /// Whole-string digits only, so any sign is refused: "12" passes and "+12" fails.
        /// </summary>
        private static readonly Regex regex_full_positive_int = new Regex(@"^\d+$", RegexOptions.Compiled);
        /// <summary>
        /// Optional sign, digits, and an optional fraction with at least one digit: "-1.5" passes,
        /// while "1." and ".5" fail.
        /// </summary>
        private static readonly Regex regex_full_float = new Regex(@"^(?:\+|\-)?\d+(?:\.\d+)?$", RegexOptions.Compiled);

        /// <summary>
        /// Lower limit read by OnTextChanged. Null means no limit, and a limit whose text TryParse
        /// cannot parse for the current kind is skipped.
        /// </summary>
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(nameof(Min), typeof(object), typeof(NumericTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MinChanged));
        /// <summary>
        /// Upper limit, handled the same way as Min.
        /// </summary>
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(nameof(Max), typeof(object), typeof(NumericTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MaxChanged));

        /// <summary>
        /// Last value parsed or assigned. It is null until SetNumericValue, ParseText or a
        /// parseable text change fills it, and HasValue reports only whether it is set.
        /// </summary>
        private object value;
        /// <summary>
        /// Selected numeric kind. Every parse, format and input check switches on it, and the
        /// constructor starts it at Int.
        /// </summary>
        private DataType category;
        /// <summary>
        /// When set, integer kinds are parsed with NumberStyles.HexNumber and formatted with "X";
        /// float and double do not use it.
        /// </summary>
        private bool isHexadecimal;
        /// <summary>
        /// When set, signed kinds are negated between the stored number and the text; unsigned
        /// kinds pass through unchanged.
        /// </summary>
        private bool isNegative;

        public NumericTextBox()
        {
            category = DataType.Int;

            // Pasted text does not pass through OnPreviewTextInput's per-character check; it gets
            // a whole-string check in OnPastingHandler instead.
            DataObject.AddPastingHandler(this, OnPastingHandler);
        }

        public object Min
        {
            get => GetValue(MinProperty);
            set => SetValue(MinProperty, value);
        }
        public object Max
        {
            get => GetValue(MaxProperty);
            set => SetValue(MaxProperty, value);
        }

        public DataType GetKind() => category;
        public void SetKind(DataType category) => this.category = category;
        public bool GetIsHexadecimal() => isHexadecimal;
        public void SetIsHexadecimal(bool isHexadecimal) => this.isHexadecimal = isHexadecimal;
        public bool GetIsNegative() => isNegative;
        public void SetIsNegative(bool isNegative) => this.isNegative = isNegative;

        public bool HasValue() => value != null;
        /// <summary>
        /// Reparses the current Text and ignores the TryParse result, so unparseable text stores a
        /// zero of the current kind and HasValue is always true afterwards.
        /// </summary>
        public object ParseText()
        {
            TryParse(Text, out value);
            return value;
        }
        /// <summary>
        /// Negates according to the negative flag, then writes the formatted number into Text. A
        /// null value clears the text and disables the box.
        /// </summary>
        public void SetNumericValue(object value)
        {
            if (GetIsNegative())
            {
                value = Negation(value);
            }

            // Equals on boxed values compares type as well as number, so a boxed long 5 does not
            // match a stored int 5 and the text is rewritten.
            if (this.value != null && this.value.Equals(value))
            {
                return;
            }

            this.value = value;

            // Setting Text moves the caret, so the old position is put back only when it still
            // fits. For example, if "1234" becomes "12", a caret at 4 is not restored.
            var selectionStart = SelectionStart;
            // Assigning Text raises OnTextChanged, which parses it again and raises ValueChanged.
            // With the negative flag on an Int kind, SetNumericValue(5) stores -5 and shows "-5";
            // OnTextChanged negates that back, so the field ends as 5 and ValueChanged reports 5.
            Text = value == null ? string.Empty : Format(value);

            if (selectionStart <= Text.Length)
            {
                SelectionStart = selectionStart;
            }

            IsEnabled = value != null;
        }

        private static void MinChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((NumericTextBox) dependencyObject).OnMinChanged(dependencyPropertyChangedEventArgs.NewValue);
        }

        private void OnMinChanged(object value)
        {
        }

        private static void MaxChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((NumericTextBox) dependencyObject).OnMaxChanged(dependencyPropertyChangedEventArgs.NewValue);
        }

        private void OnMaxChanged(object value)
        {
        }

        public event Action<object> ValueChanged;

        /// <summary>
        /// Flips the sign of a boxed number for signed kinds and returns unsigned kinds unchanged.
        /// The unboxing casts need value boxed as exactly the kind's type; an int box with a Long
        /// kind throws InvalidCastException.
        /// </summary>
        private object Negation(object value)
        {
            if (value == null)
            {
                return null;
            }

            switch (GetKind())
            {
                case DataType.Int:
                case DataType.IntPtr:
                    return -(int) value;
                case DataType.UInt:
                case DataType.UIntPtr:
                    return value;
                case DataType.Float:
                case DataType.FloatPtr:
                    return -(float) value;
                case DataType.Sbyte:
                case DataType.SbytePtr:
                    return (sbyte) -(sbyte) value;
                case DataType.Byte:
                case DataType.BytePtr:
                    return value;
                case DataType.Short:
                case DataType.ShortPtr:
                    return (short) -(short) value;
                case DataType.UShort:
                case DataType.UShortPtr:
                    return value;
                case DataType.Long:
                case DataType.LongPtr:
                    return -(long) value;
                case DataType.ULong:
                case DataType.ULongPtr:
                    return value;
                case DataType.Double:
                case DataType.DoublePtr:
                    return -(double) value;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Parses text as the current kind and returns whether that worked. The out value always
        /// receives a boxed number of exactly that type, or a zero of it on failure, so callers
        /// never see null from here.
        /// </summary>
        private bool TryParse(string text, out object value)
        {
            // Integer kinds use the hex or Number style with the current culture. The float and
            // double branches below call the default TryParse, so the hex flag does not change
            // them.
            var numberStyles = GetIsHexadecimal() ? NumberStyles.HexNumber : NumberStyles.Number;
            var numberFormatInfo = NumberFormatInfo.CurrentInfo;
            var result = false;
            switch (GetKind())
            {
                case DataType.Int:
                case DataType.IntPtr:
                    result = int.TryParse(text, numberStyles, numberFormatInfo, out var intValue);
                    if (GetIsNegative())
                    {
                        // With the negative flag, the parsed number is flipped: text "12" yields
                        // -12 and "-12" yields 12.
                        intValue = -intValue;
                    }

                    // Each branch boxes a value of the kind's own type, which is what the unboxing
                    // casts in Negation expect.
                    value = result ? intValue : 0;
                    break;
                case DataType.UInt:
                case DataType.UIntPtr:
                    result = uint.TryParse(text, numberStyles, numberFormatInfo, out var uintValue);
                    value = result ? uintValue : 0u;
                    break;
                case DataType.Float:
                case DataType.FloatPtr:
                    result = float.TryParse(text, out var floatValue);
                    if (GetIsNegative())
                    {
                        floatValue = -floatValue;
                    }

                    value = result ? floatValue : 0f;
                    break;
                case DataType.Sbyte:
                case DataType.SbytePtr:
                    result = sbyte.TryParse(text, numberStyles, numberFormatInfo, out var sbyteValue);
                    if (GetIsNegative())
                    {
                        sbyteValue = (sbyte) -sbyteValue;
                    }

                    value = result ? sbyteValue : (sbyte) 0;
                    break;
                case DataType.Byte:
                case DataType.BytePtr:
                    result = byte.TryParse(text, numberStyles, numberFormatInfo, out var byteValue);
                    value = result ? byteValue : (byte) 0;
                    break;
                case DataType.Short:
                case DataType.ShortPtr:
                    result = short.TryParse(text, numberStyles, numberFormatInfo, out var shortValue);
                    if (GetIsNegative())
                    {
                        shortValue = (short) -shortValue;
                    }

                    value = result ? shortValue : (short) 0;
                    break;
                case DataType.UShort:
                case DataType.UShortPtr:
                    result = ushort.TryParse(text, numberStyles, numberFormatInfo, out var ushortValue);
                    value = result ? ushortValue : (ushort) 0;
                    break;
                case DataType.Long:
                case DataType.LongPtr:
                    result = long.TryParse(text, numberStyles, numberFormatInfo, out var longValue);
                    if (GetIsNegative())
                    {
                        longValue = -longValue;
                    }

                    value = result ? longValue : 0L;
                    break;
                case DataType.ULong:
                case DataType.ULongPtr:
                    result = ulong.TryParse(text, numberStyles, numberFormatInfo, out var ulongValue);
                    value = result ? ulongValue : 0UL;
                    break;
                case DataType.Double:
                case DataType.DoublePtr:
                    result = double.TryParse(text, out var doubleValue);
                    if (GetIsNegative())
                    {
                        doubleValue = -doubleValue;
                    }

                    value = result ? doubleValue : 0d;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// Hex output uses "X", which gives two's-complement digits at the type's width for
        /// negative signed values: int -1 becomes "FFFFFFFF" and sbyte -1 becomes "FF".
        /// int.TryParse with HexNumber reads "FFFFFFFF" back as -1. Float, double and non-hex
        /// values fall through to ToString.
        /// </summary>
        private string Format(object value)
        {
            if (GetIsHexadecimal())
            {
                switch (value)
                {
                    case sbyte valueSbyte:
                        return valueSbyte.ToString("X");
                    case byte valueByte:
                        return valueByte.ToString("X");
                    case short valueShort:
                        return valueShort.ToString("X");
                    case ushort valueUshort:
                        return valueUshort.ToString("X");
                    case int valueInt:
                        return valueInt.ToString("X");
                    case uint valueUint:
                        return valueUint.ToString("X");
                    case long valueLong:
                        return valueLong.ToString("X");
                    case ulong valueUlong:
                        return valueUlong.ToString("X");
                }
            }

            return value.ToString();
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Setting Handled on the preview event stops the TextInput that would insert the
            // characters, so rejected input never reaches Text.
            e.Handled = !CanBeAValidValue(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Selects everything first so an accepted paste replaces the whole contents, which matches
        /// the whole-string patterns in CanBeAPasteValue. Data without a string form is always
        /// refused.
        /// </summary>
        private void OnPastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            SelectAll();

            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var pastedText = (string) e.DataObject.GetData(typeof(string));

                if (!CanBeAPasteValue(pastedText))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Checks a whole pasted string by kind: "-12" passes for Int but not UInt, and "1.5"
        /// passes only for Float and Double. Range is not tested here, so "300" passes for Byte;
        /// byte parsing then fails in OnTextChanged and no ValueChanged is raised.
        /// </summary>
        private bool CanBeAPasteValue(string text)
        {
            if (GetIsHexadecimal())
            {
                return regex_any_hex_full_number.IsMatch(text);
            }

            switch (GetKind())
            {
                case DataType.Sbyte:
                case DataType.Short:
                case DataType.Int:
                case DataType.Long:
                case DataType.SbytePtr:
                case DataType.ShortPtr:
                case DataType.IntPtr:
                case DataType.LongPtr:
                    return regex_full_int.IsMatch(text);
                case DataType.Byte:
                case DataType.UShort:
                case DataType.UInt:
                case DataType.ULong:
                case DataType.BytePtr:
                case DataType.UShortPtr:
                case DataType.UIntPtr:
                case DataType.ULongPtr:
                    return regex_full_positive_int.IsMatch(text);
                case DataType.Float:
                case DataType.Double:
                case DataType.FloatPtr:
                case DataType.DoublePtr:
                    return regex_full_float.IsMatch(text);
                default:
                    // Kinds not listed refuse every paste instead of throwing.
                    return false;
            }
        }

        /// <summary>
        /// Builds the text the box would hold by replacing the selection with the input, then
        /// requires it to parse as the kind with default styles and the current culture. For Byte
        /// with "25" and the caret at the end, typing "6" gives "256", which byte.TryParse rejects.
        /// Hex input skips this and is matched character-wise only.
        /// </summary>
        private bool CanBeAPartialValue(string text)
        {
            if (GetIsHexadecimal())
            {
                return regex_any_hex_full_number.IsMatch(text);
            }
            else if (text == "+" || text == "-")
            {
                // A lone sign is accepted before any parse because "-" by itself fails every
                // TryParse, yet it must be typeable into an empty box.
                return true; // Allows positive and negative signals
            }

            var proposedText = Text
                .Remove(SelectionStart, SelectionLength)
                .Insert(SelectionStart, text);

            switch (GetKind())
            {
                case DataType.Int:
                case DataType.IntPtr:
                    if (int.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.UInt:
                case DataType.UIntPtr:
                    if (uint.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.Float:
                case DataType.FloatPtr:
                    if (float.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.Sbyte:
                case DataType.SbytePtr:
                    if (sbyte.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.Byte:
                case DataType.BytePtr:
                    if (byte.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.Short:
                case DataType.ShortPtr:
                    if (short.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.UShort:
                case DataType.UShortPtr:
                    if (ushort.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.Long:
                case DataType.LongPtr:
                    if (long.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.ULong:
                case DataType.ULongPtr:
                    if (ulong.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                case DataType.Double:
                case DataType.DoublePtr:
                    if (double.TryParse(proposedText, out _))
                    {
                        return true;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return false;
        }

        /// <summary>
        /// Per-kind rules first screen the raw characters; then the number pattern and the parse of
        /// the proposed text decide. Signs are accepted only with the caret at position 0, so for
        /// Int, typing "-" before "5" gives "-5", while typing it after "5" is refused.
        /// </summary>
        private bool CanBeAValidValue(string text)
        {
            if (GetIsHexadecimal())
            {
                return regex_any_hex_full_number.IsMatch(text);
            }

            switch (GetKind())
            {
                // Those category can be negative
                case DataType.Sbyte:
                case DataType.Short:
                case DataType.Int:
                case DataType.Long:
                case DataType.SbytePtr:
                case DataType.ShortPtr:
                case DataType.IntPtr:
                case DataType.LongPtr:
                    if (text == "+" || text == "-")
                    {
                        if (SelectionStart != 0)
                        {
                            return false;
                        }
                    }

                    // Integer kinds never take a decimal point.
                    if (text == ".")
                    {
                        return false;
                    }

                    break;
                // Those categories can't be negative
                case DataType.Byte:
                case DataType.UShort:
                case DataType.UInt:
                case DataType.ULong:
                case DataType.BytePtr:
                case DataType.UShortPtr:
                case DataType.UIntPtr:
                case DataType.ULongPtr:
                    if (text == "+" || text == "-")
                    {
                        return false;
                    }

                    break;
                // Those categories can be negative
                // Also, dots can be added
                case DataType.Float:
                case DataType.Double:
                case DataType.FloatPtr:
                case DataType.DoublePtr:
                    if (text == "+" || text == "-")
                    {
                        if (SelectionStart != 0)
                        {
                            return false;
                        }
                    }

                    // The dot check looks at the whole current Text, so with "1.5" fully selected,
                    // typing "." is still refused.
                    if (text == "." && Text.IndexOf('.') != -1)
                    {
                        return false;
                    }

                    break;
            }

            // Input without any digit, dot or sign, such as "a" outside hex mode, is refused here
            // before any parse is tried.
            return regex_any_number.IsMatch(text) && CanBeAPartialValue(text);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // SelectAll is queued on the dispatcher so it runs after the current focus change has
            // been processed, not during it. This leaves the whole text selected for overwriting.
            this.Dispatcher.InvokeAsync(SelectAll);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Text left below Min while typing is raised to Min once the box loses focus.
            if (Min != null && TryParse(Text, out var parsedValue) && TryParse(Min.ToString(), out var parsedMin)
                && ((IComparable) parsedValue).CompareTo(parsedMin) < 0)
            {
                Text = Min.ToString();
            }
        }

        /// <summary>
        /// Runs for every text change, whether typed, pasted or assigned. Unparseable text,
        /// including an empty box, leaves the stored value and listeners untouched.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            if (!TryParse(Text, out var parsedValue))
            {
                return;
            }

            // Limits are parsed with the same kind and flags as the text, so both are boxed as the
            // same type and compared as such. With Min 0 and Max 100 on Int, typing "150" sets Text
            // to "100"; that assignment re-enters this method, 100 passes both checks, and
            // ValueChanged reports 100. While the box has focus, a value below Min is kept as typed
            // but not stored, since more digits may still bring it into range; losing focus raises
            // it to Min.
            if (Min != null && TryParse(Min.ToString(), out var parsedMin))
            {
                if (((IComparable) parsedValue).CompareTo(parsedMin) < 0)
                {
                    if (!IsKeyboardFocused)
                        Text = Min.ToString();
                    return;
                }
            }

            if (Max != null && TryParse(Max.ToString(), out var parsedMax))
            {
                if (((IComparable) parsedValue).CompareTo(parsedMax) > 0)
                {
                    Text = Max.ToString();
                    return;
                }
            }

            // Only a parsed value inside the limits is stored and reported.
            value = parsedValue;
            ValueChanged?.Invoke(parsedValue);
        }
    }
}
