/*
 * Attached flags that limit what a TextBox accepts: digits only up to a maximum, no digits at all,
 * or a decimal with at most two fraction digits shown with thousands separators. Turning a flag on
 * hooks typed-text, key and paste checks that cancel input before it reaches the box. The first
 * typed character also hooks a TextChanged handler that rewrites the text after each change. Each
 * handler asks GetMode which flag is set on its own element, while static fields hold shared
 * scratch state such as the isChanged re-entry guard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Behaviors
{
    public class InputBehaviour
    {

        /// <summary>
        /// Setting it true runs OnValueChanged, which hooks the input handlers; the callback fires
        /// only on a change, so a second true attaches nothing more.
        /// </summary>
        public static readonly DependencyProperty IsNumberOnlyProperty = DependencyProperty.RegisterAttached("IsNumberOnly", typeof(bool), typeof(InputBehaviour), new UIPropertyMetadata(false, OnValueChanged));
        /// <summary>
        /// An unset MaximumNumber reads as int.MaxValue, so an IsNumberOnly field without it takes
        /// any number that fits an int.
        /// </summary>
        public static readonly DependencyProperty MaximumNumberProperty = DependencyProperty.RegisterAttached("MaximumNumber", typeof(int), typeof(InputBehaviour),
         new FrameworkPropertyMetadata(int.MaxValue, OnMaximumNumberChanged));

        /// <summary>
        /// When a number field's value works out to 0, true keeps "0" and false replaces it with
        /// "1".
        /// </summary>
        public static readonly DependencyProperty NumberZeroAllowedProperty = DependencyProperty.RegisterAttached("NumberZeroAllowed", typeof(bool), typeof(InputBehaviour),
           new FrameworkPropertyMetadata(false, FillNumberZeroAllowed));
        /// <summary>
        /// Shared by all elements: the name of the flag set most recently on any element.
        /// Handlers read the mode from the element itself.
        /// </summary>
        private static string propertyName;
        public static readonly DependencyProperty IsCharOnlyProperty = DependencyProperty.RegisterAttached("IsCharOnly", typeof(bool), typeof(InputBehaviour), new UIPropertyMetadata(false, OnValueChanged));
        public static readonly DependencyProperty IsDecimalAllowedProperty = DependencyProperty.RegisterAttached("IsDecimalAllowed", typeof(bool), typeof(InputBehaviour), new UIPropertyMetadata(false, OnValueChanged));

        static int _postion = 0;
        /// <summary>
        /// Set while TextChanged rewrites a decimal box itself, so the nested TextChanged raised by
        /// each Text assignment skips its formatting.
        /// </summary>
        static bool isChanged = false;
        /// <summary>
        /// Accepts an optional integer part, at most one dot and at most two digits after it, or a
        /// dot followed by any number of digits; the empty string also matches. Example: 1234.56
        /// and .5 match, while 1.234 and 1.2.3 do not. Commas must be stripped before matching.
        /// </summary>
        public static Regex decimalRegex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]{0,2}$");
        /// <summary>
        /// Digits, commas and minus signs in any order, including the empty string; it does not
        /// check that the text forms a number.
        /// </summary>
        public static Regex numberRegex = new Regex(@"^[0-9,-]*$");


        public static bool GetIsNumberOnly(UIElement o)
        {
            return (bool)o.GetValue(IsNumberOnlyProperty);
        }

        public static void SetIsNumberOnly(UIElement o, bool value)
        {
            o.SetValue(IsNumberOnlyProperty, value);
        }

        private static void OnMaximumNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            int newValue;
            if (int.TryParse(e.NewValue.ToString(), out newValue))
            {
                d.SetValue(MaximumNumberProperty, newValue);
            }
        }

        public static int GetMaximumNumber(UIElement o)
        {
            return (int)o.GetValue(MaximumNumberProperty);
        }

        public static void SetMaximumNumber(UIElement o, int value)
        {
            o.SetValue(MaximumNumberProperty, value);
        }

        /// <summary>
        /// Static copy of the last NumberZeroAllowed value set on any element. Number fields read
        /// the value from the element itself.
        /// </summary>
        private static bool CanZeroNumberAllowed = false;
        private static void FillNumberZeroAllowed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CanZeroNumberAllowed = bool.Parse(e.NewValue.ToString());
        }

        public static bool GetNumberZeroAllowed(UIElement o)
        {
            return (bool)o.GetValue(NumberZeroAllowedProperty);
        }

        public static void SetNumberZeroAllowed(UIElement o, bool value)
        {
            o.SetValue(NumberZeroAllowedProperty, value);
        }
        public static bool GetIsCharOnly(UIElement o)
        {
            return (bool)o.GetValue(IsCharOnlyProperty);
        }

        public static void SetIsCharOnly(UIElement o, bool value)
        {
            o.SetValue(IsCharOnlyProperty, value);
        }

        public static bool GetIsDecimalAllowed(UIElement o)
        {
            return (bool)o.GetValue(IsDecimalAllowedProperty);
        }

        public static void SetIsDecimalAllowed(UIElement o, bool value)
        {
            o.SetValue(IsDecimalAllowedProperty, value);
        }



        /// <summary>
        /// All three flags land here: true subscribes the preview text, key and paste handlers on
        /// the element, and false removes them.
        /// </summary>
        private static void OnValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            propertyName = e.Property.Name;
            if (!(dependencyObject is UIElement element)) return;

            if (e.NewValue is bool && (bool)e.NewValue)
            {
                element.PreviewTextInput += OnTextInput;
                element.PreviewKeyDown += OnPreviewKeyDown;
                DataObject.AddPastingHandler(element, OnPaste);
            }
            else
            {
                element.PreviewTextInput -= OnTextInput;
                element.PreviewKeyDown -= OnPreviewKeyDown;
                DataObject.RemovePastingHandler(element, OnPaste);
            }
        }

        /// <summary>
        /// When more than one flag is true, the first in this order wins: number, then char-only,
        /// then decimal. Null means no flag is set, and the handlers' switches then match no case.
        /// </summary>
        private static string GetMode(DependencyObject d)
        {
            if ((bool)d.GetValue(IsNumberOnlyProperty)) return "IsNumberOnly";
            if ((bool)d.GetValue(IsCharOnlyProperty)) return "IsCharOnly";
            if ((bool)d.GetValue(IsDecimalAllowedProperty)) return "IsDecimalAllowed";
            return null;
        }

        private static void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {

                // The handler is removed before it is added, so repeated keystrokes leave one
                // subscription from this code.
                var element = e.OriginalSource as TextBox;
                element.TextChanged -= TextBox_TextChanged;
                element.TextChanged += TextBox_TextChanged;
                switch (GetMode(element))
                {
                    case "IsNumberOnly":
                        if (!int.TryParse(element.GetValue(MaximumNumberProperty).ToString(), out int MAX_NUMBER))
                            MAX_NUMBER = int.MaxValue;

                        // Rejects any non-digit, then builds the text as it would look after the
                        // keystroke, with commas stripped, and rejects it if it exceeds the
                        // maximum. Example: MaximumNumber 100, text 10 and caret at 2, typing 5
                        // gives 105, which is blocked. A result too large for int makes int.Parse
                        // throw, and the catch blocks that keystroke too.
                        if (e.Text.Any(c => !Char.IsDigit(c))
                                || int.Parse(element.Text.Replace(",", "")
                                        .Insert(element.SelectionStart, e.Text)) > MAX_NUMBER)
                        {
                            e.Handled = true;
                        }
                        break;
                    case "IsCharOnly":
                        // Only digits are blocked; letters and punctuation pass.
                        if (e.Text.Any(c => Char.IsDigit(c)))
                        {
                            e.Handled = true;
                        }
                        break;
                    case "IsDecimalAllowed":
                      
                       _postion = element.SelectionStart;
                       int pos = element.SelectionStart;
                        // With no dot IndexOf gives -1, so this branch runs only when the caret is
                        // before an existing dot; the character is then inserted at the caret and
                        // the result checked. Example: 12.34 with the caret at 0 and input 9 gives
                        // 912.34, which matches.
                        if (pos < element.Text.IndexOf(".")+1)
                        {var text = element.Text;

                            text = text.Insert(pos, e.Text);
                           text = text.Replace(",", "") ?? "";                            
                            e.Handled=!decimalRegex.IsMatch(text);
                        }
                        else
                        {
                            // Otherwise the input is checked as if appended at the end, wherever
                            // the caret is. Example: 12.3 plus 4 gives 12.34 and passes; 12.34
                            // plus 5 gives 12.345 and is blocked.
                            e.Handled = !decimalRegex.IsMatch(element.Text.Replace(",", "")  + e.Text);
                        }

                        break;

                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a source that is not a TextBox or a number that overflows,
                // blocks the keystroke.
                e.Handled = true;
            }
        }

        private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null)
            {
               
                switch (GetMode(textbox))
                {
                    case "IsNumberOnly":
                        // Commas are stripped before checking. Text with other characters loses
                        // its last character. A value that parses is rewritten as plain invariant
                        // digits with the caret at the end, so 007 becomes 7 and 1,234 becomes
                        // 1234. Empty text or a lone minus does not parse and stays as typed.
                        var numericString = textbox.Text.Replace(",", "");
                        if (!numberRegex.IsMatch(numericString))
                        {
                            textbox.Text = textbox.Text.Remove(textbox.Text.Length - 1);
                        }
                        else
                        {
                            if (int.TryParse(numericString, out int numericValue))
                            {
                                if (numericValue != 0)
                                {
                                    textbox.Text = Convert.ToString(numericValue, CultureInfo.InvariantCulture); 
                                }
                                else
                                {
                                    // A value of 0, including 000, becomes 0 or 1 depending on
                                    // this element's own NumberZeroAllowed.
                                    textbox.Text = GetNumberZeroAllowed(textbox) ? "0" : "1";
                                }
                                textbox.SelectionStart = textbox.Text.Length; 
                            } 

                        }
                    
                        break;
                    case "IsCharOnly":
                        break;
                    case "IsDecimalAllowed":
                        var decimalString = textbox.Text.Replace(",", "");
                        if (decimalRegex.IsMatch(decimalString))
                        {
                            
                            // The integer part is reformatted with invariant thousands separators
                            // and the dot and fraction are added back, with isChanged set around
                            // each assignment so the nested TextChanged skips. Example: 1234.5
                            // becomes 1,234, then 1,234., then 1,234.5, and the caret ends at 5,
                            // just after the integer part. The #,# format writes 0 as an empty
                            // string, so 0.5 shows as .5.
                            if (textbox.Text.Contains("."))
                            {
                                int posFirst = 0;

                                if (!isChanged)
                                {
                                    string[] decimalNumber = decimalString.Split('.');
                                    string numericValue = decimalNumber[0];

                                    if (numberRegex.IsMatch(numericValue))
                                    {
                                        // An integer part too large for int, or an empty one as in
                                        // .5, fails to parse, and the text is left as typed.
                                        if (int.TryParse(numericValue, out int numericIntValue))
                                        {
                                            isChanged = true;
                                            textbox.Text = string.Format(CultureInfo.InvariantCulture, "{0:#,#}", numericIntValue);
                                            textbox.SelectionStart = textbox.Text.Length;
                                            posFirst = textbox.SelectionStart;
                                            isChanged = false;
                                            if (decimalNumber.Length > 1)
                                            {
                                                isChanged = true;
                                                textbox.Text = textbox.Text + ".";
                                                textbox.SelectionStart = textbox.Text.Length;
                                                textbox.Text = textbox.Text + decimalNumber[1];
                                                textbox.SelectionStart = posFirst;
                                                isChanged = false;
                                            }

                                        }

                                    }
                                    else
                                    {
                                        textbox.Text = textbox.Text.Remove(textbox.Text.Length - 1);
                                    }

                                }
                            }
                            else
                            {
                                // Without a dot the whole text is reformatted, so typing 1234
                                // shows 1,234 with the caret at the end.
                                if (!isChanged)
                                {
                                    string[] decimalNumber = decimalString.Split('.');
                                    string numericValue = decimalNumber[0];
                                    if (numberRegex.IsMatch(numericValue))
                                    {
                                        if (int.TryParse(numericValue, out int numericIntValue))
                                        {
                                            var newDisplayText = string.Format(CultureInfo.InvariantCulture, "{0:#,#}", numericIntValue);
                                            textbox.Text = newDisplayText;
                                            textbox.SelectionStart = textbox.Text.Length;

                                        }

                                    }
                                    else
                                    {
                                        textbox.Text = textbox.Text.Remove(textbox.Text.Length - 1);
                                    }

                                }

                            }
                        }

                        break;

                }
            }

        }

        private static void ThousandsSeparator(TextBox textBox, string text)
        {

            var numericString = textBox.Text.Replace(",", "");   
            if (numberRegex.IsMatch(textBox.Text))
            {
                if (int.TryParse(numericString, out int numericValue))
                {
                  
                    textBox.Text = string.Format(CultureInfo.InvariantCulture, "{0:#,#}", numericValue);
                    textBox.SelectionStart = textBox.Text.Length;
                }

            }
            else
            {
                textBox.Text = textBox.Text.Remove(textBox.Text.Length - 1);
            }

        }

        /// <summary>
        /// Space is blocked here because a TextBox does not raise PreviewTextInput for it, so
        /// OnTextInput never sees it.
        /// </summary>
        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Only text data can be pasted, and any other format cancels the paste; the text is
            // trimmed before it is checked.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string text = Convert.ToString(e.DataObject.GetData(DataFormats.Text)).Trim();
                var element = e.OriginalSource as TextBox;
                switch (GetMode(element))
                {
                    case "IsNumberOnly":
                        if (!int.TryParse(element.GetValue(MaximumNumberProperty).ToString(), out int MAX_NUMBER))
                            MAX_NUMBER = int.MaxValue;
                        // A paste is cancelled if it holds any non-digit, or if the current text
                        // with commas stripped and the paste inserted at the caret parses as an
                        // int above the maximum. Example: maximum 500, text 12, caret at 2;
                        // pasting 34 gives 1234, and the paste is cancelled.
                        if (text.Any(c => !Char.IsDigit(c))
                                || (int.TryParse(element.Text.Replace(",", "")
                                    .Insert(element.SelectionStart, text), out int finalNumber) && finalNumber > MAX_NUMBER))
                        {
                            e.CancelCommand();
                        }
                        break;
                    case "IsCharOnly":
                        // Any digit in the pasted text cancels the whole paste.
                        if (text.Any(c => Char.IsDigit(c)))
                        {
                            e.CancelCommand();
                        }
                        break;
                    case "IsDecimalAllowed":
                        // A decimal paste is checked on its own text and combined with the
                        // existing text.
                        if (!decimalRegex.IsMatch(text) || !decimalRegex.IsMatch(element.Text.Remove(element.SelectionStart, element.SelectionLength).Insert(element.SelectionStart, text).Replace(",", ""))) e.CancelCommand();
                        break;
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
