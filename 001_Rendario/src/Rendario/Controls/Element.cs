using System.Drawing;

namespace Rendario.Controls
{
	/// <summary>
	/// Исходные данные для рисования шахматных схем.
	/// </summary>
	public abstract class Element
	{	
		/// <summary>
		/// Процесс отрисовки.
		/// </summary>
		/// <param name="g">Поверхность рисования</param>
		public abstract void Render( Graphics g );

		/// <summary>
		/// A flag indicating whether the element is selected.
		/// </summary>
		protected bool		selected = false;

		///	<summary>
		/// Gets the selected flag.
		/// </summary>
		public bool			Selected
		{
			get { return selected; }
			set 
			{
				// Assigning the current value returns early, so OnSelectedChanged runs only when
				// the flag actually flips.
				if ( selected == value )
					return;// nothing to do

				selected = value;

				// Notify client
				OnSelectedChanged();
			}
		}

		/// <summary>
		/// Default constructor. Just initializes data.
		/// </summary>
		protected Element()
		{
			// The base constructor raises no notification, so derived classes never see
			// OnSelectedChanged during construction.
			selected = false;
		}

		/// <summary>
		/// Return true if we contain given point.
		/// EXTERNAL, uses window(screen) coords
		/// </summary>
		public abstract bool HitTest( int x, int y );

		/// <summary>
		/// Notifies client about state change
		/// </summary>
		protected virtual void OnSelectedChanged()
		{
			// Nothing here - just to be overriden
		}

		/// <summary>
		/// Gets the bounding box.
		/// </summary>
		public virtual Rectangle Bounds
		{
			// An empty rectangle at the origin is the default; elements with a visible extent
			// override it.
			get
			{
				// Do nothing by default
				return new Rectangle( 0, 0, 0, 0 );
			}
		}
	}
}
