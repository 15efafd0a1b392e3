/*
 * Adds one current selection to the element collection, keeps each element's Selected flag in step
 * with it and raises SelectedChanged, which BlockEvents also suppresses.
 */
using System;
namespace Rendario.Controls
{
	public class SelectableElementCollection : ElementCollection
	{
		private Element selectedElement;

		public SelectableElementCollection() : base()
		{
			selectedElement = null;
		}

		public Element SelectedElement
		{
			get
			{
				return selectedElement;
			}
			// SelectedChanged fires whenever the value differs, even when a value not in the list
			// leaves the selection null.
			set
			{
				// не смена ли это?
				if (selectedElement == value)
				{
					return;
				}
				// снимаем выделение с текущего элемента
				if (selectedElement != null)
				{
					selectedElement.Selected = false;
				}
				// если такой есть - выделяем
				if (this.Contains(value))
				{
					selectedElement = value;
					selectedElement.Selected = true;
				} 
				else // если нету - очищаем выделение
				{
					selectedElement = null;
				}
				// засылаем такое дело
				this.OnSelectedChanged();
			}
		}

		public void TryToSelect(int x, int y)
		{
			Element found = null;
			// Hit testing follows list order, so the earliest element under the point wins; a miss
			// keeps the current selection.
			foreach (Element el in List)
			{
				if (el.HitTest(x, y))
				{
					found = el;
					break;
				}
			}
			if (found != null)
			{
				SelectedElement = found;
			}
		}

		public event EventHandler SelectedChanged;
		protected virtual void OnSelectedChanged()
		{
			if ((!blockEvents) && (SelectedChanged != null))
			{
				SelectedChanged(this, EventArgs.Empty);
			}
		}
		protected override void OnContentChanged()
		{
			// A removed selected element is cleared, raising SelectedChanged, before
			// ContentChanged is sent.
			if (selectedElement != null) 
			{
				if (!Contains(selectedElement))
				{
					SelectedElement = null;
				}
			}
			base.OnContentChanged();
		}
	}
}
