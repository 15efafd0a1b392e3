/*
 * Typed list of Element objects on CollectionBase that raises ContentChanged after every insert,
 * removal, replacement and clear. Setting BlockEvents suppresses these notifications during a
 * batch of changes, and ForceContentChanged raises the event once regardless of the flag.
 */
using System;
using System.Collections;
namespace Rendario.Controls
{
	public class ElementCollection : CollectionBase
	{
		protected bool blockEvents;	// флаг запрещения посылки событий

		public bool BlockEvents
		{
			get
			{
				return blockEvents;
			}
			set
			{
				this.blockEvents = value;
			}
		}		

		public Element this[int index]
		{
			get
			{
				return (Element)List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		public int Add(Element value) 
		{
			return List.Add(value);
		}

		public int IndexOf(Element value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, Element value) 
		{
			List.Insert(index, value);
		}

		public void Remove(Element value) 
		{
			List.Remove(value);
		}

		public bool Contains(Element value) 
		{
			return List.Contains(value);
		}

		/// <summary>
		/// These Complete hooks run after the underlying list has changed, so handlers already see
		/// the new contents.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			OnContentChanged();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OnContentChanged();
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)  
		{
			OnContentChanged();
		}

		protected override void OnClearComplete() 
		{
			OnContentChanged();
		}

		/// <summary>
		/// CollectionBase calls this before inserts, sets and removes, so passing a non-Element
		/// through the IList interface throws ArgumentException.
		/// </summary>
		protected override void OnValidate( object value ) 
		{
			if ( !(value is Element) )
				throw new System.ArgumentException("value must be of type Element.", "value");
		}

		public event EventHandler ContentChanged;
		protected virtual void OnContentChanged()
		{
			if ((!blockEvents) && (ContentChanged != null))
			{
				ContentChanged(this, EventArgs.Empty);
			}
		}
		public void ForceContentChanged()
		{
			if (ContentChanged != null)
			{
				ContentChanged(this, EventArgs.Empty);
			}
		}
	}
}
