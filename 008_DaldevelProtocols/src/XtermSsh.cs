/*
 * Runs an SSH session inside the terminal view: a shell, or the command given, on a pseudo-terminal, with the
 * port forwards, agent and X11 forwarding and the monitoring channel asked for. Connect writes the settings into
 * the shared `upper` settings object, then builds an `SshClient` over `terminal` and `upper` and starts it. Native
 * notifications come back through the delegate made in `CreateUpper` and are routed by `OnCallback` to the base
 * view's handlers and to this view's events. `connectionState` goes from Disconnected to Connecting in `Connect`,
 * to Connected on the CONNECTED callback, and back to Disconnected on the DISCONNECTED callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using CoreGraphics;
using Foundation;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
	public class XtermSsh : XtermStandard
	{
		/// <summary>
		/// Non-null from a successful start until the DISCONNECTED callback.
		/// </summary>
		private SshClient ssh;

		private ConnectionState connectionState = ConnectionState.Disconnected;

		public ConnectionState State
		{
			get { return connectionState; }
		}

		private bool isDisconnectedFired = false;

		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event InteractiveHandler Interactive;
		public event SshServerAuthenticationHandler SshServerAuthentication;
		public event EventHandler MonitoringUpdated;

		public string Host { get; set; }
		public int Port { get; set; } = 22;
		public string User { get; set; }
		public SecretString Password { get; set; }
		public string SshKeyPath { get; set; }
		public SecretString SshKeyPassword { get; set; }
		public bool UseAgent { get; set; }
		public int Timeout { get; set; } = 300;

		/// <summary>
		/// Run instead of a shell.
		/// </summary>
		public string Command { get; set; }

		/// <summary>
		/// Sent as LANG (e.g. "fr-FR" gives fr_FR.UTF-8), unless Env holds LANG.
		/// </summary>
		public string Language { get; set; } = CultureInfo.CurrentCulture.Name;

		public bool AgentForwarding { get; set; }
		public bool X11Forwarding { get; set; }
		public string X11Display { get; set; }
		public string XAuthorityPath { get; set; }

		/// <summary>
		/// Local ("host:port" listened on here, "host:port" reached from the server), dynamic (SOCKS4/5, "host:port"
		/// listened on here) and remote ("host:port" listened on by the server, "host:port" reached from here) forwards.
		/// </summary>
		public List<(string Local, string Remote)> LocalForwards { get; } = new List<(string, string)>();
		public List<string> DynamicForwards { get; } = new List<string>();
		public List<(string Remote, string Local)> RemoteForwards { get; } = new List<(string, string)>();

		public bool IsMonitoring { get; set; }
		public float CpuLoad { get; private set; }
		public float MemLoad { get; private set; }
		public float SwapLoad { get; private set; }

		#region Construct/Destruct
		public XtermSsh( IntPtr handle ) : base( handle )
		{
			LogToTerminal = true;
		}

		public XtermSsh( CGRect frameRect ) : base( frameRect )
		{
			LogToTerminal = true;
		}

		public XtermSsh() : base()
		{
			LogToTerminal = true;
		}

		~XtermSsh()
		{
			Dispose( false );
		}
		#endregion

		public bool Connect()
		{
			if( ssh != null || terminal == null ) {
				return false;
			}

			isDisconnectedFired = false;
			DisconnectionReason = CompletionCode.SUCCESS;

			SetupSsh( upper );
			SyntaxColoring.ApplyChanges();
			SetupKeyMap();

			Reconfig( true );

			try {
				ssh = new SshClient( terminal, upper );
				ssh.Connect( null );
			} catch( Exception ex ) {
				DisconnectionReason = (CompletionCode) ex.HResult;
				ssh = null;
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
			if( ssh != null ) {
				ssh.Disconnect();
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
				ssh?.Disconnect();
			}

			base.Dispose( disposing );
		}

		public void SendBreak()
		{
			ssh?.SendBreak();
		}

		/// <summary>
		/// The signal, as numbered in Core.Signal, goes to the session's process.
		/// </summary>
		public void SendSignal( int signal )
		{
			ssh?.SendSignal( signal );
		}

		private string MakeEnvString()
		{
			if( Env == null || Env.Count == 0 ) {
				return null;
			}

			// One "name\tvalue" a line; an empty value sends the variable of this machine.
			var env = new StringBuilder();
			foreach( var pair in Env ) {
				if( string.IsNullOrEmpty( pair.Key ) ) {
					continue;
				}
				env.Append( pair.Key ).Append( '\t' ).Append( string.IsNullOrEmpty( pair.Value ) ? "\r" : pair.Value ).Append( '\n' );
			}
			return env.ToString();
		}

		private string MakeTunnelString()
		{
			var tunnels = new StringBuilder();
			foreach( var (local, remote) in LocalForwards ) {
				tunnels.Append( $"F{local}\t{remote}\n" );
			}
			foreach( var local in DynamicForwards ) {
				tunnels.Append( $"D{local}\t:0\n" );
			}
			foreach( var (remote, local) in RemoteForwards ) {
				tunnels.Append( $"R{local}\t{remote}\n" );
			}
			return tunnels.Length == 0 ? null : tunnels.ToString();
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
				case Callback.Method.SSH_SERVER_AUTHENTICATION:
				{
					if( args is CallbackSshServerAuthentication param ) {
						// Without a handler the key is accepted this one time, as SftpClient does.
						param.Response = SshServerAuthentication?.Invoke( this, param.Code, param.FingerPrint )
							?? SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME;
					}
					break;
				}
				case Callback.Method.SSH_MONITORING:
				{
					if( args is CallbackSshMonitoring param ) {
						CpuLoad = param.CpuLoad;
						MemLoad = param.MemLoad;
						SwapLoad = param.SwapLoad;
						MonitoringUpdated?.Invoke( this, EventArgs.Empty );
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
			ssh = null;

			connectionState = ConnectionState.Disconnected;

			ShowCursor( false );

			if( Disconnected != null && !isDisconnectedFired ) {
				isDisconnectedFired = true;
				Disconnected( this, EventArgs.Empty );
			}
		}

		private void SetupSsh( Upper upper )
		{
			// Clearing first stops settings from an earlier session from carrying over.
			upper.Clear();

			upper.SetSshAlgorithms( new SshAlgorithms() );
			upper.SetString( CommonProperty.USER, User );
			upper.SetString( CommonProperty.HOST_NAME, Host );
			upper.SetString( CommonProperty.HOST_ADDRESS, Host );
			upper.SetValue( CommonProperty.PORT, Port );
			upper.SetString( CommonProperty.PASSWORD, Password );
			upper.SetString( CommonProperty.SSH_KEY_FILE_PATH, SshKeyPath );
			upper.SetString( CommonProperty.SSH_KEY_FILE_PASSWORD, SshKeyPassword );
			upper.SetValue( CommonProperty.USE_AGENT, UseAgent );
			upper.SetValue( CommonProperty.TIMEOUT, Timeout );
			upper.SetString( 25, MakeTunnelString() );
			upper.SetValue( 21, AgentForwarding );
			upper.SetValue( 27, X11Forwarding );
			upper.SetString( 36, X11Display );
			upper.SetString( 35, XAuthorityPath );
			upper.SetString( CommonProperty.SERVER_COMMAND, Command );
			upper.SetString( CommonProperty.ENVIRONMENT, MakeEnvString() );
			upper.SetString( 67, string.IsNullOrEmpty( Language ) ? null : Language );
			upper.SetValue( 58, IsMonitoring );
			upper.IsAuthOnTerminal = InteractiveAuthOnTerminal;
			upper.IsLogToTerminal = LogToTerminal;
			upper.VerboseLevel = VerboseLevel;

			SetupXterm( upper );
		}
	}
}
