using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;

namespace Daldevel.Rdp.Native;

/// <summary>
/// The files of one server file list: a temporary folder that receives them and one request per file.
/// </summary>
internal class PasteboardFileRequestContainer : IDisposable
{
	private readonly List<PasteboardFileContentsRequest> requests = new List<PasteboardFileContentsRequest>();

	internal string RootDirectory { get; }

	internal NSOperationQueue OperationQueue { get; } = new NSOperationQueue();

	internal IEnumerable<PasteboardFileContentsRequest> Requests => requests;

	internal PasteboardFileRequestContainer()
	{
		RootDirectory = Path.Combine(Path.GetTempPath(), "Daldevel.Rdp.Cliprdr", Guid.NewGuid().ToString("N"));
	}

	internal void Add(int listIndex, string fileName, NSDate modificationDate, ulong? fileSize, bool directory, PasteboardFileContentsRequest.DoSendFileContentsRequest send)
	{
		requests.Add(new PasteboardFileContentsRequest(OperationQueue, RootDirectory, listIndex, fileName, modificationDate, fileSize, directory) { Request = send });
	}

	internal void Init()
	{
		Directory.CreateDirectory(RootDirectory);

		foreach (var request in requests)
		{
			request.Setup();
		}
	}

	public void Dispose()
	{
		foreach (var request in requests)
		{
			request.Dispose();
		}

		requests.Clear();
		OperationQueue.Dispose();

		try
		{
			if (Directory.Exists(RootDirectory))
			{
				Directory.Delete(RootDirectory, true);
			}
		}
		catch (IOException)
		{
		}
	}
}
