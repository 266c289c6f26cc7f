/*
 * Connects the terminal view to a serial line. Construction sets default line parameters, which
 * callers may change before `Connect`. `Connect` copies the line name and framing settings into
 * `upper`, builds a `SerialClient` over `terminal` and `upper`, and starts it. Native callbacks
 * through `OnCallback` update state, decode selection data and answer clipboard requests. The
 * cursor is shown on CONNECTED and hidden on DISCONNECTED, and Disconnected is raised once per
 * session.
 */
using System;
using System.Text;

using CoreGraphics;
using Foundation;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
	public class XtermSerial : XtermStandard
	{
		/// <summary>
		/// Non-null from `Connect` until the DISCONNECTED callback. While it is set, a second
		/// `Connect` is refused.
		/// </summary>
		private SerialClient serial;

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

		#region Construct/Destruct
		private void SerialInit()
		{
			SerialCommonInit();
			// Set after the serial defaults. `SetupSerial` copies it into `upper`.
			LogToTerminal = true;
		}

		public XtermSerial( IntPtr handle ) : base( handle )
		{
			SerialInit();
		}

		public XtermSerial( CGRect frameRect ) : base( frameRect )
		{
			SerialInit();
		}

		public XtermSerial() : base()
		{
			SerialInit();
		}

		~XtermSerial()
		{
			Dispose( false );
		}
		#endregion

		public bool Connect()
		{
			// Returns false while a session is already running.
			if( serial != null ) {
				return false;
			}

			isDisconnectedFired = false;
			DisconnectionReason = CompletionCode.SUCCESS;

			SetupSerial( upper );

			// Created after `SetupSerial`, so it starts from the settings just written. Exceptions
			// here are not caught.
			serial = new SerialClient( terminal, upper );
			SyntaxColoring.ApplyChanges();
			SetupKeyMap();

			Reconfig( true );

			try {
				serial.Connect();
			} catch( Exception ex ) {
				// The exception's HResult becomes `DisconnectionReason`, and `serial` is cleared
				// so a later `Connect` can retry.
				DisconnectionReason = (CompletionCode) ex.HResult;
				serial = null;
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
		/// When a session exists, it is asked to stop, and the event follows from the DISCONNECTED
		/// callback. Otherwise Disconnected is raised once, asynchronously, unless it was already
		/// reported.
		/// </summary>
		public void Disconnect()
		{
			if( serial != null ) {
				serial.Disconnect();
				return;
			}

			if( isDisconnectedFired ) {
				return;
			}

			// The XtermSerial instance wasn't connected
			PlatformBeginInvoke( () =>
			{
				isDisconnectedFired = true;
				Disconnected?.Invoke( this, EventArgs.Empty );
			} );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				// Only the disposing path disconnects a live line.
				serial?.Disconnect();
			}

			base.Dispose( disposing );
		}

		private void OnCallback( Callback args )
		{
			switch( args.MethodId ) {
				case Callback.Method.RESULT:
					// Stores the completion code that explains a later disconnect.
					DisconnectionReason = ( (CallbackResult) args ).Result;
					break;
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
				case Callback.Method.NEW_RECORD_DATA:
					OnNewRecordData();
					break;
				case Callback.Method.SHOW_CURSOR:
					// Cursor messages are honoured only while Connecting. After that,
					// `OnConnected` has already shown the cursor.
					if( connectionState == ConnectionState.Connecting ) {
						ShowCursor( ( (CallbackShowCursor) args ).IsEnabled );
					}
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
				case Callback.Method.SELECTION_DATA:
				{
					if( args is CallbackSelectionData param ) {
						// Selection bytes are decoded as UTF-8 before they are passed on.
						string text = Encoding.UTF8.GetString( param.Data );
						OnSelectionData( text );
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
			ShowCursor( true );

			connectionState = ConnectionState.Connected;

			Connected?.Invoke( this, EventArgs.Empty );
		}

		private void OnDisconnected()
		{
			// Clearing the client lets `Connect` start a new session.
			serial = null;

			connectionState = ConnectionState.Disconnected;

			// The cursor is hidden before Disconnected is raised, so handlers see the final view
			// state.
			ShowCursor( false );

			if( Disconnected != null && !isDisconnectedFired ) {
				isDisconnectedFired = true;
				Disconnected( this, EventArgs.Empty );
			}
		}

		private void SerialCommonInit()
		{
			// Set serial defaults
			BaudRate = 19200;
			// These defaults are read by `SetupSerial` at each `Connect`.
			DataBitCount = 8;
			StopBitCount = 0;
			Parity = SerialParity.None;
			FlowControl = SerialFlowControl.None;
		}

		private void SetupPlatformSpecific( Upper upper )
		{
			// No platform specific behavior
		}

		private void SetupSerial( Upper upper )
		{
			// Clearing first stops settings from an earlier session from carrying over.
			upper.Clear();

			upper.SetString( CommonProperty.SERIAL_PORT_NAME, SerialLine );
			upper.IsLogToTerminal = LogToTerminal;
			// Enum settings are passed as their numeric values converted to long.
			upper.SetValue( CommonProperty.SERIAL_DATA_BITS, DataBitCount );
			upper.SetValue( CommonProperty.SERIAL_FLOW_CONTROL, (long) FlowControl );
			upper.SetValue( CommonProperty.SERIAL_PARITY, (long) Parity );
			upper.SetValue( CommonProperty.SERIAL_BAUD_RATE, BaudRate );
			upper.SetValue( CommonProperty.SERIAL_STOP_BITS, StopBitCount );
			upper.VerboseLevel = VerboseLevel;

			SetupXterm( upper );
			SetupPlatformSpecific( upper );
		}
	}
}
