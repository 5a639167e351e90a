/*
 * TextBox.PlaceholderText, which neither .NET Framework 4.8 nor Mono has: a gray hint label inside
 * the box, shown while the box is empty. The box's Text stays what the user typed.
 */
namespace JokerDarkBotAutoClick;

internal static class TextBoxPlaceholder
{
    extension(TextBox box)
    {
        public string PlaceholderText
        {
            set
            {
                var hint = new Label { Text = value, Left = 4, Top = 3, AutoSize = true, ForeColor = Color.Gray, BackColor = box.BackColor, Cursor = Cursors.IBeam };
                // The label covers part of the box, so a click on it must still reach the box.
                hint.Click += (_, _) => box.Focus();
                box.TextChanged += (_, _) => hint.Visible = box.TextLength == 0;
                hint.Visible = box.TextLength == 0;
                box.Controls.Add(hint);
            }
        }
    }
}
