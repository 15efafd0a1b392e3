using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Rendario.Controls
{
	/// <summary>
	/// ImageButton. Triple state custom graph button component.
	/// </summary>
	public class ImageButton : Control
	{
		private static Pen blackPen = new Pen(Color.Black);
		private static Brush backBrush = new SolidBrush(Color.LightGray);
		private static Brush disabledBrush = new SolidBrush(Color.FromArgb(0xA4, 0xA4, 0xA4));
		private static Brush pushBrush = new SolidBrush(Color.White);

		private Image image;
		private bool pushed;

		private ImageAttributes imgAttr;

		/// <summary>
		/// Image displayed on the button.
		/// </summary>
		public Image Image
		{
			get
			{
				return image;
			}
			set
			{
				// Reassigning the same image keeps the existing colour key and skips repainting.
				if (!Object.ReferenceEquals(image, value))
				{
					image = value;
					if (imgAttr != null)
						imgAttr.Dispose();
					imgAttr = new ImageAttributes();
					// Bitmaps use their top-left pixel as the transparent colour. Other images
					// treat white as transparent.
					if(image is Bitmap )
						imgAttr.SetColorKey(((Bitmap)image).GetPixel(0, 0), ((Bitmap)image).GetPixel(0, 0));
					else
						imgAttr.SetColorKey(Color.White, Color.White);
					Invalidate();
				}
				else
					image = value;
			}
		}

		public ImageButton()
		{
			image = null;

			this.Size = new Size(21, 21);
		}

		/// <summary>
		/// Отрисовка фона (шаблонный) - не рисуем, чтобы не было мерцания
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Для обработки факта отрисповки содержимого контрола.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			if (!pushed)
				if (Enabled)
					g.FillRectangle(backBrush, this.ClientRectangle);
				else
					g.FillRectangle(disabledBrush, this.ClientRectangle);
			else
				g.FillRectangle(pushBrush, this.ClientRectangle);

			if(null!=image)
			{
				// The one-pixel inset keeps the image off the border.
				Rectangle dstRect = new Rectangle(1,1, ClientRectangle.Width - 2, ClientRectangle.Height - 2);
				int srcX, srcY, width, height;
				// Larger images are cropped to their centre and smaller ones are centred. For
				// example, a 16 px image in a 21 px button starts at x = 2. A 25 px image is
				// cropped from srcX = 3.
				if(image.Width>dstRect.Width)
				{
					srcX = (image.Width - dstRect.Width) / 2;
					width = dstRect.Width;
				}
				else
				{
					srcX = 0;
					width = image.Width;
					dstRect.X += (dstRect.Width - image.Width) / 2;
					dstRect.Width -= (dstRect.Width - image.Width);
				}
				if(image.Height > dstRect.Height)
				{
					srcY = (image.Height - dstRect.Height) / 2;
					height = dstRect.Height;
				}
				else
				{
					srcY = 0;
					height = image.Height;
					dstRect.Y += (dstRect.Height - image.Height) / 2;
					dstRect.Height -= (dstRect.Height - image.Height);
				}
				g.DrawImage(image, dstRect, srcX, srcY, width, height, GraphicsUnit.Pixel, imgAttr);
			}
			g.DrawRectangle(blackPen, 0, 0, ClientRectangle.Width - 1, ClientRectangle.Height - 1);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.pushed = true;
			// Capture keeps mouse moves coming while the pointer is dragged outside the button.
			this.Capture = true;
			this.Invalidate();	// Через WM_PAINT, Refresh или Update будет вызван OnPaint() 
			// (отрисовка окна)
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.pushed = false;
			this.Capture = false;
			this.Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!this.Capture)
				return;

			// Мышь нажата, сделать pushed зависимым от позиции
			// мыши (чтобы прекратить рисовать как "нажатую" кнопку)
			bool mouseIn;
			if (e.X < this.ClientRectangle.Left || e.Y < this.ClientRectangle.Top ||
				e.X > this.ClientRectangle.Width || e.Y > this.ClientRectangle.Height)
				mouseIn = false;
			else
				mouseIn = true;

			// While the button is held, the pressed look follows whether the pointer is inside the
			// button.
			if (mouseIn != pushed)
			{
				pushed = mouseIn;
				Invalidate();
			}
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// No need to check for enabled/disabled state, Invalidate doesn't care.
			this.Invalidate();
			base.OnEnabledChanged(e);
		}
	}
}
