/*
 * Runs a Telnet session inside the terminal view. Connect writes the settings into the shared `upper` settings
 * object, then builds a `Telnet` over `terminal` and `upper` and starts it. The user name and the password are typed
 * for the user when the server shows the prompts given (or, without a user prompt, the user name goes in the
 * NEW-ENVIRON option). `connectionState` goes from Disconnected to Connecting in `Connect`, to Connected on the
 * CONNECTED callback, and back to Disconnected on the DISCONNECTED callback.
 */
using System;
using System.Text;

using CoreGraphics;
using Foundation;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
	public class XtermTelnet : XtermStandard
	{
		/// <summary>
		/// Non-null from a successful start until the DISCONNECTED callback.
		/// </summary>
		private Telnet telnet;

		private ConnectionState connectionState = ConnectionState.Disconnected;

		public ConnectionState State
		{
			get { return connectionState; }
		}

		private bool isDisconnectedFired = false;

		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event InteractiveHandler Interactive;

		public string Host { get; set; }
		public int Port { get; set; } = 23;
		public string User { get; set; }
		public SecretString Password { get; set; }

		/// <summary>
		/// The end of the server's text after which the user name, or the password, is typed.
		/// </summary>
		public string UserPrompt { get; set; }
		public string PasswordPrompt { get; set; }

		/// <summary>
		/// No user name is sent; only the password, if any.
		/// </summary>
		public bool Anonymous { get; set; }

		/// <summary>
		/// Sent when the server asks for it; "xterm-256color" when not set.
		/// </summary>
		public string TerminalType { get; set; }

		public bool KeepAlive { get; set; }

		public ProxyType ProxyType { get; set; }
		public string ProxyHost { get; set; }
		public int ProxyPort { get; set; }
		public string ProxyUser { get; set; }
		public SecretString ProxyPassword { get; set; }
		public ProxyResolveHint ProxyResolveHint { get; set; }

		/// <summary>
		/// The text a telnet proxy gets first, "connect host port" when not set.
		/// </summary>
		public string ProxyConnectCommand { get; set; }

		#region Construct/Destruct
		public XtermTelnet( IntPtr handle ) : base( handle )
		{
			LogToTerminal = true;
		}

		public XtermTelnet( CGRect frameRect ) : base( frameRect )
		{
			LogToTerminal = true;
		}

		public XtermTelnet() : base()
		{
			LogToTerminal = true;
		}

		~XtermTelnet()
		{
			Dispose( false );
		}
		#endregion

		public bool Connect()
		{
			if( telnet != null || terminal == null ) {
				return false;
			}

			isDisconnectedFired = false;
			DisconnectionReason = CompletionCode.SUCCESS;

			SetupTelnet( upper );
			SyntaxColoring.ApplyChanges();
			SetupKeyMap();

			Reconfig( true );

			try {
				telnet = new Telnet( terminal, upper );
				telnet.Connect();
			} catch( Exception ex ) {
				DisconnectionReason = (CompletionCode) ex.HResult;
				telnet = null;
				return false;
			}

			connectionState = ConnectionState.Connecting;

			ShowCursor( true );

			return true;
		}

		internal override Upper CreateUpper()
		{
			Upper nativeObj = new Upper( new Callback.Delegate( OnCallback ) );

			return nativeObj;
		}

		public void Disconnect()
		{
			if( telnet != null ) {
				telnet.Disconnect();
				return;
			}

			if( isDisconnectedFired ) {
				return;
			}

			PlatformBeginInvoke( () =>
			{
				isDisconnectedFired = true;
				Disconnected?.Invoke( this, EventArgs.Empty );
			} );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				telnet?.Disconnect();
			}

			base.Dispose( disposing );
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
				case Callback.Method.NEW_RECORD_DATA:
					OnNewRecordData();
					break;
				case Callback.Method.SEQUENCE_COMPLETE:
					OnSequenceComplete( ( (CallbackSequenceComplete) args ).Result );
					break;
				case Callback.Method.ICON_NAME:
					OnIconNameChange( ( (CallbackIconName) args ).Text );
					break;
				case Callback.Method.WINDOW_TITLE:
					OnWindowTitleChange( ( (CallbackWindowTitle) args ).Text );
					break;
				case Callback.Method.SELECTION_DATA:
				{
					if( args is CallbackSelectionData param ) {
						OnSelectionData( Encoding.UTF8.GetString( param.Data ) );
					}
					break;
				}
				case Callback.Method.GET_CLIPBOARD:
				{
					if( args is CallbackGetClipboard param ) {
						param.Response = PlatformGetClipboard( param.Index );
					}
					break;
				}
				case Callback.Method.INTERACTIVE:
				{
					if( args is CallbackInteractive param ) {
						Interactive?.Invoke( this, param.Interactive );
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
			if( disposed ) {
				return;
			}

			connectionState = ConnectionState.Connected;

			Connected?.Invoke( this, EventArgs.Empty );
		}

		private void OnDisconnected()
		{
			telnet = null;

			connectionState = ConnectionState.Disconnected;

			ShowCursor( false );

			if( Disconnected != null && !isDisconnectedFired ) {
				isDisconnectedFired = true;
				Disconnected( this, EventArgs.Empty );
			}
		}

		private void SetupTelnet( Upper upper )
		{
			// Clearing first stops settings from an earlier session from carrying over.
			upper.Clear();

			upper.SetString( CommonProperty.USER, User );
			upper.SetString( CommonProperty.HOST_NAME, Host );
			upper.SetValue( CommonProperty.PORT, Port );
			upper.SetString( CommonProperty.PASSWORD, Password );
			upper.SetString( 37, PasswordPrompt );
			upper.SetString( 38, UserPrompt );
			upper.SetString( 39, TerminalType );
			upper.SetValue( 64, Anonymous );
			upper.SetValue( 25, KeepAlive );
			upper.SetValue( CommonProperty.PROXY_TYPE, (long) ProxyType );
			upper.SetString( CommonProperty.PROXY_HOST, ProxyHost );
			upper.SetValue( CommonProperty.PROXY_PORT, ProxyPort );
			upper.SetString( CommonProperty.PROXY_USER, ProxyUser );
			upper.SetString( CommonProperty.PROXY_PASSWORD, ProxyPassword );
			upper.SetValue( CommonProperty.PROXY_RESOLVE_HINT, (long) ProxyResolveHint );
			upper.SetString( CommonProperty.PROXY_CONNECT_COMMAND, ProxyConnectCommand );
			upper.IsAuthOnTerminal = InteractiveAuthOnTerminal;
			upper.IsLogToTerminal = LogToTerminal;
			upper.VerboseLevel = VerboseLevel;

			SetupXterm( upper );
		}
	}
}
