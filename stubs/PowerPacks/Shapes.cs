// Stand-in for Microsoft.VisualBasic.PowerPacks (ShapeContainer, Shape, RectangleShape), which
// neither Mono nor a package registry ships. Only the members the Discovery Tool uses: a container
// control that draws the rectangles it holds (the red error border of AutoConfigurationSettingsForm).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.VisualBasic.PowerPacks
{
    public abstract class Shape
    {
        private bool visible = true;
        internal ShapeContainer Parent;

        public string Name { get; set; }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; Refresh(); }
        }

        protected void Refresh()
        {
            if (Parent != null)
                Parent.Invalidate();
        }

        internal abstract void Draw(Graphics graphics);
    }

    public class RectangleShape : Shape
    {
        private Rectangle bounds;
        private Color backColor = Color.Transparent;
        private Color borderColor = SystemColors.WindowText;

        public Point Location { get { return bounds.Location; } set { bounds.Location = value; Refresh(); } }
        public Size Size { get { return bounds.Size; } set { bounds.Size = value; Refresh(); } }
        public int Width { get { return bounds.Width; } set { bounds.Width = value; Refresh(); } }
        public int Height { get { return bounds.Height; } set { bounds.Height = value; Refresh(); } }
        public Color BackColor { get { return backColor; } set { backColor = value; Refresh(); } }
        public Color BorderColor { get { return borderColor; } set { borderColor = value; Refresh(); } }

        internal override void Draw(Graphics graphics)
        {
            if (!Visible || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            using (Pen pen = new Pen(borderColor))
                graphics.DrawRectangle(pen, bounds);
        }
    }

    public class ShapeContainer : UserControl
    {
        public ShapeContainer()
        {
            Shapes = new ShapeCollection(this);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        public ShapeCollection Shapes { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Shape shape in Shapes)
                shape.Draw(e.Graphics);
        }
    }

    public class ShapeCollection : List<Shape>
    {
        private readonly ShapeContainer owner;

        public ShapeCollection(ShapeContainer owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only AddRange attaches shapes to their container here. A shape added with the inherited
        /// Add keeps no Parent, so changing it never repaints, whereas PowerPacks sets the
        /// container on Add as well.
        /// </summary>
        public new void AddRange(IEnumerable<Shape> shapes)
        {
            foreach (Shape shape in shapes)
            {
                shape.Parent = owner;
                Add(shape);
            }
            owner.Invalidate();
        }
    }
}
