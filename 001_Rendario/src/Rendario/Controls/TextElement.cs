using System;
using System.Text;
using System.Collections;
using System.Drawing;
namespace Rendario.Controls
{
	/// <summary>
	/// Lays the text out once, in the constructor. The region is the union of the line rectangles
	/// and is used for both highlighting and hit testing.
	/// </summary>
	public class TextElement : Element
	{
		private struct StringAndPos
		{
			public string Text;
			// координаты
			public int X;
			public int Y;
			public StringAndPos(string text, int x, int y)
			{
				Text = text;
				X = x;
				Y = y;
			}
		}

		private Region region;
		private string text;
		private Font font;
		private Brush brush;
		private StringAndPos[] fragments;
		private Rectangle bounds;
		private Point endPoint;
		/// <summary>
		/// Возвращает координаты конца последней строчки
		/// </summary>
		public Point EndPoint
		{
			get { return endPoint; }
		}
		/// <summary>
		/// Возвращает текст комментария
		/// </summary>
		public string Text
		{
			get { return text; }
		}
		public override Rectangle Bounds
		{
			get { return bounds; }
		}

		// создает все прилагающиеся нужности
		public TextElement(string text, Point pt, Graphics g, 
			Font font, Brush brush, int minX, int maxX)
		{
			// задаем значения по умолчанию
			region = new Region();
			region.MakeEmpty();
			endPoint = new Point(0, 0);
			bounds = new Rectangle(0, 0, 0, 0);

			// заменяем в тексте все ~ на пустоту
			string[] splitted = text.Split(new char[] {'~'});
			StringBuilder rebuilded = new StringBuilder();
			foreach (string s in splitted)
			{
				rebuilded.Append(s);
			}
			text = rebuilded.ToString();

			this.font = font;
			this.brush = brush;
			this.text = text;
			string source = text;
			ArrayList fragments = new ArrayList();
			//Бьем на слова, проставляем пробелы и рррвоток
			ArrayList uncooked = new ArrayList(source.Split(' '));
			// Every word but the last gets its space back, so measured widths include the gap.
			for (int i = 0; i < uncooked.Count-1; i++)
			{
				uncooked[i] = (string)uncooked[i] + " ";
			}
			ArrayList words = new ArrayList();
			foreach (string wrd in uncooked)
			{
				string[] newword = wrd.Split('\n');
				for (int i = 0; i < newword.Length; ++i)
				{
					words.Add(newword[i]);
					if (i < newword.Length-1)
					{
						// null marks an explicit line break that came from '\n'.
						words.Add(null);
					}
				}
			}

			// раставляем NewLine и перевод каретки
			int W = maxX - pt.X;
			int X = pt.X;
			int Y = pt.Y;
			string tmp = "";
			rebuilded = new StringBuilder();
			SizeF sizef = g.MeasureString("A", font);
			// The height of "A" is the minimum line height.
			int fontHeight = (int)Math.Ceiling(sizef.Height);
			for (int i = 0; i < words.Count; ++i)
			{
				//если NewLine
				if (words[i] == null)
				{
					tmp = rebuilded.ToString();
					sizef = g.MeasureString(tmp, font);
					int sz = (int)Math.Ceiling(sizef.Width);
					fragments.Add(new StringAndPos(tmp, X, Y));
					// расширяем область
					region.Union(new Rectangle(X, Y, sz, fontHeight));
					// сохраняем координаты текущей позиции
					endPoint = new Point(X + sz, Y);
					X = minX;
					Y += fontHeight;
					W = maxX - minX;
					rebuilded = new StringBuilder();
				}
				else
				{
					//узнаем длину слова
					SizeF wordSize = g.MeasureString((string)words[i], font);
					int wordWidth = (int)Math.Ceiling(wordSize.Width);
					int curHeight = (int)Math.Ceiling(wordSize.Height);
					if (curHeight < fontHeight)
					{
						curHeight = fontHeight;
					}
					//есть ли место на текущей строке?
					if (wordWidth <= W) 
					{
						//добавляем слово в кучу, и уменьшаем ширину свободного пространства
						rebuilded.Append(words[i]);
						W -= wordWidth;
					} 
					else //нету - проверяем, может на новой строчке поместится
					{
						// A word that fits on an empty line ends the current line and is retried
						// on the next one through i--.
						if (wordWidth <= maxX - minX)
						{
							// выбрасываем то, что мы накопили
							tmp = rebuilded.ToString();
							sizef = g.MeasureString(tmp, font);
							int width = (int)Math.Ceiling(sizef.Width);
							fragments.Add(new StringAndPos(tmp, X, Y));

							// расширяем область
							region.Union(new Rectangle(X, Y, width, curHeight));
							// сохраняем координаты текущей позиции
							endPoint = new Point(X + width, Y);
							X = minX;
							Y += curHeight;
							W = maxX - minX;
							rebuilded = new StringBuilder();
							//и отматываем последнее слово назад
							i--;

						} else // если можно и новой и разбить
						{
							string word = (string)words[i];
							int k = 0;
							while (((int)g.MeasureString(word.Substring(0, k), font).Width)<W) k++;
							//Получается что строчка не достаточно длинная.. уменьшим ее
							if (k > 0) k--;
							words[i] = word.Substring(k);
							rebuilded.Append(word.Substring(0, k));
							tmp = rebuilded.ToString();
							int width = (int)Math.Ceiling(g.MeasureString(tmp, font).Width);

							fragments.Add(new StringAndPos(tmp, X, Y));
							// расширяем область
							region.Union(new Rectangle(X, Y, width, curHeight));
							// сохраняем координаты текущей позиции
							endPoint = new Point(X + width, Y);
							X = minX;
							Y += curHeight;
							W = maxX - minX;
							rebuilded = new StringBuilder();
							i--;
						}
					}
				}
			}
			// A final line, possibly empty, is always added, so endPoint ends on the last line.
			if (rebuilded.Length >= 0)
			{
				tmp = rebuilded.ToString();
				sizef = g.MeasureString(tmp, font);
				int sz = (int)Math.Ceiling(sizef.Width);
				int myFontHeight = (int)Math.Ceiling(sizef.Height);
				fragments.Add(new StringAndPos(tmp, X, Y));
				// расширяем область
				region.Union(new Rectangle(X, Y, sz, myFontHeight));
				// сохраняем координаты текущей позиции
				endPoint = new Point(X + sz, Y);

			}
			this.fragments = (StringAndPos[])fragments.ToArray(typeof(StringAndPos));

			// рассчитываем границы
			RectangleF bd = region.GetBounds(g);
			// Left and Top are truncated, while Width and Height are rounded up.
			bounds = new Rectangle((int)bd.Left, (int)bd.Top, 
				(int)Math.Ceiling(bd.Width), (int)Math.Ceiling(bd.Height));
		}

		public override void Render(Graphics g)
		{
		    SolidBrush b = new SolidBrush(Color.SkyBlue);
			// если комментарий выбран - выделяем его
			if (selected)
			{
				// Fills the region rather than the bounds, so space beside short lines stays
				// unhighlighted.
				g.FillRegion(b, region);
			}

			// рисуем
			foreach (StringAndPos fragment in fragments)
			{
				g.DrawString(fragment.Text, font, brush, 
					fragment.X, fragment.Y);
			}
			b.Dispose();
		}

		public override bool HitTest(int x, int y)
		{
			// Points past the end of a short line fall outside the region and miss.
			return region.IsVisible(x, y);
		}
	}
}
