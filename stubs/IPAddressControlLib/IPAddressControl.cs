// Stand-in for IPAddressControlLib.IPAddressControl (an outside control library that no registry
// serves): four octet fields that take an address typed or set, and give it back. Only the members
// the Discovery Tool's forms use, written from their callers.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    public class IPAddressControl : ContainerControl
    {
        private const int FieldCount = 4;
        private readonly TextBox[] fields = new TextBox[FieldCount];
        private readonly Label[] dots = new Label[FieldCount - 1];
        private readonly byte[] lows = { 0, 0, 0, 0 };
        private readonly byte[] highs = { 255, 255, 255, 255 };
        private BorderStyle borderStyle = BorderStyle.Fixed3D;
        private bool readOnly;

        public IPAddressControl()
        {
            for (int i = 0; i < FieldCount; i++)
            {
                TextBox field = new TextBox { BorderStyle = BorderStyle.None, MaxLength = 3, TextAlign = HorizontalAlignment.Center };
                int index = i;
                field.KeyPress += (s, e) => OnFieldKeyPress(index, e);
                // The control raises its fields' keys as its own (the forms' Enter and Escape handlers).
                field.KeyDown += (s, e) => OnKeyDown(e);
                field.TextChanged += (s, e) => OnTextChanged(EventArgs.Empty);
                field.Leave += (s, e) => ClampField(index);
                fields[i] = field;
                Controls.Add(field);
                if (i < FieldCount - 1)
                {
                    dots[i] = new Label { Text = ".", AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Width = 6 };
                    Controls.Add(dots[i]);
                }
            }
            BackColor = SystemColors.Window;
            Size = new Size(130, 20);
            LayoutFields();
        }

        /// <summary>
        /// Only stored in this stub; in IPAddressControlLib this property decides whether the Tab
        /// key moves between the four fields.
        /// </summary>
        public bool AllowInternalTab { get; set; }

        /// <summary>
        /// Only stored in this stub; in IPAddressControlLib setting this property sizes the
        /// control's height to its font and border.
        /// </summary>
        public bool AutoHeight { get; set; }

        public BorderStyle BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; Invalidate(); }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                foreach (TextBox field in fields)
                    field.ReadOnly = value;
            }
        }

        /// <summary>True when every field is empty.</summary>
        public bool Blank
        {
            get { return Array.TrueForAll(fields, f => f.TextLength == 0); }
        }

        /// <summary>True when at least one field is empty.</summary>
        public bool AnyBlank
        {
            get { return Array.Exists(fields, f => f.TextLength == 0); }
        }

        public override string Text
        {
            get { return String.Join(".", Array.ConvertAll(fields, f => f.Text)); }
            set
            {
                string[] parts = (value ?? String.Empty).Split('.');
                for (int i = 0; i < FieldCount; i++)
                {
                    byte octet;
                    fields[i].Text = (i < parts.Length && Byte.TryParse(parts[i].Trim(), out octet)) ? octet.ToString() : String.Empty;
                }
            }
        }

        public void SetFieldRange(int field, byte rangeLower, byte rangeUpper)
        {
            lows[field] = rangeLower;
            highs[field] = rangeUpper;
            ClampField(field);
        }

        public byte[] GetAddressBytes()
        {
            byte[] bytes = new byte[FieldCount];
            for (int i = 0; i < FieldCount; i++)
            {
                byte octet;
                bytes[i] = Byte.TryParse(fields[i].Text, out octet) ? octet : lows[i];
            }
            return bytes;
        }

        public void SetAddressBytes(byte[] bytes)
        {
            for (int i = 0; i < FieldCount; i++)
                fields[i].Text = (bytes != null && i < bytes.Length) ? bytes[i].ToString() : String.Empty;
        }

        // Focus() on the control puts the caret in its first field, where typing starts.
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            fields[0].Focus();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            LayoutFields();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            foreach (TextBox field in fields)
                field.Enabled = Enabled;
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            foreach (Control c in Controls)
                c.BackColor = BackColor;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (borderStyle != BorderStyle.None)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }

        private void LayoutFields()
        {
            int dotWidth = 6;
            int fieldWidth = Math.Max(10, (ClientSize.Width - 4 - dotWidth * (FieldCount - 1)) / FieldCount);
            int top = Math.Max(0, (ClientSize.Height - fields[0].Height) / 2);
            int x = 2;
            for (int i = 0; i < FieldCount; i++)
            {
                fields[i].SetBounds(x, top, fieldWidth, fields[i].Height);
                x += fieldWidth;
                if (i < FieldCount - 1)
                {
                    dots[i].SetBounds(x, top, dotWidth, fields[i].Height);
                    x += dotWidth;
                }
            }
        }

        private void OnFieldKeyPress(int index, KeyPressEventArgs e)
        {
            OnKeyPress(e);
            if (e.KeyChar == '.' || e.KeyChar == ' ')
            {
                e.Handled = true;
                if (index < FieldCount - 1 && fields[index].TextLength > 0)
                    fields[index + 1].Focus();
            }
            else if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void ClampField(int index)
        {
            int value;
            if (!Int32.TryParse(fields[index].Text, out value))
                return;
            value = Math.Max(lows[index], Math.Min(highs[index], value));
            if (fields[index].Text != value.ToString())
                fields[index].Text = value.ToString();
        }
    }
}
