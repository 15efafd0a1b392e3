using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rendario.Controls
{
	/// <summary>
	/// Contains basic routines for scrolling control
	/// </summary>

	public class ScrollingControl : Control
	{
		#region Private

		// Scroll bar constants
		private const int defaultLargeChange = 20;
		private const int defaultSmallChange = 5;

		// Scroll bars - managed objects
		private VScrollBar vScrollBar;
		private HScrollBar hScrollBar;

		// Auto-scroll mode
		private bool autoScroll;
		// Enable/Disable scroll bars
		private bool vScroll;
		private bool hScroll;

		// Scroll position - defined by object bounds
		// Can be used to draw initial contents only
		// (initial control position)
		private Point scrollPosition;

		// The bounds of our scrolling area
		private Size bounds;

		// Current scroll position
		protected Point ScrollPosition
		{
			get { return scrollPosition; }
			set
			{
				if ( scrollPosition == value )
					return; // no changes

				// A coordinate outside a bar's range is ignored on that axis, yet OnScrolled still
				// fires. Setting Value also raises ValueChanged, so OnScrolled can be raised more
				// than once.
				if ( ( value.X >= hScrollBar.Minimum ) &&
					( value.X <= hScrollBar.Maximum ) )
				{
					hScrollBar.Value = value.X;
					scrollPosition.X = value.X;
				}
				if ( ( value.Y >= vScrollBar.Minimum ) &&
					( value.Y <= vScrollBar.Maximum ) )
				{
					vScrollBar.Value = value.Y;
					scrollPosition.Y = value.Y;
				}
				// Generate Scrolled event
				OnScrolled( EventArgs.Empty );
			}
		}
		// Size of the scrolling area
		protected Size ScrollBounds
		{
			get { return bounds; }
			set
			{
				// There is no equality check here: every assignment recomputes the bars and resets
				// the scroll position to zero.
				bounds = value;
				SetupScrollBars();
			}
		}

		// Auto-scroll
		public bool AutoScroll
		{
			get { return autoScroll; }
			set
			{
				if ( autoScroll == value )
					return; // no changes

				autoScroll = value;

				SetupScrollBars();
			}
		}
		// Vertical scroll bars (on/off)
		public bool VScroll
		{
			get { return vScroll; }
			set
			{
				// Changes disabled if auto-scroll
				if ( autoScroll || ( vScroll == value ) )
					return; // no changes

				// In auto-scroll mode this flag is recomputed by CheckBounds, which is why manual
				// changes are refused.
				vScroll = value;

				SetupScrollBars();
			}
		}
		// Horizontal scroll bars (on/off)
		public bool HScroll
		{
			get { return hScroll; }
			set
			{
				// Changes disabled if auto-scroll
				if ( autoScroll || ( hScroll == value ) )
					return; // no changes

				hScroll = value;

				SetupScrollBars();
			}
		}

		// Current visible rectangle
		protected Rectangle VisibleRectangle
		{
			get
			{
				// Size of scroll bars
				int vscrsize = vScrollBar.Width;
				int hscrsize = hScrollBar.Height;

				// WIDTH AND HEIGHT of the vizible rectangle
				int rectwidth = Size.Width;
				int rectheight = Size.Height;
				// Bar thickness is subtracted only for bars flagged as shown.
				if ( vScroll )
					rectwidth -= vscrsize;
				if ( hScroll )
					rectheight -= hscrsize;

				return new Rectangle( 0, 0, rectwidth, rectheight );
			}
		}

		#endregion // Private

		#region Constructors

		public ScrollingControl()
		{
			// Init scroll bars - managed objects
			InitScrollBars();

			// Init settings
			bounds = new Size( 0, 0 );
			scrollPosition = new Point( 0, 0 );
			hScroll = false;
			vScroll = false;
			autoScroll = false;
		}

		/// <summary>
		/// Create and place scroll bars on the control
		/// </summary>
		private void InitScrollBars()
		{
			// Vertical scroll bar
			vScrollBar = new VScrollBar();
			vScrollBar.Visible = false;
			vScrollBar.SmallChange = defaultSmallChange;
			// FitScrollBars adds defaultLargeChange - 1 to the maxima, so LargeChange must stay
			// equal to that constant.
			vScrollBar.LargeChange = defaultLargeChange;
			vScrollBar.ValueChanged += new EventHandler( scroll_ValueChanged );
			Controls.Add( vScrollBar );

			// Horizontal scroll bar
			hScrollBar = new HScrollBar();
			hScrollBar.Visible = false;
			hScrollBar.SmallChange = defaultSmallChange;
			hScrollBar.LargeChange = defaultLargeChange;
			hScrollBar.ValueChanged += new EventHandler( scroll_ValueChanged );
			Controls.Add( hScrollBar );
		}

		/// <summary>
		/// Update values for current size of our control
		/// </summary>
		private void FitScrollBars()
		{
			// Width of vertical and height of horizontal scrollbar.
			// Currently they have the same values, so we don't need to distinguish them
			int scroll_size = vScrollBar.Width;

			// Place and size visible scroll bars.
			if ( vScroll )
			{
				vScrollBar.Location = new Point( Size.Width - scroll_size, 0 );
				vScrollBar.Height = Size.Height;
			}
			if ( hScroll )
			{
				hScrollBar.Location = new Point( 0, Size.Height - scroll_size );
				hScrollBar.Width = Size.Width;
			}
			if ( vScroll && hScroll )
			{
				// When both bars are shown, each is shortened by the bar thickness so they don't
				// overlap in the bottom-right corner.
				vScrollBar.Height -= scroll_size;
				hScrollBar.Width -= scroll_size;
			}

			// Adjust the scrollable area to make scroll bars appear by Mouse Click

			// Current maximum scroll values
			int _vmax = vScrollBar.Maximum;
			// Each maximum below is the overflow plus LargeChange - 1, because a scroll bar's
			// Value only reaches Maximum - LargeChange + 1. For example, content 500 wide in a
			// 300-wide control gives 219, so Value tops out at 200. With both bars shown, the
			// other bar's thickness is added because it takes up visible space.
			int _hmax = hScrollBar.Maximum;

			// Set maximum scroll values accordingly
			if ( vScroll && hScroll )
			{
				// Both are visible

				// Get full width covered by scrollbar's initial max value
				if ( bounds.Width - Size.Width + vScrollBar.Width > 0 )
					_hmax = bounds.Width - Size.Width + vScrollBar.Width
						+ defaultLargeChange - 1;
				else
					_hmax = 0;

				// Get height covered by scrollbar's initial max value
				if ( bounds.Height - Size.Height + hScrollBar.Height > 0 )
					_vmax = bounds.Height - Size.Height + hScrollBar.Height
						+ defaultLargeChange - 1;
				else
					_vmax = 0;
			}
			else if ( vScroll )
			{
				// Vertical scrollbar bar is visible, but horizontal - not

				// Height covered by scrollbar's initial max value
				if ( bounds.Height - Size.Height > 0 )
					_vmax = bounds.Height - Size.Height
						+ defaultLargeChange - 1;
				else
					_vmax = 0;
			}
			else if ( hScroll )
			{
				// Horizontal scroll bar is visible, but vertical - not

				// Width covered by scrollbar's initial max value
				if ( bounds.Width - Size.Width > 0 )
					_hmax = bounds.Width - Size.Width
						+ defaultLargeChange - 1;
				else
					_hmax = 0;
			}

			// Fix negative values
			if ( _vmax < 0 )
				_vmax = 0;
			if ( _hmax < 0 )
				_hmax = 0;

			// Reset scroll positions
			scrollPosition = new Point( 0, 0 );
			// Values are zeroed before the new maxima are applied, so the old position can't fall
			// outside the new range. Each Value change raises ValueChanged, which copies both bars
			// into scrollPosition and raises OnScrolled.
			vScrollBar.Value = 0;
			hScrollBar.Value = 0;

			// Apply maximum scroll values
			vScrollBar.Maximum = _vmax;
			hScrollBar.Maximum = _hmax;

			// Enable visible scroll bars
			// NOTE that invisible scroll bars are always disabled
			vScrollBar.Enabled = _vmax > 0;
			hScrollBar.Enabled = _hmax > 0;
		}

		// Scale the scroll bars
		public void ScaleScrollBars( SizeF scaleFactorHorizontal, SizeF scaleFactorVertical )
		{
			// Scale scrollbars
			vScrollBar.Scale( scaleFactorVertical );
			hScrollBar.Scale( scaleFactorHorizontal );
		}

		// Decide what scrollbars to show by initial content and control's size
		private void CheckBounds( out bool needVertical, out bool needHorizontal )
		{
			// By default use no scroll bars
			bool vertNeeded = false;
			bool horzNeeded = false;

			// Test for horizontal scroll bar. We need it:
			//   - if control's width without vertical scroll bar greater than
			//     our content width - use just horizontal
			//   - not all content is visible with horizontal 
			//     scroll bar only - use both
			//   - not all content is visible, and horizontal scroll bar
			//     can also be visible: use both scroll bars
			if ( bounds.Width < Size.Width - vScrollBar.Width )
			{
				// Just use horzontal
				if ( bounds.Height > Size.Height )
					vertNeeded = true;
			}
			else
				if ( bounds.Width < Size.Width )
				{
					// Use both
					if ( bounds.Height > Size.Height )
					{
						// The content fits in width only while no vertical bar is shown, so
						// needing a vertical bar forces a horizontal one too.
						vertNeeded = true;
						horzNeeded = true;
					}
				}
				else
				{
					// Content at least as wide as the control always needs a horizontal bar; a
					// vertical bar is then needed if the height exceeds what is left above it.
					horzNeeded = true;
					if ( bounds.Height > Size.Height - hScrollBar.Height )
						// Use both
						vertNeeded = true;
				}

			// Set output
			needVertical = vertNeeded;
			needHorizontal = horzNeeded;
		}

		/// <summary>
		/// Sync scroll bar's visibility WITHOUT updating their values
		/// </summary>
		private void SetupScrollBars()
		{
			// NOTE: we shouldn't modify visibility of scroll bars
			// when not in auto-scroll mode: reuse previous settings

			// Test if we need any scroll bars
			if ( AutoScroll )
				CheckBounds( out vScroll, out hScroll );

			// Set visibility
			vScrollBar.Visible = vScroll;
			hScrollBar.Visible = hScroll;

			// If some bars are disbled, view of the contents
			// gets back to origin
			if ( AutoScroll )
			{
				// Test for changes, because all scroll positions
				// get updated by the call
				if ( ( vScroll == false ) || ( hScroll == false ) )
				{
					// In auto-scroll mode, an axis whose bar is hidden snaps back to the origin.
					if ( vScroll == false )
						scrollPosition.Y = 0;
					if ( hScroll == false )
						scrollPosition.X = 0;

					// Generate Scrolled event
					OnScrolled( EventArgs.Empty );
				}
			}

			// Update scroll bar parameters
			FitScrollBars();
		}
		#endregion // Constructor

		#region Event Handlers

		/// <summary>
		/// Update scroll bars when being resize
		/// </summary>
		protected override void OnResize( EventArgs e )
		{
			// The bars are refitted before base.OnResize, so Resize handlers see the updated bars.
			SetupScrollBars();
			base.OnResize( e );
		}
		private void scroll_ValueChanged( Object sender, EventArgs e )
		{
			// Both axes are copied whichever bar raised the event.
			scrollPosition.X = hScrollBar.Value;
			scrollPosition.Y = vScrollBar.Value;
			OnScrolled( EventArgs.Empty );
		}

		protected virtual void OnScrolled( EventArgs e )
		{
			// To be overriden
		}
		#endregion // Event Handlers

		#region UI Code

		/// <summary>
		/// Scroll to zero
		/// </summary>
		public void ScrollToBegin()
		{
			// This goes through the ScrollPosition setter, so it does nothing when the position is
			// already at the origin.
			ScrollPosition = new Point( 0, 0 );
		}
		#endregion
	} // class ScrollingControl
} // namespace Rendario.Controls
