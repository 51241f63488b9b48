/*
 * Borderless notification window that slides in from a screen corner, stacks by slot number,
 * waits, then fades and closes. SlideIn places it just outside the working area and starts the
 * animation timer, whose ticks move it until it reaches its slot; arrival starts the timeout
 * timer, whose tick starts the fade timer, which lowers Opacity until the form closes. A click
 * stops the timeout and fade and restores full opacity; lowering CallNo moves the form back toward
 * its edge.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using LogUtils = ZentaTor.BriraTia.LogUtils;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Media;

namespace ZentaTor.BriraTia.UI.Forms
{
	public partial class SlidingNotificationForm : Form
	{
		#region Properties

		public int Interval
		{
			get { return _animTimer.Interval; }
			set { _animTimer.Interval = value; }
		}

		public int Step
		{
			get { return _step; }
			set { _step = value; }
		}

		/// <summary>
		/// Lowering the slot starts the reverse movement toward the edge; raising it only stores
		/// the value, and the caller must restart the animation.
		/// </summary>
		public int CallNo
		{
			get { return _callNo; }
			set
			{
				if ( _callNo > value )
				{
					//Move back down
					_reverse = true;
					_animTimer.Start();
				}
				_callNo = value;
			}
		}

		public PositionEnum Position
		{
			get { return _position; }
		}

		public int Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		public int FadeSteps
		{
			get { return _fadeSteps; }
			set { _fadeSteps = value; }
		}

		public int FadeTime
		{
			get { return _fadeTime; }
			set { _fadeTime = value; }
		}

		public event EventHandler Clicked;
		public event EventHandler Cancelled;
		public event EventHandler CloseClicked;
		
		#endregion

		#region Publics

		/// <summary>
		/// With update set only the slot changes and the animation resumes from the current
		/// location, so pos is ignored.
		/// </summary>
		public void SlideIn( PositionEnum pos, int number, bool update )
		{
			CallNo = number;
			if ( update )
			{
				_animTimer.Start();
			}
			else
			{
				SlideIn( pos );
			}
		}

		public void SlideIn( PositionEnum pos )
		{
			_position = pos;
			// Top starts sit one form height above the working area and bottom starts just below
			// it; flags other than top-left, bottom-left and top-right fall through to
			// bottom-right.
			if ( ( pos & PositionEnum.locTop ) != 0 && ( pos & PositionEnum.locLeft ) != 0 )
			{
				_startLocation = new Point(
					Screen.PrimaryScreen.WorkingArea.Left,
					Screen.PrimaryScreen.WorkingArea.Top - this.Height );
			}
			else if ( ( pos & PositionEnum.locBottom ) != 0 && ( pos & PositionEnum.locLeft ) != 0 )
			{
				_startLocation = new Point(
					Screen.PrimaryScreen.WorkingArea.Left,
					Screen.PrimaryScreen.WorkingArea.Bottom );
			}
			else if ( ( pos & PositionEnum.locTop ) != 0 && ( pos & PositionEnum.locRight ) != 0 )
			{
				_startLocation = new Point(
					Screen.PrimaryScreen.WorkingArea.Right - this.Width,
					Screen.PrimaryScreen.WorkingArea.Top - this.Height );
			}
			else
			{
				_startLocation = new Point(
					Screen.PrimaryScreen.WorkingArea.Right - this.Width,
					Screen.PrimaryScreen.WorkingArea.Bottom );
			}
			this.Location = _startLocation;
			// The form is shown without activation and made topmost, so an
			// incoming call does not take focus from the window in use.
			try
			{
			NativeMethods.ShowWindow( this.Handle, NativeMethods.SW_SHOWNOACTIVATE );
			NativeMethods.SetWindowPos(
				this.Handle,
				new IntPtr( NativeMethods.HWND_TOPMOST ),
				this.Location.X,
				this.Location.Y,
				this.Width,
				this.Height,
				NativeMethods.SWP_NOACTIVATE );
			}
			catch ( Exception e ) when ( e is EntryPointNotFoundException || e is DllNotFoundException )
			{
				// No user32 (Mono): the form's own topmost show.
				this.TopMost = true;
				this.Show();
			}
			_animTimer.Start();
		}

		/// <summary>
		/// Plays the file named by the default value of the default user's system notification
		/// sound key; a missing key, value or file leaves the popup silent.
		/// </summary>
		private void _playBalloonSound()
		{
			RegistryKey key = Registry.Users.OpenSubKey(
				@".DEFAULT\AppEvents\Schemes\Apps\.Default\SystemNotification\.Current" );
			if ( key != null )
			{
				object value = key.GetValue( "" );
				if ( value != null )
				{
					string path = value as string;
					if ( !string.IsNullOrEmpty( path ) && File.Exists( path ) )
					{
						SoundPlayer sp = new SoundPlayer( path );
						sp.Play();
					}
				}
			}
		}

		#endregion

		#region Overridden Methods

		private void _animTimer_Tick( object sender, EventArgs e )
		{
			try
			{
				if ( _reverse )
				{
					// Reverse movement goes down for bottom positions and up for top positions,
					// toward the same slot targets the forward movement uses.
					if ( ( _position & PositionEnum.locBottom ) != 0 )
					{
						if ( Location.Y + _step <= _startLocation.Y - Height * _callNo &&
							 Location.Y != Screen.PrimaryScreen.WorkingArea.Bottom - Height * _callNo )
						{
							Location = new Point( Location.X, Location.Y + _step );
						}
						else
						{
							Location = new Point( Location.X, Screen.PrimaryScreen.WorkingArea.Bottom - Height * _callNo );
							_animTimer.Stop();
							_reverse = false;
							_startTimeoutTimer();
						}
					}
					else
					{
						if ( Location.Y - _step >= _startLocation.Y + Height * _callNo &&
							 Location.Y != Height * ( _callNo - 1 ) )
						{
							Location = new Point( Location.X, Location.Y - _step );
						}
						else
						{
							Location = new Point( Location.X, Height * ( _callNo - 1 ) );
							_animTimer.Stop();
							_reverse = false;
							_startTimeoutTimer();
						}
					}
				}
				else if ( ( _position & PositionEnum.locTop ) != 0 )
				{
					// Each tick moves Step pixels and snaps to the slot when the next step would
					// pass it; with a form 110 high in slot 2, the form stops at Y 110.
					if ( Location.Y + _step <= _startLocation.Y + Height * _callNo &&
						 Location.Y != Height * ( _callNo - 1 ) )
					{
						Location = new Point( Location.X, Location.Y + _step );
					}
					else
					{
						Location = new Point( Location.X, Height * ( _callNo - 1 ) );
						_animTimer.Stop();
						// The sound plays only on the first arrival, not after later moves between
						// slots.
						if ( this._firstShot )
						{
							this._playBalloonSound();
							this._firstShot = false;
						}
						_startTimeoutTimer();
					}
				}
				else
				{
					// Bottom slots end at the working area bottom less Height times the slot; with
					// a bottom of 1040 and height 110, slot 1 ends at 930 and slot 2 at 820.
					if ( Location.Y - _step >= _startLocation.Y - Height * _callNo &&
						 Location.Y != Screen.PrimaryScreen.WorkingArea.Bottom - Height * _callNo )
					{
						Location = new Point( Location.X, Location.Y - _step );
					}
					else
					{
						Location = new Point( Location.X, Screen.PrimaryScreen.WorkingArea.Bottom - Height * _callNo );
						_animTimer.Stop();
						if ( this._firstShot )
						{
							this._playBalloonSound();
							this._firstShot = false;
						}
						_startTimeoutTimer();
					}
				}
			}
			catch ( Exception ex )
			{
				// Exceptions are logged here instead of reaching the message loop.
				LogUtils.InTouchApplicationLog.WriteTraceEntry(
					"Unhandled exception in SlidingNotificationForm . _animTimer_Tick: " + ex,
					LogUtils.LogDetailLevel.Brief,
					LogUtils.InTouchLogCategory.UserInterfaceCategory,
					LogUtils.InTouchEventIdOperation.ApplicationErrors,
					EventLogEntryType.Error
					);
			}
		}

		private void _startTimeoutTimer()
		{
			// A Timeout of zero or less, the default, or an earlier click keeps the form up until
			// it is closed.
			if ( _timeout > 0 && !_timeoutAborted )
			{
				_timeoutTimer.Interval = _timeout;
				_timeoutTimer.Tick += new EventHandler( this._timeoutTimer_Tick );
				_timeoutTimer.Start();
			}
		}

		private void _timeoutTimer_Tick( object sender, EventArgs e )
		{
			_timeoutTimer.Stop();
			FadeOut( _fadeSteps );
		}

		private void Slider_MouseClick( object sender, MouseEventArgs e )
		{
			OnClicked( sender, e );
		}

		/// <summary>
		/// Setting _timeoutAborted stops later arrivals from restarting the timeout, so a clicked
		/// popup stays visible.
		/// </summary>
		protected virtual void OnClicked( object sender, MouseEventArgs e )
		{
			this._timeoutTimer.Stop();
			this._fadeTimer.Stop();
			_timeoutAborted = true;
			this.Opacity = 1.0;
			if ( Clicked != null )
			{
				Clicked( this, e );
			}
		}

		private void btnClose_Click( object sender, EventArgs e )
		{
			OnCloseClick( sender, e );
		}

		protected virtual void OnCloseClick( object sender, EventArgs e )
		{
			if ( Cancelled != null )
			{
				Cancelled( this, e );
			}
			FadeOut( _fadeSteps );
		}

		/// <summary>
		/// CloseClicked fires on every close, including the one at the end of a fade.
		/// </summary>
		protected override void OnClosed( EventArgs e )
		{
			if ( CloseClicked != null )
			{
				CloseClicked( this, e );
			}
			base.OnClosed( e );
		}

		private void FadeOut( int steps )
		{
			// Each fade tick removes 100/steps percent every fadeTime/steps milliseconds; the
			// defaults of 20 and 500 give 5 percent every 25 ms.
			_stepSize = 100.0F / steps;
			_fadeTimer.Interval = _fadeTime / steps;
			_fadeTimer.Tick += new EventHandler( _fadeTimer_Tick );
			_fadeTimer.Start();
		}

		private void _fadeTimer_Tick( object sender, EventArgs e )
		{
			float pr = 100.0F;
			if ( Opacity > 0.0 )
			{
				pr = (float)( Opacity * 100 );
				Opacity = (double)( ( pr - _stepSize ) / 100 );
				this.Refresh();
			}
			else
			{
				Close();
			}
		}

		#endregion

		#region Form Overrides

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Constructors

		public SlidingNotificationForm()
		{
			InitializeComponent();
			btnClose.Image = Resources.Close;
		}

		#endregion

		#region Data

		private Point _startLocation;
		private int _timeout;
		private bool _reverse;
		private bool _timeoutAborted;
		private PositionEnum _position = PositionEnum.locRight | PositionEnum.locBottom;
		private int _step = 8;
		private int _callNo = 1;
		private int _fadeSteps = 20;
		private int _fadeTime = 500;
		private float _stepSize;
		private bool _firstShot = true;

		#endregion
	}
}
