/*
 * Splits a passcode across four single-character entry fields, num1 to num4, and keeps a bindable
 * Passcode string in step with them. Assigning Passcode through its property writes its first four
 * characters into the fields. Typing in a field moves focus forward or back and rebuilds Passcode
 * by joining all four fields. When the fourth field gets a non-blank character, a four-digit value
 * is handed to PasscodeEnteredCommand. The TextChanged handlers act only on the focused field, so
 * text set on an unfocused field never moves focus.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class PasscodeEntry : StackLayout
    {
        /// <summary>
        /// Bound two-way by default with a null default, so digits typed here flow back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty PasscodeProperty =
            BindableProperty.Create(nameof(Passcode), typeof(string), typeof(PasscodeEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty PasscodeEnteredCommandProperty =
            BindableProperty.Create(nameof(PasscodeEnteredCommand), typeof(ICommand), typeof(PasscodeEntry));

        public PasscodeEntry()
        {
            InitializeComponent();
            SetUpEntryTextChangedHandlers();
        }

        public string Passcode
        {
            get { return (string)GetValue(PasscodeProperty); }
            set
            {
                // An ordinal match returns early, so setting the same string again raises no
                // property change.
                if (string.Equals(Passcode, value, StringComparison.Ordinal))
                {
                    return;
                }

                string passcode = value;

                if (string.IsNullOrEmpty(passcode))
                {
                    num1.Text = num2.Text = num3.Text = num4.Text = string.Empty;
                }
                else if (passcode.Length > 4)
                {
                    // This shortens only the text shown in the fields, since the untruncated value
                    // is stored below.
                    passcode = passcode.Substring(0, 4);
                }

                char[] numbers = (passcode ?? string.Empty).ToCharArray();

                if (numbers.Length > 0)
                {
                    num1.Text = numbers[0].ToString();
                }

                if (numbers.Length > 1)
                {
                    num2.Text = numbers[1].ToString();
                }

                if (numbers.Length > 2)
                {
                    num3.Text = numbers[2].ToString();
                }

                if (numbers.Length > 3)
                {
                    num4.Text = numbers[3].ToString();
                }

                SetValue(PasscodeProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand PasscodeEnteredCommand
        {
            get { return (ICommand)GetValue(PasscodeEnteredCommandProperty); }
            set
            {
                if (Equals(PasscodeEnteredCommand, value))
                {
                    return;
                }

                SetValue(PasscodeEnteredCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An index outside 0 to 3 is ignored, so the default label only ever serves index 0.
        /// </summary>
        public void Focus(int index = 0)
        {
            if (index < 0 || index > 3)
            {
                return;
            }

            switch (index)
            {
                case 0:
                default:
                    num1.Focus();
                    break;
                case 1:
                    num2.Focus();
                    break;
                case 2:
                    num3.Focus();
                    break;
                case 3:
                    num4.Focus();
                    break;
            }
        }

        /// <summary>
        /// Joins the four fields, with a null field counted as empty, so "1", "", "3", "" gives
        /// "13". It calls SetValue directly, so the fields are not written back through the
        /// Passcode setter.
        /// </summary>
        private void SetPasscodeFromEntry()
        {
            string passcode = num1.Text;

            if (passcode == null)
            {
                passcode = string.Empty;
            }

            string p2 = num2.Text ?? string.Empty;
            string p3 = num3.Text ?? string.Empty;
            string p4 = num4.Text ?? string.Empty;

            string passcodeEntered = passcode + p2 + p3 + p4;

            SetValue(PasscodeProperty, passcodeEntered);
        }

        /// <summary>
        /// The first field only moves forward, the middle two move back when cleared and forward
        /// when filled, and the last submits. A backspace on an empty field moves to the previous
        /// field.
        /// </summary>
        private void SetUpEntryTextChangedHandlers()
        {
            num1.TextChanged += (sender, e) =>
            {
                // This also stops the clear done by FocusField, because the target field is not
                // focused yet when its text is emptied.
                if (!(sender is Element s) || !num1.IsFocused)
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    FocusField(num2);
                }

                SetPasscodeFromEntry();
            };

            num2.TextChanged += (sender, e) =>
            {
                if (!(sender is Element s) || !num2.IsFocused)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    FocusField(num1);
                }
                else
                {
                    FocusField(num3);
                }

                SetPasscodeFromEntry();
            };

            // A backspace in an empty field raises no TextChanged, so this event handles moving
            // back instead.
            num2.BackspacePressedWhenEmpty += (sender, e) =>
            {
                FocusField(num1);
                SetPasscodeFromEntry();
            };

            num3.TextChanged += (sender, e) =>
            {
                if (!(sender is Element s) || !num3.IsFocused)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    FocusField(num2);
                }
                else
                {
                    FocusField(num4);
                }

                SetPasscodeFromEntry();
            };

            num3.BackspacePressedWhenEmpty += (sender, e) =>
            {
                FocusField(num2);
                SetPasscodeFromEntry();
            };

            num4.TextChanged += (sender, e) =>
            {
                if (!(sender is Element s) || !num4.IsFocused)
                {
                    return;
                }

                // Passcode must include the fourth digit before ProcessPasscodeEntered reads it.
                SetPasscodeFromEntry();

                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    FocusField(num3);
                }
                else
                {
                    ProcessPasscodeEntered();
                }
            };

            num4.BackspacePressedWhenEmpty += (sender, e) =>
            {
                FocusField(num3);
                SetPasscodeFromEntry();
            };
        }

        /// <summary>
        /// Clearing before focusing means that moving back erases the previous digit, and moving
        /// forward opens an empty field ready for one character.
        /// </summary>
        private void FocusField(Entry entry)
        {
            entry.Text = string.Empty;
            entry.Focus();
        }

        private void ProcessPasscodeEntered()
        {
            // Only a four-character string that int.TryParse accepts reaches the command. For
            // example, "1234" passes and "12a4" stops here.
            if (string.IsNullOrEmpty(Passcode) || Passcode.Length != 4 || !int.TryParse(Passcode, out int code))
            {
                return;
            }

            // The command receives the passcode string itself, not the parsed number.
            PasscodeEnteredCommand?.Execute(Passcode);
        }
    }
}
