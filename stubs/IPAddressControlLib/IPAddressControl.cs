// Stands in for the IPAddressControlLib control library's IPAddressControl: an IPv4 address
// typed into four fields.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    /// <summary>
    /// Four fields of digits (0..255 each) separated by dots. Typing a dot moves to the next field.
    /// Text is "a.b.c.d", or empty while any field is empty.
    /// </summary>
    public class IPAddressControl : UserControl
    {
        private TextBox[] _fields = new TextBox[4];

        public IPAddressControl()
        {
            this.BackColor = SystemColors.Window;
            this.BorderStyle = BorderStyle.Fixed3D;
            this.Size = new Size(150, 22);
            for (int i = 0; i < 4; i++)
            {
                TextBox field = new TextBox();
                field.BorderStyle = BorderStyle.None;
                field.MaxLength = 3;
                field.TextAlign = HorizontalAlignment.Center;
                field.Location = new Point(4 + i * 36, 2);
                field.Width = 28;
                field.KeyPress += new KeyPressEventHandler(this.Field_KeyPress);
                field.TextChanged += new EventHandler(this.Field_TextChanged);
                _fields[i] = field;
                this.Controls.Add(field);
                if (i < 3)
                {
                    Label dot = new Label();
                    dot.Text = ".";
                    dot.Location = new Point(32 + i * 36, 2);
                    dot.Size = new Size(8, 16);
                    this.Controls.Add(dot);
                }
            }
        }

        public override string Text
        {
            get
            {
                string[] parts = new string[4];
                for (int i = 0; i < 4; i++)
                {
                    parts[i] = _fields[i].Text;
                }
                return IsAddress(parts) ? String.Join(".", parts) : "";
            }
            set
            {
                string[] parts = (value ?? "").Split('.');
                bool isAddress = IsAddress(parts);
                for (int i = 0; i < 4; i++)
                {
                    _fields[i].Text = isAddress ? Byte.Parse(parts[i]).ToString() : "";
                }
            }
        }

        private static bool IsAddress(string[] parts)
        {
            byte b;
            if (parts.Length != 4)
                return false;
            foreach (string part in parts)
            {
                if (!Byte.TryParse(part, out b))
                    return false;
            }
            return true;
        }

        private void Field_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox field = (TextBox)sender;
            int index = Array.IndexOf(_fields, field);
            if (e.KeyChar == '.')
            {
                if (field.Text.Length > 0 && index < 3)
                {
                    _fields[index + 1].Focus();
                    _fields[index + 1].SelectAll();
                }
                e.Handled = true;
            }
            else if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void Field_TextChanged(object sender, EventArgs e)
        {
            TextBox field = (TextBox)sender;
            int value;
            if (Int32.TryParse(field.Text, out value) && value > 255)
            {
                field.Text = "255";
                field.SelectionStart = 3;
            }
        }
    }
}
