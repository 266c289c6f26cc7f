using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core;

// Common code for all transfers that can pause and resume.
internal class TransferResumable : Transfer
{
    // Source items can be directories and provide a source name index. The first item always exists.
    public readonly List<Item> sourceItems = [];

    // destPath can be local or remote and directory or file.
    public readonly string destPath;

    public bool isDownloadToFile;
    public bool isResuming;
    public bool isPreserveTime;
    public bool isOverwrite;
    public bool isDetectingConflict;
    public bool isSkip;

    public long progress;
    public long size;

    // Pause support. Volatile is sufficient for reading and writing bools.
    public volatile bool isPaused;

    // Share code between variants.
    public TransferResumable(string[] source, bool isSourceRemote, string destinationDir, bool isDestinationRemote,
        TransferMode mode)
    {
        AddSourceItems(source, isSourceRemote, sourceItems);

        destPath = destinationDir.DuplicateDirectoryPath(isDestinationRemote);

        if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
        {
            isDetectingConflict = true;
        }
        else if (mode == TransferMode.TRANSFER_MODE_OVERWRITE)
        {
            isOverwrite = true;
        }
    }

    // Download session.
    public TransferResumable(string[] source, string destPath)
    {
        AddSourceItems(source, true, sourceItems);
        this.destPath = destPath.RemoveSlashTerminator(false, out _);
        isDownloadToFile = true;
    }

    // Single remote destination without a source path.
    public TransferResumable(string destPath)
    {
        AddSourceItems([""], false, sourceItems);
        this.destPath = destPath.RemoveSlashTerminator(true, out _);
    }

    // Rename, old and new names are siblings in a common directory.
    public TransferResumable(string oldPath, string newName)
    {
        AddSourceItems([oldPath], true, sourceItems);
        this.destPath = oldPath.RemoveSlashTerminator(true, out sourceItems[0].isDirectory)
            .RemoveLastPathComponent(true) + "/" + newName;
    }

    // Figure out the destination path for this transfer item.
    public string DestinationPath(Item item, bool isRemote)
    {
        if (isDownloadToFile)
        {
            return destPath;
        }

        var dirChar = item.isRemote ? '/' : Path.DirectorySeparatorChar;

        if (isRemote == item.isRemote || dirChar == '/')
        {
            return destPath + item.path.Substring(item.nameIndex, item.path.Length - item.nameIndex);
        }

        if (isRemote)
        {
            return destPath + item.path.Substring(item.nameIndex, item.path.Length - item.nameIndex)
                .Replace(dirChar, '/');
        }

        return destPath + item.path.Substring(item.nameIndex, item.path.Length - item.nameIndex)
            .Replace('/', dirChar);
    }

    // Calculate the total size. We will show it in progress reports.
    public void Evaluate()
    {
        if (isResuming)
        {
            return; // Client already called Resume()
        }

        for (var index = 0; index < sourceItems.Count; index++)
        {
            var source = sourceItems[index];
            var fileType = Helper.FileItemType(source.path);

            if (fileType == FileType.FILE)
            {
                var info = new FileInfo(source.path);
                source.modify = info.LastWriteTime;
                source.size = info.Length;
                size += source.size;
            }
            else if (fileType == FileType.DIR)
            {
                source.isDirectory = true;

                foreach (var entry in Directory.GetFileSystemEntries(source.path))
                {
                    var name = Path.GetFileName(entry);
                    var item = new Item();
                    item.nameIndex = source.nameIndex;
                    item.path = Path.Combine(source.path, name);
                    sourceItems.Add(item);
                }
            }
        }
    }

    // destPath is a local file. Return true if a file already exists there, and we should not overwrite it.
    public async Task<bool> LocalFileExist(Item item, string destPath, Upper upper)
    {
        if (Helper.FileItemType(destPath) == FileType.FILE)
        {
            if (isSkip || (isResuming && item.result != CompletionCode.SUCCESS))
            {
                item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                return true; // skip it
            }

            switch (await upper.FileExistsAsync(destPath))
            {
                case FileExistsResponse.FILE_EXISTS_SKIP_ALL:
                    isSkip = true;
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    return true; // skip it

                case FileExistsResponse.FILE_EXISTS_SKIP:
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    return true; // skip it

                case FileExistsResponse.FILE_EXISTS_ABORT:
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    result = CompletionCode.FAIL_ABORTED;
                    return true; // abort the sequence

                case FileExistsResponse.FILE_EXISTS_OVERWRITE_ALL:
                    isOverwrite = true;
                    return false; // upload and overwrite

                case FileExistsResponse.FILE_EXISTS_OVERWRITE:
                    return false; // upload and overwrite

                default:
                    item.result = CompletionCode.FAIL_ABORTED;
                    result = CompletionCode.FAIL_INVALID_ARG; // client error
                    return true; // abort the sequence
            }
        }

        return false;
    }

    // Wait if session is paused.
    public async Task WaitUnpauseAsync(CancellationToken cancel)
    {
        while (isPaused)
        {
            await Task.Delay(500, cancel);
        }
    }

    // After asking overwrite yes/no/all, call this to reset all the transferred bits and change result to OK.
    public void Resume(bool isOverwrite, string[]? overwritePaths = null)
    {
        foreach (var item in sourceItems)
        {
            item.isCompleted = false;
        }

        if (isOverwrite)
        {
            foreach (var item in sourceItems)
            {
                item.result = CompletionCode.SUCCESS;
            }
        }
        else
        {
            if (overwritePaths != null)
            {
                foreach (var item in sourceItems)
                {
                    if (overwritePaths.Contains(item.path))
                    {
                        item.result = CompletionCode.SUCCESS;
                    }
                }
            }

            size = 0;

            foreach (var item in sourceItems)
            {
                if (item.result == CompletionCode.SUCCESS)
                {
                    size += item.size;
                }
            }
        }

        result = CompletionCode.SUCCESS;
        isDetectingConflict = false;
        isResuming = true;
        this.isOverwrite = true;
    }

    // All done only if items have SUCCESS, FAIL or ABORTED results.
    public void Terminate()
    {
        if (sourceItems.Count == 0)
        {
            return;
        }

        if (sourceItems.Count == 1)
        {
            var item = sourceItems[0];

            if (item.result != CompletionCode.SUCCESS)
            {
                if (result == CompletionCode.SUCCESS)
                {
                    result = item.result;
                }
            }
            else if (!item.isCompleted)
            {
                item.result = CompletionCode.FAIL_ABORTED;

                if (result == CompletionCode.SUCCESS)
                {
                    result = CompletionCode.FAIL_ABORTED;
                }
            }
        }
        else
        {
            foreach (var item in sourceItems)
            {
                if (item.result != CompletionCode.SUCCESS)
                {
                    if (result == CompletionCode.SUCCESS)
                    {
                        result = CompletionCode.FTP_FAIL_SOME_FILE_NOT_TRANSFERED;
                    }
                }
                else if (!item.isCompleted)
                {
                    item.result = CompletionCode.FAIL_ABORTED;

                    if (result == CompletionCode.SUCCESS)
                    {
                        result = CompletionCode.FTP_FAIL_SOME_FILE_NOT_TRANSFERED;
                    }
                }
            }
        }
    }
}
