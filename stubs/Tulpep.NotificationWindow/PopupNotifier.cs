// Stand-in for the Tulpep.NotificationWindow package (PopupNotifier), which no registry here serves.
// Popup shows a small borderless topmost window at the bottom right of the screen with the title,
// the text and the image in the given fonts and colours, and closes it after Delay ms; a click on it
// raises Click. There is no animation, close, options or grip button: those settings are kept only.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tulpep.NotificationWindow
{
    public class PopupNotifier
    {
        private Form window = null;

        public event EventHandler Click;

        public int AnimationInterval { get; set; }
        public int AnimationDuration { get; set; }
        public int Delay { get; set; } = 3000;
        public bool ShowCloseButton { get; set; }
        public bool ShowOptionsButton { get; set; }
        public bool ShowGrip { get; set; }
        public bool Scroll { get; set; }
        public Font TitleFont { get; set; } = SystemFonts.CaptionFont;
        public Padding TitlePadding { get; set; }
        public Color TitleColor { get; set; } = Color.Black;
        public string TitleText { get; set; } = "";
        public Font ContentFont { get; set; } = SystemFonts.MessageBoxFont;
        public Padding ContentPadding { get; set; }
        public Color ContentColor { get; set; } = Color.Black;
        /// <summary>
        /// Unlike Tulpep's PopupNotifier, which draws the content text in this colour while the
        /// mouse is over it, this stub stores the value and never uses it.
        /// </summary>
        public Color ContentHoverColor { get; set; }
        public string ContentText { get; set; } = "";
        public Image Image { get; set; }
        public Padding ImagePadding { get; set; }
        public Color HeaderColor { get; set; } = Color.Gray;
        public int HeaderHeight { get; set; } = 9;
        public Color BorderColor { get; set; } = Color.Gray;
        public Color BodyColor { get; set; } = Color.White;
        public Color ButtonHoverColor { get; set; }
        public Size Size { get; set; } = new Size(400, 100);

        public void Popup()
        {
            Hide();

            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Form form = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                ShowInTaskbar = false,
                TopMost = true,
                BackColor = BodyColor,
                Size = Size,
                Location = new Point(area.Right - Size.Width, area.Bottom - Size.Height)
            };
            form.Paint += (sender, e) => Draw(e.Graphics, form.ClientSize);
            form.Click += (sender, e) => Click?.Invoke(this, e);

            Timer timer = new Timer { Interval = Math.Max(Delay, 1) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                if (window == form) Hide();
            };
            form.FormClosed += (sender, e) => timer.Dispose();

            window = form;
            form.Show();
            timer.Start();
        }

        public void Hide()
        {
            if (window == null) return;
            Form form = window;
            window = null;
            form.Close();
        }

        private void Draw(Graphics g, Size size)
        {
            using (Brush header = new SolidBrush(HeaderColor))
            using (Pen border = new Pen(BorderColor))
            using (Brush title = new SolidBrush(TitleColor))
            using (Brush content = new SolidBrush(ContentColor))
            {
                g.FillRectangle(header, 0, 0, size.Width, HeaderHeight);
                g.DrawRectangle(border, 0, 0, size.Width - 1, size.Height - 1);

                int left = 0;
                if (Image != null)
                {
                    g.DrawImage(Image, ImagePadding.Left, HeaderHeight + ImagePadding.Top, Image.Width, Image.Height);
                    left = ImagePadding.Horizontal + Image.Width;
                }

                SizeF titleSize = g.MeasureString(TitleText, TitleFont);
                float titleTop = HeaderHeight + TitlePadding.Top;
                g.DrawString(TitleText, TitleFont, title, left + TitlePadding.Left, titleTop);

                float contentTop = titleTop + titleSize.Height + TitlePadding.Bottom + ContentPadding.Top;
                RectangleF box = new RectangleF(left + ContentPadding.Left, contentTop,
                    size.Width - left - ContentPadding.Horizontal, size.Height - contentTop - ContentPadding.Bottom);
                g.DrawString(ContentText, ContentFont, content, box);
            }
        }
    }
}
