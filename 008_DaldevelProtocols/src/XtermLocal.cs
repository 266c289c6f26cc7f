/*
 * Runs a local shell inside the terminal view. Connect writes the environment, home folder, shell
 * and logging options into the shared `upper` settings object, then builds a `LocalTerminal` over
 * `terminal` and `upper` and starts it. Native notifications come back through the delegate made
 * in `CreateUpper` and are routed by `OnCallback` to the base view's handlers. `connectionState`
 * goes from Disconnected to Connecting in `Connect`, to Connected on the CONNECTED callback, and
 * back to Disconnected on the DISCONNECTED callback. `isDisconnectedFired` limits the Disconnected
 * event to once per `Connect`.
 */
using System;

using CoreGraphics;
using Foundation;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
	public class XtermLocal : XtermStandard
	{
		/// <summary>
		/// Non-null from a successful start until the DISCONNECTED callback or `ReleaseAll`. While
		/// it is set, `Connect` refuses to start another session.
		/// </summary>
		private LocalTerminal nativeLocal;

		private ConnectionState connectionState = ConnectionState.Disconnected;

		/// <summary>
		/// Gets the state of the connection.
		/// </summary>
		/// <value>The state of the connection.</value>
		public ConnectionState State
		{
			get { return connectionState; }
		}

		/// <summary>
		/// Reset by each `Connect`, so Disconnected is raised at most once per session.
		/// </summary>
		private bool isDisconnectedFired = false;

		public event EventHandler Connected;
		public event EventHandler Disconnected;

		#region Construct/Destruct
		private void LocalTerminalInit()
		{
			LocalTerminalCommonInit();
			// `SetupLocal` copies this flag into `upper`, so it can be changed before `Connect`.
			LogToTerminal = true;
		}

		public XtermLocal( IntPtr handle ) : base( handle )
		{
			LocalTerminalInit();
		}

		public XtermLocal( CGRect frameRect ) : base( frameRect )
		{
			LocalTerminalInit();
		}

		public XtermLocal() : base()
		{
			LocalTerminalInit();
		}

		/// <summary>
		/// The finalizer passes false, which skips the disconnect and release branch in `Dispose`.
		/// </summary>
		~XtermLocal()
		{
			Dispose( false );
		}
		#endregion

		public bool Connect()
		{
			// Returns false while a session is already running, or when the base view has no
			// `terminal`.
			if( nativeLocal != null || terminal == null ) {
				return false;
			}

			isDisconnectedFired = false;
			DisconnectionReason = CompletionCode.SUCCESS;

			// All settings are written into `upper` before the `LocalTerminal` is built from it.
			SetupLocal( upper );
			SyntaxColoring.ApplyChanges();
			SetupKeyMap();

			Reconfig( true );

			try {
				nativeLocal = new LocalTerminal( terminal, upper );
				nativeLocal.Connect();
			} catch( Exception ex ) {
				// On failure the exception's HResult becomes `DisconnectionReason`. `nativeLocal`
				// is cleared so a later `Connect` can retry, and the state stays Disconnected.
				DisconnectionReason = (CompletionCode) ex.HResult;
				nativeLocal = null;
				return false;
			}

			// Becomes Connected only when the CONNECTED callback arrives.
			connectionState = ConnectionState.Connecting;

			// Show the cursor
			ShowCursor( true );

			// Reset cursor type
			CursorType = Daldevel.Protocols.CursorType.Block;
			return true;
		}

		internal override Upper CreateUpper()
		{
			Upper nativeObj = new Upper( new Callback.Delegate( OnCallback ) );

			return nativeObj;
		}

		public void Disconnect()
		{
			// Does nothing when no session exists. State and the Disconnected event change only in
			// `OnDisconnected`, when the callback arrives.
			nativeLocal?.Disconnect();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				// A live session is asked to disconnect, and the release is left to
				// `OnDisconnected`, which sees `disposed` and calls `ReleaseAll`. Otherwise the
				// session is released at once.
				if( connectionState != ConnectionState.Disconnected ) {
					Disconnect();
				} else {
					ReleaseAll();
				}
			}
			disposed = true;

			base.Dispose( disposing );
		}

		private string MakeEnvString()
		{
			// With no variables, null is passed instead of an empty string.
			if( Env == null || Env.Count == 0 ) {
				return null;
			}

			// Entries with an empty key or value are skipped (the shell keeps this machine's variable, as in
			// XtermSsh), and each remaining entry ends in CRLF. For example, {A:"1", B:"2"} gives "A=1\r\nB=2\r\n".
			string env = string.Empty;
			foreach(var pair in Env) {
				string key = pair.Key;
				if( string.IsNullOrEmpty( key ) ) {
					continue;
				}
				string value = pair.Value;
				if( string.IsNullOrEmpty( value ) ) {
					continue;
				}
				// Multiple entries are delimited by CRLF
				env += $"{key}={value}\r\n";
			}
			return env;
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
				case Callback.Method.TRANSFER_COMPLETED:
					OnTranferCompleted();
					break;
				case Callback.Method.BELL:
					OnBell();
					break;
				case Callback.Method.RESULT:
					// Stores the completion code that explains a later disconnect.
					DisconnectionReason = ( (CallbackResult) args ).Result;
					break;
				case Callback.Method.NEW_RECORD_DATA:
					OnNewRecordData();
					break;
				case Callback.Method.SEQUENCE_COMPLETE:
					OnSequenceComplete( ( (CallbackSequenceComplete) args ).Result );
					break;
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
				case Callback.Method.GET_CLIPBOARD:
				{
					if( args is CallbackGetClipboard param ) {
						// The clipboard request is answered in place by filling `Response` before
						// the callback returns.
						param.Response = PlatformGetClipboard( param.Index );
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
			// A late CONNECTED on a disposed view changes nothing and raises no event.
			if( disposed ) {
				return;
			}

			connectionState = ConnectionState.Connected;

			Connected?.Invoke( this, EventArgs.Empty );
		}

		private void OnDisconnected()
		{
			// After `Dispose`, the session is fully released. Otherwise only the reference is
			// dropped, so `Connect` may start a new session.
			if( disposed ) {
				ReleaseAll();
			} else {
				nativeLocal = null;
			}

			connectionState = ConnectionState.Disconnected;

			if( Disconnected != null && !isDisconnectedFired ) {
				isDisconnectedFired = true;
				Disconnected( this, EventArgs.Empty );
			}

			ShowCursor( false );
		}

		private void LocalTerminalCommonInit()
		{
		}

		private void ReleaseAll()
		{
			nativeLocal = null;
		}

		private void SetupLocal( Upper upper )
		{
			// Clearing first stops settings from an earlier session from carrying over.
			upper.Clear();

			upper.SetString( CommonProperty.ENVIRONMENT, MakeEnvString() );
			upper.SetString( CommonProperty.TERMINAL_DIRECTORY, HomeDirectory );
			upper.SetString( CommonProperty.TERMINAL_SHELL, Shell );
			upper.IsAuthOnTerminal = InteractiveAuthOnTerminal;
			upper.IsLogToTerminal = LogToTerminal;
			upper.VerboseLevel = VerboseLevel;

			SetupXterm( upper );
		}
	}
}
