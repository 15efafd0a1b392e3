using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace Rendario.Controls
{
	/// <summary>
	/// Keeps an off-screen 24bpp bitmap of all elements. Painting copies the scrolled part of it
	/// inside a 1-pixel black frame.
	/// </summary>
	public class AbstractContainer : ScrollingControl
	{
		protected Bitmap buffer;

		public SelectableElementCollection Elements
		{
			get
			{
				return elements;
			}
		}
		public new Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				// The buffer holds the background fill too, so it is redrawn before Invalidate
				// shows the new colour.
				DrawToBuffer();
				Invalidate();
			}
		}
		public bool Locked
		{
			get
			{
				return locked;
			}
			set
			{
				locked = value;
			}
		}

		private static Size defaultSize = new Size(200, 200);
		private SelectableElementCollection elements;
		// пенцыл для рисования рамки
		private static Pen blackPen = new Pen(Color.Black);
		private bool locked;
		public AbstractContainer()
		{
			// положим элементы
			elements = new SelectableElementCollection();
			// These handlers keep the buffer, the scroll bounds and the selection highlight in
			// step with the collection.
			elements.ContentChanged += new EventHandler(this.elements_ContentChanged);
			elements.SelectedChanged += new EventHandler(this.elements_SelectedChanged);

			// создадим буфер
			CreateBuffer(defaultSize);

			// для поддержки скроллинга
			Size = defaultSize;

			// изначально работа разрешена
			locked = false;
		}

		// создает буфер нужного размера
		private void CreateBuffer(Size size) 
		{
			if (buffer != null)  
				buffer.Dispose();
			buffer = new Bitmap(size.Width, size.Height, 
				PixelFormat.Format24bppRgb);
		}

		// изменяет размеры буфера, сопсян копирует при необходимости
		private void ResizeBuffer(Size size, bool redraw)
		{
			// Old contents are copied only when redraw is true. Otherwise the new bitmap starts
			// blank and the caller must call DrawToBuffer.
			Bitmap newBuffer = new Bitmap(size.Width, size.Height, 
				PixelFormat.Format24bppRgb);
			if (buffer != null) 
			{
				if (redraw)
				{
					Graphics g = Graphics.FromImage(newBuffer);
					g.DrawImage(buffer, 0, 0);
					g.Dispose();
				}

				buffer.Dispose();
			}
			buffer = newBuffer;
		}

		/// <summary>
		/// Left empty so the background is not erased before OnPaint, which fills every pixel
		/// itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) { }

		// метод рисования панели
		protected override void OnPaint(PaintEventArgs e)
		{	
			// получаем доступ к канве для рисования
			Graphics g = e.Graphics;
			// полностью заменяем поверхность
			Rectangle R = new Rectangle(1, 1, 
				ClientRectangle.Width - 2, ClientRectangle.Height - 2);
			Region reg = new Region(R);

			// если можно - рисуем
			if (buffer != null)
			{
				//убеждаемся, что мы можем нарисовать буфер
				if (ScrollPosition.X <= buffer.Width &&
					ScrollPosition.Y <= buffer.Height)
				{
					// контролл, в который мы можем рисовать
					Rectangle client = VisibleRectangle;
					// узнаем, какую часть мы рисуем
					Rectangle buff = new Rectangle(ScrollPosition.X, ScrollPosition.Y, 
						buffer.Width - ScrollPosition.X, buffer.Height - ScrollPosition.Y);
					// если не влазит - сокращаем
					if (buff.Width > client.Width) 
					{
						buff.Width = client.Width;
					}

					if (buff.Height > client.Height)
					{
						buff.Height = client.Height;
					}
					// меняем на реальные
					buff.Width -= 2; 
					buff.Height -= 2;
					// рисуем буфер
					g.DrawImage(buffer, 1, 1, buff, GraphicsUnit.Pixel);
					// удаляем из области заливки
					reg.Exclude(new Rectangle(1, 1, buff.Width, buff.Height));
				}
			}
			
			// заливаем вне
			Brush brush=new SolidBrush(BackColor);
			// The region is the inner rectangle minus the part covered by the buffer, so only the
			// uncovered area gets BackColor.
			g.FillRegion(brush, reg);
			brush.Dispose();
			reg.Dispose();

			// рисуем рамку, сибна
			g.DrawRectangle(blackPen, 0, 0,
				ClientRectangle.Width - 1, ClientRectangle.Height - 1);
		}

		protected override void OnResize(EventArgs e) 
		{
			base.OnResize(e);
			Invalidate();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing) 
			{
				if (buffer != null)
				{
					buffer.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		protected void DrawToBuffer()
		{
			Graphics g = Graphics.FromImage(buffer);
			// меняем фон
			g.Clear(BackColor);
			// рисуем все
			foreach (Element element in Elements)
			{
				element.Render(g);
			}
			g.Dispose();
		}

		protected override void OnScrolled(EventArgs e)
		{
			Invalidate();
		}

		// перерисовать весь буфер
		// также перерасчитывает и адаптирует ScrollBounds
		private void elements_ContentChanged(object sender, EventArgs e)
		{
			// считаем размер
			Size contentSize = new Size(0, 0);
			foreach (Element element in Elements)
			{
				// Content size is the farthest right and bottom edge of any element. An empty
				// collection gives 0x0, which becomes 2x2 after the frame is added.
				if (element.Bounds.Right > contentSize.Width)
				{
					contentSize.Width = element.Bounds.Right;
				}
				if (element.Bounds.Bottom > contentSize.Height)
				{
					contentSize.Height = element.Bounds.Bottom;
				}
			}
			// учитываем рамку
			contentSize.Width += 2;
			contentSize.Height += 2;

			// изменяем размер буфера и перерисовываем
			ResizeBuffer(contentSize, false);

			// адаптируем контролл
			ScrollBounds = contentSize;

			DrawToBuffer();

			// перрисовываем панель
			Invalidate();
		}

		// перерисовываем буфер и панель
		private void elements_SelectedChanged(object sender, EventArgs e)
		{
			DrawToBuffer();
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// здеся удобно сделать запрет на выделение
			if (locked)
			{
				return;
			}
			// Adds the scroll offset to turn client coordinates into content coordinates.
			this.elements.TryToSelect(
				ScrollPosition.X + e.X, 
				ScrollPosition.Y + e.Y
				);
		}

		public void ScrollToSelected()
		{
			Element el = Elements.SelectedElement;
			if (el == null)
			{
				return;
			}
			// область выбранного элемента
			Rectangle bounds = el.Bounds;
			// позиция скроллл
			Point sp = ScrollPosition;
			// видимая область
			Rectangle visible = VisibleRectangle;
			// флаг изменений
			bool scrolled = false;
			// проверяем x
			if (bounds.Right - sp.X > visible.Right)
			{
				// Scrolls so the right edge sits 2 pixels inside the view. Example: Right 300 and
				// visible.Right 200 give sp.X 102.
				sp.X = bounds.Right - visible.Right + 2;
				scrolled = true;
			}
			else if (bounds.Left - sp.X < visible.Left)
			{
				// This is an else branch, so for an element wider than the view the right edge
				// takes priority.
				sp.X = bounds.Left - visible.Left - 2;
				scrolled = true;
			}
			// проверяем y
			if (bounds.Bottom - sp.Y > visible.Bottom)
			{
				sp.Y = bounds.Bottom - visible.Bottom + 2;
				scrolled = true;
			} 
			else if (bounds.Top - sp.Y < visible.Top)
			{
				sp.Y = bounds.Top - visible.Top - 2;
				scrolled = true;
			}

			// если надо - прокручиваем
			if (scrolled) ScrollPosition = sp;

		}
	}
}
