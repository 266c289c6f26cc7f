/*
 * Fetches one file or directory from the remote clipboard into a local root directory and serves
 * it to local readers through file coordination. Setup creates a placeholder and registers the
 * object as a file presenter. When a reader claims the item, RelinquishPresentedItemToReader
 * starts the transfer and blocks until the wait handle is set. The transfer sends a size request
 * if the size is unknown, then range requests of at most 64 KiB. Each response is written at the
 * current offset and triggers the next request. A table indexed by the current state and an event
 * picks the step to run, so events that arrive at the wrong time fall through to DoNothing.
 */
using System;
using System.IO;
using System.Threading;
using CoreFoundation;
using Foundation;

namespace Daldevel.Rdp.Native;

internal class PasteboardFileContentsRequest : NSFilePresenter
{
	internal delegate uint DoSendFileContentsRequest(CLIPRDR_FILE_CONTENTS_REQUEST fileContentsRequest);
	
	internal DoSendFileContentsRequest Request { get; set; }

	private const uint CHUNK_SIZE = 65536;
	protected const string Tag = "Daldevel.Rdp.Cliprdr";
	/// <summary>
	/// Rows are State values and columns are Events. For example, Started (row 2) with Finish
	/// (column 3) runs Finish. The Cancelled, Finished and Error rows do nothing, so those states
	/// are final.
	/// </summary>
	private Action[,] stateMachine;
	/// <summary>
	/// Shared by all instances; Interlocked.Increment in the constructor gives each request its own
	/// id, starting at 1.
	/// </summary>
	private static int _StreamId = 0;
	
	internal int StreamId { get; }

	private readonly string fileName;
	private readonly int listIndex;
	private readonly NSDate modificationDate;
	private readonly NSUrl pasteboardFilePath;
	private readonly bool directory;
	private readonly string rootDirectory;
	
	private bool addedToFileCoordinator;

	private ulong fileBytesReceived;
	/// <summary>
	/// Null until a size response arrives; once it has a value, the next response is treated as
	/// file data.
	/// </summary>
	private ulong? fileSize;
	
	private readonly NSOperationQueue operationQueue;
	
	private State state;
	
	private ManualResetEventSlim? waitHandle;

	public override NSOperationQueue PresentedItemOperationQueue
	{
		get
		{
			return operationQueue;
		}
	}

	public override NSUrl PresentedItemUrl
	{
		get
		{
			return pasteboardFilePath;
		}
	}

	public bool Running
	{
		get
		{
			return state == State.Started;
		}
	}

	public PasteboardFileContentsRequest(NSOperationQueue operationQueue, string rootDirectory, int listIndex, string fileName, NSDate modificationDate, ulong? fileSize, bool directory = false) : base()
	{
		stateMachine = new Action[6, 5] {
            { Initialize, DoNothing, DoNothing, DoNothing, Error },
            { DoNothing,  Start, DoNothing, DoNothing, Error },
            { DoNothing, DoNothing, Cancel, Finish, Error },
            { DoNothing, DoNothing, DoNothing, DoNothing, DoNothing },
            { DoNothing, DoNothing, DoNothing, DoNothing, DoNothing },
            { DoNothing, DoNothing, DoNothing, DoNothing, DoNothing }
        };
		
		this.operationQueue = operationQueue;
		this.rootDirectory = rootDirectory;
		this.listIndex = listIndex;
		this.fileName = fileName;
		this.fileSize = fileSize;
		this.modificationDate = modificationDate;
		this.directory = directory;
		// Backslash separators in the remote name are turned into slashes before the name is
		// resolved against the root directory URL.
		this.pasteboardFilePath = NSUrl.CreateFileUrl(this.fileName.Replace('\\', '/'), this.directory, NSUrl.CreateFileUrl(this.rootDirectory, true, null));
		StreamId = Interlocked.Increment(ref _StreamId);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing) {
			RemovePresenter();
			// Cancel only has an effect from Started. There it sets the wait handle, so a reader
			// blocked in RelinquishPresentedItemToReader is released.
			TransitionToState(Events.Cancel);
			waitHandle?.Dispose();
			pasteboardFilePath?.Dispose();
			modificationDate?.Dispose();
		}
		
		base.Dispose(disposing);
	}
	
	internal void Setup()
	{
		TransitionToState(Events.Initialize);
	}

	internal ChannelError OnFileContentsResponse(CLIPRDR_FILE_CONTENTS_RESPONSE fileContentsResponse)
	{
		// Responses that arrive outside Started, including late ones after an error or cancel, are
		// ignored.
		if (state != State.Started) {
			return ChannelError.Ok;
		}
		
		if (fileContentsResponse.common.msgFlags == (ushort)CliprdrMessageFlags.CB_RESPONSE_FAIL) {
			TransitionToState(Events.Error);
			return ChannelError.Ok;
		}

		// The first response after a size request carries the size as an 8-byte integer.
		if (!fileSize.HasValue) {
			fileSize = (ulong)System.Runtime.InteropServices.Marshal.ReadInt64(fileContentsResponse.requestedData);
		}
		else {
			// The code treats dataLen as four bytes longer than the payload; for example, a
			// dataLen of 65540 writes 65536 bytes.
			var dataLength = fileContentsResponse.common.dataLen - System.Runtime.InteropServices.Marshal.SizeOf<UInt32>();

			using var handle = NSFileHandle.OpenWriteUrl(PresentedItemUrl, out var error);
			
			if (error != null) {
				NativeRdp.WLog_WARN(Tag, $"Failed to get a write handle for ${PresentedItemUrl} ({error})");
				TransitionToState(Events.Error);
				return ChannelError.Ok;
			}
			
			// Seeking to the count already received places each chunk right after the previous
			// one.
			handle.Seek(fileBytesReceived, out error);

			if (error != null) {
				NativeRdp.WLog_WARN(Tag, $"Failed to seek handle ({error})");
				TransitionToState(Events.Error);
				return ChannelError.Ok;
			}

			// Wraps the native buffer without copying it, and passes false so NSData does not free
			// it.
			using var data = NSData.FromBytesNoCopy(fileContentsResponse.requestedData, (UIntPtr)dataLength, false);
			
			handle.Write(data, out error);

			if (error != null) {
				NativeRdp.WLog_WARN(Tag, $"Failed to write to handle ({error})");	
				TransitionToState(Events.Error);
				return ChannelError.Ok;
			}
			
			fileBytesReceived += (ulong)dataLength;

			// A failed flush is only logged; the transfer carries on.
			if (!handle.Synchronize(out error) || error != null) {
				NativeRdp.WLog_WARN(Tag, $"Failed to synchronize handle ({error?.ToString() ?? "no error"})");	
			}
		}

		if (fileSize.HasValue) {
			// For example, a 150000-byte file arrives as 65536, 65536 and 18928 bytes, and the
			// handle is set after the third. A size response of 0 reaches this branch at once.
			if (fileSize.Value - fileBytesReceived == 0) {
				waitHandle?.Set();
				return ChannelError.Ok;
			}

			// Each response requests the next chunk, so the transfer moves forward one response at
			// a time.
			if (SendFileChunkRequest() != 0) {
				TransitionToState(Events.Error);
				return ChannelError.Ok;
			}
		}
		
		return ChannelError.Ok;
	}

	public override void RelinquishPresentedItemToReader(NSFilePresenterReacquirer readerAction)
	{
		// Start only fires from Initialized. The reader then waits for completion, error or
		// cancel, and Finish runs after the reader's action completes.
		TransitionToState(Events.Start);
		waitHandle.Wait();
		readerAction(() => {
			TransitionToState(Events.Finish);
		});
	}
	
	private void AddPresenter() {
		if (!addedToFileCoordinator) {
			NSFileCoordinator.AddFilePresenter(this);
			addedToFileCoordinator = true;
		}
	}

	private void RemovePresenter() {
		if (addedToFileCoordinator) {
			NSFileCoordinator.RemoveFilePresenter(this);
			addedToFileCoordinator = false;
		}
	}
	
	private void DoNothing()
	{

	}
	
	private void Initialize() {
		// A second Setup call does nothing here.
		if (state != State.Created) {
			return;
		}

		try {
			var path = Path.Combine(rootDirectory, fileName.Replace('\\', '/'));

			// Rejects remote names that would land outside the root directory.
			if (!IsInsideDirectory(rootDirectory, path)) {
				NativeRdp.WLog_WARN(Tag, $"File name {fileName} resolves outside of the destination directory");
				TransitionToState(Events.Error);
				return;
			}

			if (directory) {
				Directory.CreateDirectory(path);
			}
			else {
				// CreateNew throws if the file already exists; the catch block then moves the
				// request to Error. A known size pre-sizes the file.
				using var handle = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
				if (fileSize.HasValue) {
					handle.SetLength((long)fileSize.Value);	
				}
				else {
					NativeRdp.WLog_DBG(Tag, "File doesn't have a known length yet, creating a zero-byte temporary file");
				}
			}

			if (modificationDate != null) {
				using var fileAttributesDictionary = NSDictionary.FromObjectAndKey(modificationDate, NSFileManager.ModificationDate);
				if (!NSFileManager.DefaultManager.SetAttributes(fileAttributesDictionary, path, out var error)) {
					NativeRdp.WLog_DBG(Tag, $"Failed to set file modification date {error}");
				}
			}
		}
		catch (Exception ex) {
			NativeRdp.WLog_DBG(Tag, $"Failed to create temporary file {ex}");
			TransitionToState(Events.Error);
			return;
		}
		
		// The wait handle and the presenter registration are set up only after the placeholder
		// exists.
		waitHandle = new ManualResetEventSlim(false);
		AddPresenter();
		state = State.Initialized;
	}
	
	/// <summary>
	/// Compares the path relative to the base. For example, root /tmp/x with name "../a" gives
	/// "../a" and is rejected, as are the root itself, its parent and rooted results. An empty base
	/// resolves against the current directory.
	/// </summary>
	private static bool IsInsideDirectory(string baseDirectory, string path)
	{
		var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
		var fullPath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? Path.Combine(".", path) : path);
		var relative = Path.GetRelativePath(fullBase, fullPath);
		return relative != "." &&
		       relative != ".." &&
		       !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) &&
		       !Path.IsPathRooted(relative);
	}

	private void Start() {
		// Sets the state first, so responses to the request sent next are accepted.
		state = State.Started;
		var result = fileSize.HasValue ? SendFileChunkRequest() : SendFileSizeRequest();
		if (result != 0) {
			TransitionToState(Events.Error);
		}
	}

	private void Cancel()
	{
		state = State.Cancelled;
		waitHandle?.Set();
	}
	
	private void Finish()
	{
		state = State.Finished;
	}

	private void Error()
	{
		state = State.Error;
		waitHandle?.Set();
	}

	private void TransitionToState(Events ev)
	{
		stateMachine[(int)state, (int)ev]();
	}
	
	private uint SendRequest(CLIPRDR_FILE_CONTENTS_REQUEST request) {
		// Every request gets the same header, stream id and list index; the Request delegate sends
		// it.
		request.common.msgType = (short)CliprdrMessageType.CB_FILECONTENTS_REQUEST;
		request.common.msgFlags = 0;
		request.streamId = (UInt32)StreamId;
		request.listIndex = (UInt32)listIndex;
		return Request(request);
	}

	private uint SendFileSizeRequest() {
		var request = new CLIPRDR_FILE_CONTENTS_REQUEST {
			dwFlags = (UInt32)CliprdrFileContentsFlags.FILECONTENTS_SIZE,
			cbRequested = (UInt32)System.Runtime.InteropServices.Marshal.SizeOf<Int64>()
		};
		return SendRequest(request);
	}
    
	private uint SendFileChunkRequest() {
		var request = new CLIPRDR_FILE_CONTENTS_REQUEST {
			dwFlags = (UInt32)CliprdrFileContentsFlags.FILECONTENTS_RANGE,
			cbRequested = (UInt32)Math.Min(fileSize.Value - fileBytesReceived, CHUNK_SIZE),
			nPositionHigh = Utilities.HighDWORD(fileBytesReceived),
			nPositionLow = Utilities.LowDWORD(fileBytesReceived)
		};
		return SendRequest(request);
	}

	/// <summary>
	/// Values are column indices into stateMachine, which has five columns.
	/// </summary>
	private enum Events
	{
		Initialize = 0,
		Start = 1,
		Cancel = 2,
		Finish = 3,
		Error = 4
	}
	
	/// <summary>
	/// Values are row indices into stateMachine, which has six rows.
	/// </summary>
	private enum State
	{
		Created = 0,
		Initialized = 1,
		Started = 2,
		Cancelled = 3,
		Finished = 4,
		Error = 5
	}
}
