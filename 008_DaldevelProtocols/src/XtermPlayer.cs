/*
 * Plays back a recorded terminal session in the view. `GetSessionInfo` reads a recording's length
 * and size limits without a view. `Connect` writes the playback path and idle limit into `upper`,
 * creates a `Player` over `terminal` and `upper`, and starts it. `Start`, `Stop` and `MoveTo`
 * forward to that player while it exists. Native callbacks through `OnCallback` raise
 * `CurrentPlayTime`, `PlaySizeChanged` and `PlayStopped`, alongside the connect, disconnect and
 * title events. `connectionState` and `isDisconnectedFired` follow the same Disconnected,
 * Connecting, Connected cycle as the other terminal views.
 */
using System;

using CoreGraphics;
using Foundation;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
	[Register("XtermPlayer")]
	public class XtermPlayer : Xterm
	{
		/// <summary>
		/// Metadata of one recording. The widths and heights are the column and row counts copied
		/// from `Player.Info`.
		/// </summary>
		public class Info
		{
			public long TotalTime { get; set; }
			public CellCount InitialSize { get; set; }
			public int MaxWidth { get; set; }
			public int MaxHeight { get; set; }
			public int MinWidth { get; set; }
			public int MinHeight { get; set; }
		}

		private ConnectionState connectionState = ConnectionState.Disconnected;

		/// <summary>
		/// Gets the state of the connection.
		/// </summary>
		/// <value>The state of the connection.</value>
		public ConnectionState State
		{
			get { return connectionState; }
		}

		private bool isDisconnectedFired = false;

		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event SessionTimeEventHandler CurrentPlayTime;
		public event PlaySizeChangeHandler PlaySizeChanged;
		public event EventHandler PlayStopped;

		#region Construct/Destruct
		private void PlayerInit()
		{
			PlayerCommonInit();
		}

		public XtermPlayer( CGRect frameRect ) : base( frameRect )
		{
			PlayerInit();
		}

		public XtermPlayer( IntPtr handle ) : base( handle )
		{
			PlayerInit();
		}

		public XtermPlayer() : base()
		{
			PlayerInit();
		}

		~XtermPlayer()
		{
			Dispose( false );
		}
		#endregion

		/// <summary>
		/// Throws `ArgumentException` for a null or empty path. The total time is converted to
		/// long.
		/// </summary>
		public static Info GetSessionInfo( string playPath )
		{
			if( string.IsNullOrEmpty( playPath ) ) {
				throw new ArgumentException();
			}
			Player.Info info = Player.GetSessionInfo( playPath );

			return new Info {
				TotalTime = (long) info.totalTime,
				InitialSize = new CellCount( info.initialColumnCount, info.initialRowCount ),
				MaxWidth = info.maxColumnCount,
				MaxHeight = info.maxRowCount,
				MinWidth = info.minColumnCount,
				MinHeight = info.minRowCount
			};
		}

		private Player player;

		public bool Connect()
		{
			// Only one player can run at a time.
			if( player != null ) {
				return false;
			}

			isDisconnectedFired = false;
			DisconnectionReason = CompletionCode.SUCCESS;

			SetupPlayer( upper );

			// The player is created outside the try block, so only exceptions from
			// `player.Connect` are turned into `DisconnectionReason`.
			player = new Player( terminal, upper );
			SyntaxColoring.ApplyChanges();
			SetupKeyMap();

			Reconfig( true );

			try {
				player.Connect();
			} catch( Exception ex ) {
				DisconnectionReason = (CompletionCode) ex.HResult;
				player = null;
				return false;
			}

			connectionState = ConnectionState.Connecting;

			return true;
		}

		internal override Upper CreateUpper()
		{
			Upper nativeObj = new Upper( new Callback.Delegate( OnCallback ) );

			return nativeObj;
		}

		/// <summary>
		/// When a player exists, it is asked to stop, and the event comes later from the
		/// DISCONNECTED callback. Otherwise Disconnected is raised once, asynchronously, unless it
		/// was already reported.
		/// </summary>
		public void Disconnect()
		{
			if( player != null ) {
				player.Disconnect();
				return;
			}

			if( isDisconnectedFired ) {
				return;
			}

			// The XtermPlayer instance wasn't connected
			PlatformBeginInvoke( () =>
			{
				isDisconnectedFired = true;
				Disconnected?.Invoke( this, EventArgs.Empty );
			} );
		}

		public void MoveTo( long time )
		{
			// Seeks playback to the given time. Ignored when nothing is playing.
			player?.MoveTo( (ulong) time );
		}

		public void Start()
		{
			player?.Start();
		}

		public void Stop()
		{
			player?.Stop();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				// Only the disposing path disconnects a running player. The finalizer leaves it to
				// the base class.
				player?.Disconnect();
			}

			base.Dispose( disposing );
		}

		protected void FireCurrentPlayTime( long time )
		{
			CurrentPlayTime?.Invoke( this, time );
			// PlayStopped is raised each time a reported time reaches the total cached in
			// `OnConnected`. For example, with a total of 5000, a report of 4990 raises only
			// `CurrentPlayTime`, while 5000 raises both events.
			if( time >= PlayerTotalTime && PlayStopped != null ) {
				PlayStopped( this, EventArgs.Empty );
			}
		}

		protected void FirePlaySizeChange( int width, int height )
		{
			PlaySizeChanged?.Invoke( this, width, height );
		}

		private void OnCallback( Callback args )
		{
			switch( args.MethodId ) {
				case Callback.Method.DISCONNECTED:
					OnDisconnected();
					break;
				case Callback.Method.LOG:
				{
					if( args is CallbackLog param ) {
						OnLog( param.Type, param.Text );
					}
					break;
				}
				case Callback.Method.NEW_DATA:
					OnNewData();
					break;
				case Callback.Method.CONNECTED:
					OnConnected();
					break;
				case Callback.Method.BELL:
					OnBell();
					break;
				case Callback.Method.RESULT:
					DisconnectionReason = ( (CallbackResult) args ).Result;
					break;
				case Callback.Method.CURRENT_SESSION_TIME:
					FireCurrentPlayTime( (long) ( (CallbackCurrectSessionTime) args ).Time );
					break;
				case Callback.Method.SHOW_CURSOR:
					// Recorded cursor visibility is honoured only while Connecting. After
					// CONNECTED these messages are ignored.
					if( connectionState == ConnectionState.Connecting ) {
						ShowCursor( ( (CallbackShowCursor) args ).IsEnabled );
					}
					break;
				case Callback.Method.PLAYER_SIZE_CHANGE:
				{
					if( args is CallbackPlayerSizeChange param ) {
						FirePlaySizeChange( param.Width, param.Height );
					}
					break;
				}
				case Callback.Method.ICON_NAME:
				{
					string text = ( (CallbackIconName) args ).Text;
					OnIconNameChange( text );
					break;
				}
				case Callback.Method.WINDOW_TITLE:
				{
					string text = ( (CallbackWindowTitle) args ).Text;
					OnWindowTitleChange( text );
					break;
				}
				case Callback.Method.TERMINAL_REMOTE_RESIZE:
				{
					if( args is CallbackTerminalRemoteResize param ) {
						OnRemoteResize( new CellCount( param.Width, param.Height ) );
					}
					break;
				}
				default:
					// Ignore message
					break;
			}
		}

		private void OnConnected()
		{
			// The total time is read once per session. It is 0 when the player is already gone.
			PlayerTotalTime = (long) ( player?.GetTotalTime() ?? 0U );

			connectionState = ConnectionState.Connected;

			Connected?.Invoke( this, EventArgs.Empty );
		}

		private void OnDisconnected()
		{
			// Clearing the player lets `Connect` start a new playback.
			player = null;

			connectionState = ConnectionState.Disconnected;

			if( Disconnected != null && !isDisconnectedFired ) {
				isDisconnectedFired = true;
				Disconnected( this, EventArgs.Empty );
			}

			ShowCursor( false );
		}

		private void PlayerCommonInit()
		{
			// The view starts at 80×24. The terminal is resized only when the buffer's `SetSize`
			// returns true.
			if( buffer.SetSize( 80, 24 ) ) {
				terminal.SetSize( 80, 24 );
			}
			InternetProtocol = NetworkFamilyHint.IPV_ANY;
		}

		private void SetupPlatformSpecific( Upper upper )
		{
			// No platform specific behavior
		}

		private void SetupPlayer( Upper upper )
		{
			// Clearing first stops settings from an earlier session from carrying over.
			upper.Clear();

			upper.SetString( 49, PlaybackPath );
			// `PlayerMaxIdle` is passed as a long value.
			upper.SetValue( 30, PlayerMaxIdle );
			upper.VerboseLevel = VerboseLevel;

			SetupXterm( upper );
			SetupPlatformSpecific( upper );
		}
	}
}
