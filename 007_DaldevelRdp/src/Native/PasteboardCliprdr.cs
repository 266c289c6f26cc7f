/*
 * Bridges the macOS general pasteboard and an RDP clipboard channel, converting data both ways
 * between Windows clipboard formats and pasteboard type identifiers. Local pasteboard changes,
 * reported through the monitor, lead to a format list being sent to the server. The server's data
 * requests are answered by reading the pasteboard and running a registered conversion function. A
 * server format list is published either as a lazily rendered pasteboard item or, for file lists,
 * fetched at once on a background task and written as a file list. Server data requests block on a
 * shared event that the format data response handler sets, and the reply is held in a shared
 * buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using AppKit;
using Foundation;
using MobileCoreServices;

namespace Daldevel.Rdp.Native
{
	internal class PasteboardCliprdr : Cliprdr
	{
		/// <summary>
		/// Builds and parses the Windows "HTML Format" clipboard payload, whose text header gives
		/// byte offsets of the full HTML and of the copied fragment within the whole payload.
		/// </summary>
		private class CfHtmlFormat
		{
			private const string TAG_VERSION = "Version:";
			private const string TAG_START_HTML = "StartHtml:";
			private const string TAG_END_HTML = "EndHtml:";
			private const string TAG_START_FRAGMENT = "StartFragment:";
			private const string TAG_END_FRAGMENT = "EndFragment:";

			private const string HEADER_VERSION = "Version:0.9\r\n";
			private const string HEADER_START_HTML = "StartHTML:-1\r\n";
			private const string HEADER_END_HTML = "EndHTML:-1\r\n";
			private const string HEADER_START_FRAGMENT = "StartFragment:";
			private const string HEADER_END_FRAGMENT = "EndFragment:";

			/// <summary>
			/// Offsets are byte positions from the start of the payload; -1 in the HTML pair means
			/// the payload carries only a fragment with no surrounding context.
			/// </summary>
			private int startHtml;
			private int endHtml;
			private int startFragment;
			private int endFragment;

			/// <summary>
			/// Context exists only when both HTML offsets are set; TryFromBytes rejects the case
			/// where just one of them is -1.
			/// </summary>
			private bool HasContext => startHtml > -1 && endHtml > -1;

			/// <summary>
			/// Without context the fragment bounds are returned instead, so callers slicing
			/// StartHtml..EndHtml always get a validated range.
			/// </summary>
			internal int StartHtml => HasContext ? startHtml : startFragment;

			internal int EndHtml => HasContext ? endHtml : endFragment;

			/// <summary>
			/// Wraps HTML between StartFragment/EndFragment comments and prepends a header with
			/// StartHTML and EndHTML at -1. The header length is measured with ten-digit zero
			/// placeholders that match the D10 width of the real offsets, so offsets computed
			/// before the header is written stay exact. Worked example: the header is 89 UTF-8
			/// bytes and the opening comment 20, so startFragment is 109; for
			/// "&lt;b&gt;hi&lt;/b&gt;" endFragment is 118.
			/// </summary>
			internal static string Create(string html)
			{
				CfHtmlFormat newFormat = new CfHtmlFormat();

				string headerBase = HEADER_VERSION + HEADER_START_HTML + HEADER_END_HTML + "StartFragment:" + "0000000000\r\n" + "EndFragment:" + "0000000000\r\n";

				// Offsets count UTF-8 bytes, not characters, so multi-byte characters in the HTML
				// shift them correctly.
				int byteCount = Encoding.UTF8.GetByteCount(headerBase);

				var builder = new StringBuilder();
				builder.Append("<!--StartFragment-->");

				newFormat.startFragment = Encoding.UTF8.GetByteCount(builder.ToString()) + byteCount;

				builder.Append(html);

				newFormat.endFragment = Encoding.UTF8.GetByteCount(builder.ToString()) + byteCount;

				builder.Append("<!--EndFragment-->");

				var headerStringBuilder = new StringBuilder();
				headerStringBuilder.Append(HEADER_VERSION);
				headerStringBuilder.Append(HEADER_START_HTML);
				headerStringBuilder.Append(HEADER_END_HTML);
				headerStringBuilder.Append("StartFragment:");
				headerStringBuilder.Append($"{newFormat.startFragment.ToString("D10")}\r\n");
				headerStringBuilder.Append("EndFragment:");
				headerStringBuilder.Append($"{newFormat.endFragment.ToString("D10")}\r\n");
				headerStringBuilder.Append(builder);

				return headerStringBuilder.ToString();
			}

			/// <summary>
			/// Decodes the payload as UTF-8, reads the four header offsets and checks them against
			/// the byte length, returning false on any missing tag or inconsistent pair. On success
			/// the offsets are relative to data, and ToHtml uses them to slice the bytes directly.
			/// </summary>
			internal static unsafe bool TryFromBytes(IntPtr data, uint length, out CfHtmlFormat result)
			{
				result = new CfHtmlFormat();

				var byteData = new Span<byte>(data.ToPointer(), (int)length);

				var text = Encoding.UTF8.GetString(byteData).TrimFromZero();

				// The HTML tags are matched ignoring case because the tag constants differ in case
				// from the header that Create writes.
				int messageStart = text.IndexOf(TAG_START_HTML, StringComparison.OrdinalIgnoreCase);
				int messageEnd = text.IndexOf(TAG_END_HTML, StringComparison.OrdinalIgnoreCase);

				if (messageStart < 0 || messageEnd < 0)
					return false;

				// Step past the tag so the number parse starts at the digits.
				messageStart += TAG_START_HTML.Length;
				messageEnd += TAG_END_HTML.Length;

				int startHtml = text.Substring(messageStart).Atoi();
				int endHtml = text.Substring(messageEnd).Atoi();

				// Rejects a half-specified context (one offset -1, the other not), a
				// non-increasing range and an end beyond the buffer; both at -1 passes and means
				// fragment only.
				if (startHtml == -1 && endHtml != -1 || startHtml != -1 && endHtml == -1 || startHtml > -1 && endHtml <= startHtml || endHtml > length)
					return false;

				// The fragment tags are located without the ignore-case option, so they must
				// appear with this exact casing; the header precedes the comment markers, so the
				// first match is the header line.
				int fragmentStart = text.IndexOf(HEADER_START_FRAGMENT);
				int fragmentEnd = text.IndexOf(HEADER_END_FRAGMENT);

				if (fragmentStart < 0 || fragmentEnd < 0)
					return false;

				fragmentStart += HEADER_START_FRAGMENT.Length;
				fragmentEnd += HEADER_END_FRAGMENT.Length;

				int startFragment = text.Substring(fragmentStart).Atoi();
				int endFragment = text.Substring(fragmentEnd).Atoi();

				// The fragment is mandatory: both ends must be non-negative, increasing and inside
				// the buffer, for example 109 and 118 in the 136-byte payload Create makes for
				// "<b>hi</b>".
				if (startFragment < 0 || endFragment < 0 || endFragment <= startFragment || endFragment > length)
					return false;

				// The empty instance assigned at the start only satisfies the out parameter; a
				// populated one is returned only after every check passes.
				result = new CfHtmlFormat { startHtml = startHtml, endHtml = endHtml, startFragment = startFragment, endFragment = endFragment};

				return true;
			}
		}

		/// <summary>
		/// Windows clipboard format names and macOS pasteboard type identifiers that the formatters
		/// convert between; each name is registered with Clipboard to obtain a numeric id.
		/// </summary>
		private const string DIB_FORMAT = "CF_DIB";

		private const string CF_TEXT = "CF_TEXT";

		private const string CF_UNICODETEXT = "CF_UNICODETEXT";

		private const string HTML_FORMAT = "HTML Format";

		private const string RICH_TEXT_FORMAT = "Rich Text Format";

		private const string FileGroupDescriptorW = "FileGroupDescriptorW";

		private const string FileContents = "FileContents";

		private const string public_html = "public.html";

		private const string public_rtf = "public.rtf";

		private const string public_tiff = "public.tiff";

		private const string public_utf8 = "public.utf8-plain-text";

		private const string public_utf16 = "public.utf16-plain-text";

		private const string public_utf16_external = "public.utf16-external-plain-text";

		private const string public_file_url = "public.file-url";

		private const string NSFilenamesPboardType = "NSFilenamesPboardType";

		/// <summary>
		/// When this name is among the pasteboard types, SendFormatList leaves
		/// NSFilenamesPboardType out; OnServerFormatList appends its custom UTI form when the
		/// server's formats map to a file list type.
		/// </summary>
		private const string ServerFileListSentinal = "DEV_SERVERFILELIST";

		/// <summary>
		/// Dynamic UTI that the system derives for the legacy NSFilenamesPboardType tag; server
		/// file lists are written to the pasteboard under this type.
		/// </summary>
		private readonly string dynamicFileList = UTType.CreatePreferredIdentifier((string)UTType.TagClassNSPboardType, "NSFilenamesPboardType", (string)UTType.Data);

		/// <summary>
		/// Set by OnServerFormatDataResponse and waited on, with RenderDataTimeout, by the two
		/// paths that request server data; each path resets it before sending its request.
		/// </summary>
		private readonly ManualResetEventSlim dataReadyEvent = new ManualResetEventSlim();

		/// <summary>
		/// Local format ids of the current pasteboard types, rebuilt by SendFormatList and used by
		/// OnServerFormatDataRequest to choose which source type to read.
		/// </summary>
		private readonly List<uint> clientFormats = new List<uint>();

		private readonly Clipboard clipboard;

		/// <summary>
		/// Last buffer sent to the server, tagged with the source format it came from;
		/// OnServerFileContentsRequest reads file paths from it when it is a file list.
		/// </summary>
		private ClipboardBuffer currentClientClipBuffer = ClipboardBuffer.Empty();

		/// <summary>
		/// Last pasteboard change count seen, compared against each monitor report in
		/// UpdateClipboard.
		/// </summary>
		private uint changeCount;

		/// <summary>
		/// Pending file requests for a server file list currently on the pasteboard; file contents
		/// responses are routed to it by stream id.
		/// </summary>
		private PasteboardFileRequestContainer currentServerFiles;

		private ClipboardFormatters formatters = new ClipboardFormatters();

		/// <summary>
		/// Set when this class writes the pasteboard itself, so the resulting change notification
		/// is not sent back to the server as a new client format list.
		/// </summary>
		private bool ignoreNextUpdate;

		/// <summary>
		/// Data from the latest server format data response, filled by OnServerFormatDataResponse
		/// and consumed and disposed by whichever path was waiting.
		/// </summary>
		private ClipboardBuffer renderData = ClipboardBuffer.Empty();

		/// <summary>
		/// Each entry pairs the server's format id (From) with the local id registered for the same
		/// name (To).
		/// </summary>
		private ClipboardFormatterKey[] serverFormats = Array.Empty<ClipboardFormatterKey>();

		/// <summary>
		/// Item provider for the current server offer; detached and replaced on each server format
		/// list.
		/// </summary>
		private PasteboardItemProvider provider;

		private TimeSpan RenderDataTimeout { get; set; }

		/// <summary>
		/// The setter disposes the previous buffer and turns null into an empty buffer, so readers
		/// never see null and assigning null clears the cache.
		/// </summary>
		private ClipboardBuffer CurrentClientClipBuffer
		{
			get
			{
				return currentClientClipBuffer;
			}
			set
			{
				currentClientClipBuffer?.Dispose();
				currentClientClipBuffer = value ?? ClipboardBuffer.Empty();
			}
		}

		private uint CurrentClientClipFormat { get; set; }

		internal Clipboard Clipboard => clipboard;

		internal ManualResetEventSlim DataReadyEvent => dataReadyEvent;

		internal PasteboardMonitor Monitor => PasteboardMonitor.Instance;

		/// <summary>
		/// Ids below 18 are treated as standard Windows clipboard formats, which travel without a
		/// name and are published on the pasteboard under custom UTIs.
		/// </summary>
		private bool IsCfStandardFormat(uint formatId) => formatId < 18;

		private bool IsCustomUti(string uti) => uti.StartsWith("com.daldevel.rdp.");

		/// <summary>
		/// Takes the text after the last dot, swaps hyphens for underscores and upper-cases it, so
		/// "com.daldevel.rdp.cf-unicodetext" yields "CF_UNICODETEXT"; UtiStringForCfFormat performs
		/// the reverse mapping.
		/// </summary>
		private string CfFormatStringForUti(string uti) => uti[(uti.LastIndexOf('.') + 1)..].Replace('-', '_').ToUpper();

		private string UtiStringForCfFormat(string cfFormat) => UtiString(cfFormat.Replace('_', '-').ToLower());

		private string UtiString(string format) => "com.daldevel.rdp." + format;

		/// <summary>
		/// Registers a conversion function for each direction the settings enable, keyed by the
		/// pair of registered source and target ids; SendFormatList and OnServerFormatList
		/// advertise the targets, and the data paths look the functions up again.
		/// </summary>
		private void RegisterFormatters(CliprdrSettings settings)
		{
			if (settings.SupportPlainText)
			{
				RegisterFormatter(CF_TEXT, public_utf8, ToUtf8);
				RegisterFormatter(public_utf8, CF_TEXT, ToCfText);
			}

			// With Unicode support CF_TEXT can also become UTF-16, and both UTF-8 and external
			// UTF-16 pasteboard text can become CF_UNICODETEXT.
			if (settings.SupportUnicodeText)
			{
				RegisterFormatter(CF_TEXT, public_utf16, ToUtf16);
				RegisterFormatter(CF_UNICODETEXT, public_utf8, ToUtf8);
				RegisterFormatter(CF_UNICODETEXT, public_utf16, ToUtf16);
				RegisterFormatter(public_utf8, CF_UNICODETEXT, ToCfUnicodeText);
				RegisterFormatter(public_utf16_external, CF_UNICODETEXT, ToCfUnicodeText);
			}

			if (settings.SupportRichText)
			{
				RegisterFormatter(public_rtf, RICH_TEXT_FORMAT, ToRichText);
				RegisterFormatter(RICH_TEXT_FORMAT, public_rtf, ToRichText);
			}

			if (settings.SupportHtml)
			{
				RegisterFormatter(HTML_FORMAT, public_html, ToHtml);
				RegisterFormatter(public_html, HTML_FORMAT, ToHtml);
			}

			if (settings.SupportBitmap)
			{
				RegisterFormatter(DIB_FORMAT, public_tiff, ToTiff);
				RegisterFormatter(public_tiff, DIB_FORMAT, ToDib);
			}

			// Both the legacy filename type and its dynamic UTI map to and from
			// FileGroupDescriptorW, so either pasteboard form is recognised.
			if (settings.SupportFileTransfer)
			{
				RegisterFormatter(FileGroupDescriptorW, NSFilenamesPboardType, ToFilenames);
				RegisterFormatter(FileGroupDescriptorW, dynamicFileList, ToFilenames);
				RegisterFormatter(NSFilenamesPboardType, FileGroupDescriptorW, ToFileGroupDescriptor);
				RegisterFormatter(dynamicFileList, FileGroupDescriptorW, ToFileGroupDescriptor);
			}
		}

		/// <summary>
		/// Both names are registered even when the pair is skipped; a conversion is stored only
		/// when both ids are non-zero.
		/// </summary>
		private void RegisterFormatter(string from, string to, ConversionFunction formatter)
		{
			uint fromId = Clipboard.RegisterFormat(from);
			uint toId = Clipboard.RegisterFormat(to);

			if (fromId > 0 && toId > 0)
				formatters.SetConversionFunction(fromId, toId, formatter);
		}

		/// <summary>
		/// Decodes CF_UNICODETEXT as UTF-16LE or CF_TEXT as UTF-8, turns CRLF into LF and returns
		/// the UTF-8 bytes with no terminator; any other source id yields an empty buffer.
		/// </summary>
		private unsafe ClipboardBuffer ToUtf8(uint from, IntPtr srcData, uint size)
		{
			ClipboardBuffer clipboardBuffer = ClipboardBuffer.Empty();

			var data = new Span<byte>(srcData.ToPointer(), (int)size);
			string str = null;

			if (from == (uint)ClipboardFormat.CF_UNICODETEXT)
			{
				str = Encoding.Unicode.GetString(data).TrimFromZero();
			}
			else if (from == (uint)ClipboardFormat.CF_TEXT)
			{
				str = Encoding.UTF8.GetString(data).TrimFromZero();
			}

			if (str != null)
			{
				str = str.Replace("\r\n", "\n");
				int length = Encoding.UTF8.GetByteCount(str);
				clipboardBuffer = ClipboardBuffer.WithLength((uint)length);
				Marshal.Copy(Encoding.UTF8.GetBytes(str), 0, clipboardBuffer.Handle, length);
			}

			return clipboardBuffer;
		}

		/// <summary>
		/// Same decoding and line-ending change as ToUtf8, but the result is encoded as UTF-16LE
		/// without a terminator, so "a\r\nb" becomes 6 bytes.
		/// </summary>
		private unsafe ClipboardBuffer ToUtf16(uint from, IntPtr srcData, uint size)
		{
			ClipboardBuffer clipboardBuffer = ClipboardBuffer.Empty();

			var data = new Span<byte>(srcData.ToPointer(), (int)size);
			string str = null;

			if (from == (uint)ClipboardFormat.CF_UNICODETEXT)
			{
				str = Encoding.Unicode.GetString(data).TrimFromZero();
			}
			else if (from == (uint)ClipboardFormat.CF_TEXT)
			{
				str = Encoding.UTF8.GetString(data).TrimFromZero();
			}

			if (str != null)
			{
				str = str.Replace("\r\n", "\n");
				int length = Encoding.Unicode.GetByteCount(str);
				clipboardBuffer = ClipboardBuffer.WithLength((uint)length);
				Marshal.Copy(Encoding.Unicode.GetBytes(str), 0, clipboardBuffer.Handle, length);
			}

			return clipboardBuffer;
		}

		/// <summary>
		/// Accepts only UTF-8 pasteboard text; LF becomes CRLF and one zero byte is appended, so
		/// "a\nb" gives 5 bytes: 'a', CR, LF, 'b', 0.
		/// </summary>
		private unsafe ClipboardBuffer ToCfText(uint from, IntPtr srcData, uint size)
		{
			ClipboardBuffer clipboardBuffer = ClipboardBuffer.Empty();

			var data = new Span<byte>(srcData.ToPointer(), (int)size);
			string str = null;

			if (from == Clipboard.GetFormatId(public_utf8))
				str = Encoding.UTF8.GetString(data).TrimFromZero();

			if (str != null)
			{
				str = str.Replace("\n", "\r\n");
				int length = Encoding.UTF8.GetByteCount(str);
				clipboardBuffer = ClipboardBuffer.WithLength((uint)(length + 1));
				Marshal.Copy(Encoding.UTF8.GetBytes(str), 0, clipboardBuffer.Handle, length);
				Marshal.WriteByte(clipboardBuffer.Handle, length, 0);
			}

			return clipboardBuffer;
		}

		/// <summary>
		/// Reads external UTF-16 or UTF-8 pasteboard text, turns LF into CRLF and writes UTF-16LE
		/// followed by a two-byte zero terminator, so "hi" yields 6 bytes.
		/// </summary>
		private unsafe ClipboardBuffer ToCfUnicodeText(uint from, IntPtr srcData, uint size)
		{
			ClipboardBuffer clipboardBuffer = ClipboardBuffer.Empty();

			var data = new Span<byte>(srcData.ToPointer(), (int)size);
			string str = null;

			if (from == Clipboard.GetFormatId(public_utf16_external))
				str = Encoding.Unicode.GetString(data).TrimFromZero();

			if (from == Clipboard.GetFormatId(public_utf8))
				str = Encoding.UTF8.GetString(data).TrimFromZero();

			if (str != null)
			{
				str = str.Replace("\n", "\r\n");

				// Need to differentiate between unicode data containing the BOM.
				// Such data cannot be encoded as UTF16 or the BOM will be
				// encoded as garbage.
				var raw = Encoding.Unicode.GetBytes(str);
				int seek = 0;

				// A leading U+FEFF character encodes as FF FE, so those two bytes are skipped and
				// the copy starts at offset 2.
				if (raw.Length >= 2 && raw[0] == 0xff && raw[1] == 0xfe)
					seek = 2;

				var rawLength = raw.Length - seek;

				// The two extra bytes hold the UTF-16 null character after the copied text.
				clipboardBuffer = ClipboardBuffer.WithLength((uint)(rawLength + 2));
				Marshal.Copy(raw, seek, clipboardBuffer.Handle, rawLength);
				Marshal.WriteByte(clipboardBuffer.Handle, rawLength, 0);
				Marshal.WriteByte(clipboardBuffer.Handle, rawLength + 1, 0);
			}

			return clipboardBuffer;
		}

		/// <summary>
		/// Copies RTF bytes unchanged in either direction and guarantees a trailing zero byte.
		/// </summary>
		private unsafe ClipboardBuffer ToRichText(uint from, IntPtr srcData, uint size)
		{
			ClipboardBuffer clipboardBuffer = ClipboardBuffer.Empty();

			if (from == Clipboard.GetFormatId(public_rtf) || from == Clipboard.GetFormatId(RICH_TEXT_FORMAT))
			{
				var srcSpan = new Span<byte>(srcData.ToPointer(), (int)size);

				uint length = size;

				// A 10-byte source ending in '}' gets an 11-byte buffer with byte 10 zeroed; one
				// already ending in zero keeps its size, and empty input gets a single terminator
				// byte.
				if (size == 0 || srcSpan[(int)size - 1] != 0)
					length = size + 1;

				clipboardBuffer = ClipboardBuffer.WithLength(length);

				srcData.CopyTo(clipboardBuffer.Handle, (int)length, (int)size);
				Marshal.WriteByte(clipboardBuffer.Handle, (int)length - 1, 0);
			}

			return clipboardBuffer;
		}

		/// <summary>
		/// From "HTML Format" it validates the header with CfHtmlFormat, extracts the HTML context
		/// (or the fragment when no context is declared), converts CRLF to LF and appends a zero
		/// byte. From pasteboard HTML it builds the Windows payload with CfHtmlFormat.Create and
		/// appends a zero byte. An invalid header or any other source yields an empty buffer.
		/// </summary>
		private unsafe ClipboardBuffer ToHtml(uint from, IntPtr srcData, uint size)
		{
			ClipboardBuffer clipboardBuffer = ClipboardBuffer.Empty();
			var data = new Span<byte>(srcData.ToPointer(), (int)size);

			if (from == Clipboard.GetFormatId(HTML_FORMAT))
			{
				if (CfHtmlFormat.TryFromBytes(srcData, size, out CfHtmlFormat format))
				{
					// Offsets are byte positions into srcData; TryFromBytes has already checked
					// that EndHtml is within size and greater than StartHtml.
					var htmlSlice = new Span<byte>(IntPtr.Add(srcData, format.StartHtml).ToPointer(), format.EndHtml - format.StartHtml);
					var html = Encoding.UTF8.GetString(htmlSlice);
					html = html.Replace("\r\n", "\n");
					var length = Encoding.UTF8.GetByteCount(html);
					clipboardBuffer = ClipboardBuffer.WithLength((uint)(length + 1));
					Marshal.Copy(Encoding.UTF8.GetBytes(html), 0, clipboardBuffer.Handle, length);
					Marshal.WriteByte(clipboardBuffer.Handle, length, 0);
				}
			}
			else if (from == Clipboard.GetFormatId(public_html))
			{
				var html = Encoding.UTF8.GetString(data).TrimFromZero();
				var windowsHtml = CfHtmlFormat.Create(html);
				var length = Encoding.UTF8.GetByteCount(windowsHtml);
				clipboardBuffer = ClipboardBuffer.WithLength((uint)(length + 1));
				Marshal.Copy(Encoding.UTF8.GetBytes(windowsHtml), 0, clipboardBuffer.Handle, length);
				Marshal.WriteByte(clipboardBuffer.Handle, length, 0);
			}

			return clipboardBuffer;
		}

		/// <summary>
		/// Turns a pasteboard filename list into a FileGroupDescriptorW buffer: a 32-bit count
		/// followed by one CLIPRDR_FILEDESCRIPTOR per valid entry, with local paths stored
		/// alongside so file contents requests can be served by index. It returns an empty list
		/// when file transfer is off, the source is not a filename type, or the payload cannot be
		/// parsed.
		/// </summary>
		private unsafe ClipboardBuffer ToFileGroupDescriptor(uint from, IntPtr pSrcData, uint size)
		{
			ClipboardBufferFileList files = ClipboardBufferFileList.Empty();

			if (!SupportFileTransfer)
			{
				NativeRdp.WLog_DBG(Tag, "file transfer is not enabled by either client or server");
				return files;
			}

			if (from != Clipboard.GetFormatId(NSFilenamesPboardType) && from != Clipboard.GetFormatId(dynamicFileList))
				return files;

			List<string> fileList = new List<string>();

			try
			{
				var data = new Span<byte>(pSrcData.ToPointer(), (int)size);
				var utf8 = Encoding.UTF8.GetString(data);
				var doc = new XmlDocument();
				doc.LoadXml(utf8);
				// The payload is parsed as an XML document, and the text of each string element
				// inside an array element is taken as a path.
				fileList.AddRange(doc.SelectNodes("//array/string").Cast<XmlNode>().Select(node => node.InnerText));
			}
			catch (Exception ex)
			{
				NativeRdp.WLog_DBG(Tag, $"failed to parse file list {ex}");
				return files;
			}

			// Directories are expanded here, so the count can exceed the number of pasteboard
			// entries; with three valid entries the buffer is 4 bytes plus three descriptors.
			List<(string name, CLIPRDR_FILEDESCRIPTOR descriptor)> validfiles = ProcessFileDropList(fileList);
			files = ClipboardBufferFileList.WithLength((uint)(Marshal.SizeOf<uint>() + Marshal.SizeOf<CLIPRDR_FILEDESCRIPTOR>() * validfiles.Count));
			Marshal.WriteInt32(files.Handle, validfiles.Count);

			foreach (var file in validfiles)
			{
				files.Add(file.name);

				// The descriptor at list position i lands at 4 + i * descriptor size, matching the
				// index the server later sends in listIndex.
				int descrOffset = Marshal.SizeOf<uint>() + (validfiles.IndexOf(file) * Marshal.SizeOf<CLIPRDR_FILEDESCRIPTOR>());
				Marshal.StructureToPtr(file.descriptor, IntPtr.Add(files.Handle, descrOffset), false);
			}

			return files;
		}

		/// <summary>
		/// Converts FileGroupDescriptorW bytes into a file request buffer through
		/// ClipboardBufferFileRequest, passing this instance to it; failures are logged and return
		/// an empty buffer.
		/// </summary>
		private ClipboardBuffer ToFilenames(uint from, IntPtr pSrcData, uint size)
		{
			ClipboardBuffer clipboardBuffer = ClipboardBuffer.Empty();

			if (!SupportFileTransfer)
			{
				NativeRdp.WLog_DBG(Tag, "file transfer is not enabled by either client or server");
				return clipboardBuffer;
			}

			if (from != Clipboard.GetFormatId(FileGroupDescriptorW))
				return clipboardBuffer;

			if (!ClipboardBufferFileRequest.TryFromFileGroupDescriptor(pSrcData, size, this, out var _clipboardBuffer))
			{
				NativeRdp.WLog_DBG(Tag, "failed to create clipboard buffer from FileGroupDescriptorW");
				return clipboardBuffer;
			}

			return _clipboardBuffer;
		}

		/// <summary>
		/// Converts pasteboard TIFF into a packed DIB for CF_DIB: the image is re-encoded as BMP on
		/// the main thread and its BITMAPFILEHEADER is cut off, leaving info header, colour table
		/// and pixels. A BMP shorter than the file header leaves the result empty.
		/// </summary>
		private ClipboardBuffer ToDib(uint from, IntPtr pSrcData, uint size)
		{
			ClipboardBuffer result = ClipboardBuffer.Empty();

			if (from == Clipboard.GetFormatId(public_tiff))
			{
				using NSData tiffData = NSData.FromBytesNoCopy(pSrcData, (nuint)size, owner: false);

				MainThread.InvokeOnMainThread(() =>
				{
					using NSBitmapImageRep bitmapImageRep = new NSBitmapImageRep(tiffData);
					using NSData bmpData = bitmapImageRep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Bmp);

					if ((int)bmpData.Length < Marshal.SizeOf<BITMAPFILEHEADER>())
						return;

					result = ClipboardBuffer.CopyFrom(IntPtr.Add(bmpData.Bytes, Marshal.SizeOf<BITMAPFILEHEADER>()), (uint)bmpData.Length - (uint)Marshal.SizeOf<BITMAPFILEHEADER>());
				});
			}

			return result;
		}

		/// <summary>
		/// Converts a packed CF_DIB into TIFF by prepending a BITMAPFILEHEADER with the "BM"
		/// signature (0x4D42), letting NSBitmapImageRep read it as BMP and copying out its TIFF
		/// representation. Input smaller than a BITMAPINFOHEADER gives an empty buffer.
		/// </summary>
		private ClipboardBuffer ToTiff(uint from, IntPtr pSrcData, uint size)
		{
			ClipboardBuffer clipboardBuffer = ClipboardBuffer.Empty();

			if (from == (uint)ClipboardFormat.CF_DIB)
			{
				if (size < (ulong)Marshal.SizeOf(typeof(BITMAPINFOHEADER)))
					return ClipboardBuffer.Empty();

				int offBits = 0;
				BITMAPINFOHEADER bitmapInfoHeader = Marshal.PtrToStructure<BITMAPINFOHEADER>(pSrcData);
				offBits += Marshal.SizeOf(bitmapInfoHeader);
				// bfOffBits is file header plus info header plus any colour masks or palette; for
				// a 24-bit BI_RGB image with no palette it is just the two header sizes.
				offBits += GetPixelOffsetForPackedDib(bitmapInfoHeader);

				uint bfSize = size + (uint)Marshal.SizeOf<BITMAPFILEHEADER>();
				offBits += Marshal.SizeOf<BITMAPFILEHEADER>();
				BITMAPFILEHEADER bitmapFileHeader = new() { bfType = 0x4D42, bfSize = bfSize, bfOffBits = (uint)offBits };

				// Temporary unmanaged copy of the whole file image, freed in finally once the TIFF
				// bytes have been copied out.
				IntPtr buffer = Marshal.AllocHGlobal((int)bfSize);

				try
				{
					Marshal.StructureToPtr(bitmapFileHeader, buffer, false);
					pSrcData.CopyTo(IntPtr.Add(buffer, Marshal.SizeOf<BITMAPFILEHEADER>()), (int)size, (int)size);

					using NSData nsData = NSData.FromBytesNoCopy(buffer, bfSize, owner: false);
					using NSBitmapImageRep bitmapImageRep = new NSBitmapImageRep(nsData);

					using NSData tiffData = bitmapImageRep.TiffRepresentation;
					clipboardBuffer = ClipboardBuffer.CopyFrom(tiffData.Bytes, (uint)tiffData.Length);
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
				}
			}

			return clipboardBuffer;
		}

		/// <summary>
		/// Returns the byte count between the info header and the pixels. With a four-byte RGBQUAD,
		/// an 8-bit image with biClrUsed 0 gets 4 &lt;&lt; 8 = 1024, and a 32-bit BI_BITFIELDS
		/// image gets 12 for its three masks, plus 4 per entry when biClrUsed is set.
		/// </summary>
		private int GetPixelOffsetForPackedDib(BITMAPINFOHEADER header)
		{
			int colourIndexesLength = 0;

			// Masks follow the header only when biSize equals the basic info header size; larger
			// header versions hold the masks inside the header itself.
			if (header.biSize == (ulong)Marshal.SizeOf(header) && header.biBitCount > 8)
			{
				if (header.biCompression == (int)BMPCompressionMode.BI_BITFIELDS)
				{
					colourIndexesLength += 3 * Marshal.SizeOf(typeof(RGBQUAD));
				}
				else if (header.biCompression == (int)BMPCompressionMode.BI_ALPHABITFIELDS)
				{
					colourIndexesLength += 4 * Marshal.SizeOf(typeof(RGBQUAD));
				}
			}

			if (header.biClrUsed > 0)
			{
				colourIndexesLength += (int)header.biClrUsed * Marshal.SizeOf(typeof(RGBQUAD));
			}
			else if (header.biBitCount <= 8)
			{
				colourIndexesLength += Marshal.SizeOf(typeof(RGBQUAD)) << header.biBitCount;
			}

			return colourIndexesLength;
		}

		/// <summary>
		/// Fills a CLIPRDR_FILEDESCRIPTOR from the attributes of path, naming it filename, or path
		/// when filename is empty. Returns false with a log entry when the path is missing, its
		/// attributes cannot be read, the last name component is invalid, the size is over the
		/// limit without large-file support, or anything throws.
		/// </summary>
		private bool TryCreateDescriptor(string path, string filename, out CLIPRDR_FILEDESCRIPTOR fileDescriptor)
		{
			fileDescriptor = new CLIPRDR_FILEDESCRIPTOR();

			try
			{
				NSFileAttributes attributes;
				bool isDirectory = false;

				using (var fileManager = NSFileManager.DefaultManager)
				{
					if (!fileManager.FileExists(path, ref isDirectory))
					{
						NativeRdp.WLog_DBG(Tag, $"path {path} does not exist");
						return false;
					}

					attributes = fileManager.GetAttributes(path, out NSError error);

					if (error != null)
					{
						NativeRdp.WLog_DBG(Tag, $"failed to get attributes for {path} ({error})");
						return false;
					}
				}

				ulong fileLength = attributes.Size.GetValueOrDefault();
				var fileTime = attributes.ModificationDate.ToFILETIME();

				filename = string.IsNullOrEmpty(filename) ? path : filename;

				if (!Utilities.IsValidFileNameComponent(Path.GetFileName(filename)))
				{
					NativeRdp.WLog_DBG(Tag, $"{filename} contains an invalid filename component");
					return false;
				}

				// Without large-file support a file is refused if the high 32 bits of its size are
				// set or the low 32 bits reach MAX_FILE_SIZE.
				if (!SupportLargeFiles)
				{
					if (Utilities.HighDWORD(fileLength) > 0 || Utilities.LowDWORD(fileLength) >= MAX_FILE_SIZE)
					{
						NativeRdp.WLog_DBG(Tag, "cliprdr does not support files over 2GB");
						return false;
					}
				}

				fileDescriptor.flags = (uint)(FileDescriptorFlags.FILEDESCRIPTORS_SHOWPROGRESSUI | FileDescriptorFlags.FILEDESCRIPTORS_WRITESTIME | FileDescriptorFlags.FILEDESCRIPTORS_FILESIZE | FileDescriptorFlags.FILEDESCRIPTORS_ATTRIBUTES);
				fileDescriptor.reserved1 = new byte[32];
				fileDescriptor.fileAttributes = (uint)(isDirectory ? FileAttributes.FILE_ATTRIBUTE_DIRECTORY : FileAttributes.FILE_ATTRIBUTE_NORMAL);
				fileDescriptor.reserved2 = new byte[16];
				// lastWriteTime joins the two FILETIME halves into one 64-bit value.
				fileDescriptor.lastWriteTime = Utilities.MakeULONG(fileTime.dwLowDateTime, fileTime.dwHighDateTime);
				fileDescriptor.fileSizeHigh = Utilities.HighDWORD(fileLength);
				fileDescriptor.fileSizeLow = Utilities.LowDWORD(fileLength);
				// 520 bytes hold 260 UTF-16 characters; at most 518 bytes are copied so the last
				// two stay zero as terminator, which cuts a 300-character name to 259 characters.
				fileDescriptor.fileName = new byte[520];
				Buffer.BlockCopy(Encoding.Unicode.GetBytes(filename), 0, fileDescriptor.fileName, 0, Math.Min(Encoding.Unicode.GetByteCount(filename), fileDescriptor.fileName.Length - 2));

				return true;
			}
			catch (Exception e)
			{
				NativeRdp.WLog_ERR(Tag, $"couldn't create a file descriptor for {path} ({e})");
				return false;
			}
		}

		/// <summary>
		/// Builds (local path, descriptor) pairs: a file yields one entry named by its file name; a
		/// directory yields itself and every nested entry, named relative to the directory's
		/// parent, so dropping /tmp/Docs gives "Docs" and "Docs/a/b.txt". An exception for one
		/// entry is logged and the rest are still processed.
		/// </summary>
		private List<(string name, CLIPRDR_FILEDESCRIPTOR descriptor)> ProcessFileDropList(IEnumerable<string> fileDropList)
		{
			List<(string name, CLIPRDR_FILEDESCRIPTOR descriptor)> validfiles = new List<(string name, CLIPRDR_FILEDESCRIPTOR descriptor)>();

			foreach (var fileDrop in fileDropList)
			{
				try
				{
					if (File.GetAttributes(fileDrop).HasFlag(System.IO.FileAttributes.Directory))
					{
						if (TryCreateDescriptor(fileDrop, Path.GetFileName(fileDrop), out CLIPRDR_FILEDESCRIPTOR descriptor))
							validfiles.Add((fileDrop, descriptor));

						// LINQ streams element by element, so the Select for each entry reads the
						// descriptor that TryCreateDescriptor just wrote for that same entry in
						// the Where.
						validfiles.AddRange(Directory.EnumerateFileSystemEntries(fileDrop, "*.*", SearchOption.AllDirectories)
							.Where(file => TryCreateDescriptor(file, Path.GetRelativePath(Directory.GetParent(fileDrop).FullName, file), out descriptor))
							.Select(file => (file, descriptor)));
					}
					else
					{
						if (TryCreateDescriptor(fileDrop, Path.GetFileName(fileDrop), out CLIPRDR_FILEDESCRIPTOR descriptor))
							validfiles.Add((fileDrop, descriptor));
					}
				}
				catch (Exception ex)
				{
					NativeRdp.WLog_DBG(Tag, $"failed to process file drop list: {ex}");
				}
			}

			return validfiles;
		}

		/// <summary>
		/// Records the pasteboard change count first, so the first monitor report is compared with
		/// the state at construction; formatters are registered once the clipboard exists to hand
		/// out ids.
		/// </summary>
		public PasteboardCliprdr(IntPtr cliprdr, CliprdrSettings settings) : base(cliprdr, settings)
		{
			changeCount = Monitor.ChangeCount;
			clipboard = new Clipboard();
			RegisterFormatters(settings);
			RenderDataTimeout = settings.RenderTimeout;
		}

		/// <summary>
		/// Reads the pasteboard's types on the main thread, maps them to local ids and sends the
		/// server the standard ones plus every format they convert to. The cached client buffer is
		/// cleared first, so data cached for an earlier pasteboard is never served. An empty
		/// pasteboard raises NoData, and channel errors are reported through the failure event
		/// instead of thrown.
		/// </summary>
		private void SendFormatList()
		{
			CurrentClientClipFormat = 0;
			CurrentClientClipBuffer = null;
			clientFormats.Clear();

			IEnumerable<uint> formats = Enumerable.Empty<uint>();

			MainThread.InvokeOnMainThread(() =>
			{
				if (!Monitor.Pasteboard.PasteboardItems.Any())
				{
					RaiseOnClipboardOperationFailed(ClipboardOperation.ClientCopy, ClipboardFailureEventArgs.FailureReason.NoData);
					return;
				}

				// Types starting with "dyn" are dropped, so dynamic UTIs such as the file list
				// type are not offered under that name.
				IEnumerable<string> types = Monitor.Pasteboard.Types.Where(uti => !(string.IsNullOrEmpty(uti) || uti.StartsWith("dyn")));

				// Custom UTIs written by this class turn back into their CF names, for example
				// "com.daldevel.rdp.cf-unicodetext" into "CF_UNICODETEXT".
				types = types.Select(uti => IsCustomUti(uti) ? CfFormatStringForUti(uti) : uti);

				if (types.Contains(ServerFileListSentinal))
					types = types.Where(x => x != NSFilenamesPboardType);

				// Names that fail to register (id 0) are skipped.
				formats = types.Select(type => Clipboard.RegisterFormat(type)).Where(id => id != 0);
			});

			clientFormats.AddRange(formats);

			// Standard ids go out as they are; other local types are offered only through the
			// targets of their conversions, for example public.utf8-plain-text contributes CF_TEXT
			// and CF_UNICODETEXT.
			IEnumerable<uint> standardFormats = clientFormats.Where(id => IsCfStandardFormat(id));
			IEnumerable<uint> convertedFormats = clientFormats.SelectMany(clientFormat => formatters.GetConversionsFrom(clientFormat));
			IEnumerable<uint> finalFormats = standardFormats.Concat(convertedFormats).Distinct();
			List<uint> distinct = finalFormats.ToList();

			// When both text forms are present only CF_UNICODETEXT remains as the offered text
			// format.
			if (distinct.Contains((uint)ClipboardFormat.CF_TEXT) && distinct.Contains((uint)ClipboardFormat.CF_UNICODETEXT))
				distinct.Remove((uint)ClipboardFormat.CF_TEXT);

			// A file list offer also lists FileContents, the format under which the server fetches
			// the files' data.
			if (distinct.Contains(clipboard.RegisterFormat(FileGroupDescriptorW)))
				distinct.Add(clipboard.RegisterFormat(FileContents));

			try
			{
				SendFormatList(distinct, Clipboard.GetFormatNamePtr);
			}
			catch (ChannelException)
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ClientCopy, ClipboardFailureEventArgs.FailureReason.ChannelError);
			}
			catch
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ClientCopy, ClipboardFailureEventArgs.FailureReason.Unknown);
			}
		}

		/// <summary>
		/// Releases the cached client buffer, the server file container, the clipboard and the
		/// provider, and detaches both event handlers so no callback reaches this instance after
		/// disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CurrentClientClipFormat = 0;
				CurrentClientClipBuffer = null;
				currentServerFiles?.Dispose();
				currentServerFiles = null;
				clipboard.Dispose();

				if (provider != null)
				{
					provider.OnRenderClipboard -= Provider_OnRenderClipboard;
					provider.Dispose();
				}

				Monitor.OnPasteboardChanged -= Monitor_OnPasteboardChanged;
				renderData?.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Once the channel reports ready, the current pasteboard is offered to the server.
		/// </summary>
		protected override ChannelError OnMonitorReady()
		{
			SendFormatList();
			return ChannelError.Ok;
		}

		/// <summary>
		/// Pasteboard change tracking starts only after the server accepts a format list; removing
		/// before adding keeps exactly one subscription across repeated responses.
		/// </summary>
		protected override void OnServerFormatListResponse(MessageFlags flags)
		{
			if (flags == MessageFlags.ResponseFail)
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ClientCopy, ClipboardFailureEventArgs.FailureReason.ResponseFailed);
				return;
			}

			Monitor.OnPasteboardChanged -= Monitor_OnPasteboardChanged;
			Monitor.OnPasteboardChanged += Monitor_OnPasteboardChanged;
		}

		/// <summary>
		/// Answers a server data request. A standard id the pasteboard holds directly is read from
		/// its custom UTI; otherwise the first conversion whose target is the requested id and
		/// whose source is a current client format is chosen, and that source type is read. The
		/// result is cached in CurrentClientClipBuffer tagged with the source id, and every failure
		/// sends an empty response and raises the failure event.
		/// </summary>
		protected override ChannelError OnServerFormatDataRequest(CLIPRDR_FORMAT_DATA_REQUEST formatDataRequest)
		{
			uint requestedFormatMappingId = formatDataRequest.requestedFormatId;
			uint _requestedFormatId;
			string type;

			if (IsCfStandardFormat(requestedFormatMappingId) && clientFormats.Contains(requestedFormatMappingId))
			{
				_requestedFormatId = requestedFormatMappingId;
				type = UtiStringForCfFormat(Clipboard.GetFormatName(_requestedFormatId));
			}
			else
			{
				// A CF_UNICODETEXT request with public.utf8-plain-text on the pasteboard selects
				// the public.utf8-plain-text source and later runs ToCfUnicodeText; with no match
				// FirstOrDefault yields id 0.
				_requestedFormatId = formatters.GetConversions().Where(x => x.To == requestedFormatMappingId).Where(x => clientFormats.Contains(x.From)).Select(x => x.From).FirstOrDefault();
				type = Clipboard.GetFormatName(_requestedFormatId);
			}

			if (string.IsNullOrEmpty(type))
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ServerPaste, ClipboardFailureEventArgs.FailureReason.NoConversion);
				return (ChannelError)SendFormatDataResponse(IntPtr.Zero, 0);
			}

			// The pasteboard is read again only when the cache holds a different source format or
			// no data.
			if (CurrentClientClipFormat != _requestedFormatId || !CurrentClientClipBuffer.HasData)
			{
				NSData data = null;

				MainThread.InvokeOnMainThread(() =>
				{
					data = Monitor.Pasteboard.GetDataForType(type);
				});

				if (data == null || data.Length == 0)
				{
					RaiseOnClipboardOperationFailed(ClipboardOperation.ServerPaste, ClipboardFailureEventArgs.FailureReason.NoData);
					return (ChannelError)SendFormatDataResponse(IntPtr.Zero, 0);
				}

				CurrentClientClipFormat = _requestedFormatId;

				// Equal ids mean the format is served as stored, without conversion.
				if (_requestedFormatId == requestedFormatMappingId)
				{
					CurrentClientClipBuffer = ClipboardBuffer.From(data.Bytes, (uint)data.Length);
				}
				else
				{
					if (formatters.TryGetConversionFunction(_requestedFormatId, requestedFormatMappingId, out ConversionFunction function))
					{
						CurrentClientClipBuffer = formatters.InvokeConversionFunction(_requestedFormatId, data.Bytes, (uint)data.Length, function);
					}
					else
					{
						RaiseOnClipboardOperationFailed(ClipboardOperation.ServerPaste, ClipboardFailureEventArgs.FailureReason.NoConversion);
						return (ChannelError)SendFormatDataResponse(IntPtr.Zero, 0);
					}
				}
			}

			try
			{
				// A ChannelException becomes a failure event plus its error code; other exceptions
				// propagate.
				return (ChannelError)SendFormatDataResponse(CurrentClientClipBuffer.Handle, CurrentClientClipBuffer.Length);
			}
			catch (ChannelException e)
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ServerPaste, ClipboardFailureEventArgs.FailureReason.ChannelError);
				return e.Error;
			}
		}

		/// <summary>
		/// msgFlags 1 is the protocol's success flag, and only then is the data copied into
		/// renderData. The event is set in every case, so a waiter also wakes on failure and finds
		/// no data.
		/// </summary>
		protected override ChannelError OnServerFormatDataResponse(CLIPRDR_FORMAT_DATA_RESPONSE formatDataResponse)
		{
			if (formatDataResponse.common.msgFlags == 1)
			{
				renderData = ClipboardBuffer.CopyFrom(formatDataResponse.requestedFormatData, (uint)formatDataResponse.common.dataLen);
			}

			DataReadyEvent.Set();

			return ChannelError.Ok;
		}

		/// <summary>
		/// Handles a new server format list: records (server id, local id) pairs, derives the
		/// pasteboard types they can be offered as and answers the server. Ordinary formats are
		/// published as a lazily rendered pasteboard item; a file list is fetched at once on a
		/// background task and written under the dynamic file list type. An offer with no usable
		/// type raises NoConversion and sends no response.
		/// </summary>
		protected override void OnServerFormatList(CLIPRDR_FORMAT_LIST formatList)
		{
			currentServerFiles?.Dispose();
			currentServerFiles = null;
			serverFormats = Array.Empty<ClipboardFormatterKey>();

			List<ClipboardFormatterKey> serverFormatsList = new List<ClipboardFormatterKey>();
			IEnumerable<string> types = null;

			// Named formats are registered locally by name; unnamed ones are kept only if
			// standard, mapping to the same id; any other unnamed format is dropped.
			foreach (var cliprdrFormat in formatList.ToArray())
			{
				using (cliprdrFormat)
				{
					if (cliprdrFormat.FormatName != IntPtr.Zero)
					{
						uint formatId = Clipboard.RegisterFormat(cliprdrFormat.FormatName);
						serverFormatsList.Add(new ClipboardFormatterKey(cliprdrFormat.FormatId, formatId));
					}
					else if (IsCfStandardFormat(cliprdrFormat.FormatId))
					{
						serverFormatsList.Add(new ClipboardFormatterKey(cliprdrFormat.FormatId, cliprdrFormat.FormatId));
					}
				}
			}

			serverFormats = serverFormatsList.ToArray();

			// The offered ids are the pairs' From ids together with every conversion target of
			// their To ids; standard ones are named by their custom UTI, the rest by their
			// registered name.
			IEnumerable<uint> clipboardFormats = serverFormatsList.Select(x => x.From);
			IEnumerable<uint> convertedFormats = serverFormats.SelectMany(serverFormat => formatters.GetConversionsFrom(serverFormat.To));
			IEnumerable<uint> finalFormats = clipboardFormats.Concat(convertedFormats).Distinct();

			types = finalFormats.Distinct()
				.Select(clientFormat => IsCfStandardFormat(clientFormat) ? UtiStringForCfFormat(Clipboard.GetFormatName(clientFormat)) : Clipboard.GetFormatName(clientFormat))
				.Where(x => !string.IsNullOrEmpty(x));

			// When a file list type is derivable, the sentinel is added in its custom UTI form.
			if (types.Any(x => x == NSFilenamesPboardType || x == dynamicFileList))
				types = types.Append(UtiStringForCfFormat(ServerFileListSentinal));

			// The previous provider is detached and released before anything new is published,
			// even when the new list turns out empty.
			if (provider != null)
			{
				provider.OnRenderClipboard -= Provider_OnRenderClipboard;
				provider.Dispose();
				provider = null;
			}

			if (!types.Any())
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ServerCopy, ClipboardFailureEventArgs.FailureReason.NoConversion);
				return;
			}

			SendFormatListResponse(true);

			// Non-file content replaces the pasteboard with one item whose data the provider
			// renders on demand, and ignoreNextUpdate keeps this write from being echoed to the
			// server.
			if (!types.Contains(NSFilenamesPboardType) && !types.Contains(dynamicFileList))
			{
				MainThread.InvokeOnMainThread(() =>
				{
					Monitor.Pasteboard.ClearContents();
					changeCount = (uint)Monitor.Pasteboard.ChangeCount;
					ignoreNextUpdate = true;

					provider = new PasteboardItemProvider();
					provider.OnRenderClipboard += Provider_OnRenderClipboard;

					var pasteboardItem = new NSPasteboardItem();
					pasteboardItem.SetDataProviderForTypes(provider, types.ToArray());

					Monitor.Pasteboard.WriteObjects(new NSPasteboardItem[] { pasteboardItem });
				});

				return;
			}

			renderData?.Dispose();
			renderData = ClipboardBuffer.Empty();

			DataReadyEvent.Reset();

			// The server format whose local id is FileGroupDescriptorW is requested; First throws
			// if the server offered no such format.
			ClipboardFormatterKey formatMapping = serverFormats.First(serverFormat => serverFormat.To == clipboard.RegisterFormat(FileGroupDescriptorW));

			// The file list is fetched on a worker so this handler returns at once; the worker
			// waits up to RenderDataTimeout for OnServerFormatDataResponse.
			Task.Run(() =>
			{
				Stopwatch sw = Stopwatch.StartNew();

				SendFormatDataRequest(formatMapping.From);

				if (!DataReadyEvent.Wait(RenderDataTimeout))
				{
					RaiseOnClipboardOperationFailed(ClipboardOperation.ServerCopy, ClipboardFailureEventArgs.FailureReason.Timeout);
					return;
				}

				if (!renderData.HasData)
				{
					RaiseOnClipboardOperationFailed(ClipboardOperation.ServerCopy, ClipboardFailureEventArgs.FailureReason.NoData);
					return;
				}

				NativeRdp.WLog_DBG(Tag, $"Got {renderData.Length} bytes in {sw.ElapsedMilliseconds}ms");
				sw.Restart();
				ClipboardBuffer buffer = null;

				try
				{
					// ToFilenames turns the descriptor list into a file request buffer whose
					// container is kept in currentServerFiles, initialised, then published under
					// the dynamic file list type.
					buffer = ToFilenames(clipboard.RegisterFormat(FileGroupDescriptorW), renderData.Handle, renderData.Length);

					if (buffer.HasData)
					{
						if (buffer is ClipboardBufferFileRequest clipboardBufferFileRequest)
						{
							currentServerFiles = clipboardBufferFileRequest.FileRequestContainer;
							currentServerFiles.Init();

							MainThread.InvokeOnMainThread(() =>
							{
								using (NSData nsData = NSData.FromBytes(buffer.Handle, (nuint)buffer.Length))
								{
									// DeclareTypes returns the new change count, which is written
									// to Monitor.ChangeCount.
									Monitor.ChangeCount = (uint)Monitor.Pasteboard.DeclareTypes(new string[] { dynamicFileList }, null);
									Monitor.Pasteboard.SetDataForType(nsData, dynamicFileList);
								}
							});
							return;
						}
					}

					RaiseOnClipboardOperationFailed(ClipboardOperation.ClientPaste, ClipboardFailureEventArgs.FailureReason.ConversionFailed);
				}
				finally
				{
					buffer?.Dispose();
					renderData?.Dispose();
					sw.Stop();
					NativeRdp.WLog_DBG(Tag, $"Rendered in {sw.ElapsedMilliseconds}ms");
				}
			});
		}

		/// <summary>
		/// Serves a server file contents request from the local file list last sent, held in
		/// CurrentClientClipBuffer; with no file list or an out-of-range index an error response is
		/// sent. The SIZE flag returns the file size as 8 bytes; the RANGE flag reads up to
		/// cbRequested bytes from the given offset. A request with neither flag gets no response
		/// and NoMemory is returned.
		/// </summary>
		protected override ChannelError OnServerFileContentsRequest(CLIPRDR_FILE_CONTENTS_REQUEST fileContentsRequest)
		{
			if (CurrentClientClipBuffer is not ClipboardBufferFileList files)
				return (ChannelError)SendFileContentsResponseError(fileContentsRequest.streamId);

			if (fileContentsRequest.listIndex >= files.Count())
			{
				NativeRdp.WLog_DBG(Tag, $"Server requested file at index {fileContentsRequest.listIndex} is out-of-bounds");
				return (ChannelError)SendFileContentsResponseError(fileContentsRequest.streamId);
			}

			string filepath = files[(int)fileContentsRequest.listIndex];

			CLIPRDR_FILE_CONTENTS_RESPONSE fileContentsResponse = new CLIPRDR_FILE_CONTENTS_RESPONSE();
			fileContentsResponse.common.msgType = (short)CliprdrMsgType.CB_FILECONTENTS_RESPONSE;
			fileContentsResponse.common.msgFlags = (short)MessageFlags.ResponseOk;
			fileContentsResponse.streamId = fileContentsRequest.streamId;

			using (NSFileManager fileManager = NSFileManager.DefaultManager)
			{
				// SIZE is checked first, so a request carrying both flags is answered with the
				// size.
				if ((fileContentsRequest.dwFlags & (uint)FileContentsFlags.SIZE) == (uint)FileContentsFlags.SIZE)
				{
					NSFileAttributes attributes = fileManager.GetAttributes(filepath, out NSError error);

					if (error != null)
					{
						NativeRdp.WLog_DBG(Tag, $"Failed to get attributes for {filepath} ({error})");
						return (ChannelError)SendFileContentsResponseError(fileContentsRequest.streamId);
					}

					// The size goes into an unmanaged 8-byte block that is freed after the
					// response is sent.
					IntPtr fs = Marshal.AllocHGlobal(Marshal.SizeOf<ulong>());
					Marshal.WriteInt64(fs, (long)attributes.Size.GetValueOrDefault());

					fileContentsResponse.cbRequested = (uint)Marshal.SizeOf<ulong>();
					fileContentsResponse.requestedData = fs;

					try
					{
						return (ChannelError)SendFileContentsResponse(fileContentsResponse);
					}
					finally
					{
						Marshal.FreeHGlobal(fs);
					}
				}
				else if ((fileContentsRequest.dwFlags & (uint)FileContentsFlags.RANGE) == (uint)FileContentsFlags.RANGE)
				{
					using (NSFileHandle handle = NSFileHandle.OpenRead(filepath))
					{
						if (handle == null)
						{
							NativeRdp.WLog_DBG(Tag, $"Failed to get handle for {filepath}");
							return (ChannelError)SendFileContentsResponseError(fileContentsRequest.streamId);
						}

						// The 64-bit offset joins the two halves; high 1 and low 0 give
						// 4294967296.
						ulong cbOffset = Utilities.MakeULONG(fileContentsRequest.nPositionLow, fileContentsRequest.nPositionHigh);

						handle.Seek(cbOffset, out NSError error);

						if (error != null)
						{
							NativeRdp.WLog_WARN(Tag, $"Failed to seek handle ({error})");
							return (ChannelError)SendFileContentsResponseError(fileContentsRequest.streamId);
						}

						using (NSData data = handle.Read(fileContentsRequest.cbRequested, ref error))
						{
							if (error != null)
							{
								NativeRdp.WLog_WARN(Tag, $"Failed to read from handle ({error})");
								return (ChannelError)SendFileContentsResponseError(fileContentsRequest.streamId);
							}

							// The reply reports the bytes actually read, which can be fewer than
							// requested near the end of the file.
							fileContentsResponse.cbRequested = (uint)data.Length;
							fileContentsResponse.requestedData = data.Bytes;
							return (ChannelError)SendFileContentsResponse(fileContentsResponse);
						}
					}
				}
			}

			return ChannelError.NoMemory;
		}

		/// <summary>
		/// Routes a file contents response to the pending server file request with the same stream
		/// id; if none matches, NoMemory is returned.
		/// </summary>
		protected override ChannelError OnServerFileContentsResponse(CLIPRDR_FILE_CONTENTS_RESPONSE fileContentsResponse)
		{
			var request = currentServerFiles?.Requests.FirstOrDefault(x => x.StreamId == fileContentsResponse.streamId);

			if (request == null)
				return ChannelError.NoMemory;

			return request.OnFileContentsResponse(fileContentsResponse);
		}

		/// <summary>
		/// Runs when the pasteboard asks for a type the provider promised: it requests the matching
		/// server format, blocks up to RenderDataTimeout and stores the result, converting when
		/// needed. A server format whose id equals the local id of the asked type is tried first,
		/// then any server format whose local id converts into it. For public.utf8-plain-text with
		/// a CF_UNICODETEXT offer, CF_UNICODETEXT is fetched and ToUtf8 produces the data.
		/// </summary>
		private void Provider_OnRenderClipboard(string type)
		{
			currentServerFiles?.Dispose();
			currentServerFiles = null;

			renderData?.Dispose();
			renderData = ClipboardBuffer.Empty();

			if (IsCustomUti(type))
				type = CfFormatStringForUti(type);

			uint formatId = Clipboard.GetFormatId(type);
			ClipboardFormatterKey formatMapping;

			if (serverFormats.Any(serverFormat => serverFormat.From == formatId))
			{
				formatMapping = serverFormats.First(serverFormat => serverFormat.From == formatId);
			}
			else
			{
				IEnumerable<uint> conversions = formatters.GetConversionsTo(formatId);
				formatMapping = serverFormats.Where(serverFormat => conversions.Contains(serverFormat.To)).FirstOrDefault();
			}

			// A default mapping has From 0, meaning no server format can supply the asked type.
			if (formatMapping.From == 0)
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ClientPaste, ClipboardFailureEventArgs.FailureReason.NoConversion);
				return;
			}

			// Resetting before the request keeps an earlier response from satisfying this wait.
			DataReadyEvent.Reset();

			Stopwatch sw = Stopwatch.StartNew();

			try
			{
				SendFormatDataRequest(formatMapping.From);
			}
			catch
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ClientPaste, ClipboardFailureEventArgs.FailureReason.NoConversion);
				return;
			}
			finally
			{
				sw.Stop();
			}

			if (!DataReadyEvent.Wait(RenderDataTimeout))
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ClientPaste, ClipboardFailureEventArgs.FailureReason.Timeout);
				return;
			}

			if (!renderData.HasData)
			{
				RaiseOnClipboardOperationFailed(ClipboardOperation.ClientPaste, ClipboardFailureEventArgs.FailureReason.NoData);
				return;
			}

			NativeRdp.WLog_DBG(Tag, $"Got {renderData.Length} bytes in {sw.ElapsedMilliseconds}ms");
			ClipboardBuffer buffer = ClipboardBuffer.Empty();
			sw.Restart();

			try
			{
				// When the asked id equals the server format's local id, the bytes are copied as
				// received; otherwise the registered conversion runs on them.
				if (formatId == formatMapping.To)
					buffer = ClipboardBuffer.From(renderData.Handle, renderData.Length);
				else
					buffer = formatters.GetConversionFunction(formatMapping.To, formatId)(formatMapping.To, renderData.Handle, renderData.Length);

				// Standard formats were offered under their custom UTI, so the data is stored
				// under that UTI instead of the CF name.
				if (IsCfStandardFormat(formatId))
					type = UtiStringForCfFormat(type);

				if (buffer.HasData)
				{
					using (NSData _buffer = NSData.FromBytes(buffer.Handle, (nuint)buffer.Length))
					{
						Monitor.Pasteboard.SetDataForType(_buffer, type);
					}
				}
				else
				{
					RaiseOnClipboardOperationFailed(ClipboardOperation.ClientPaste, ClipboardFailureEventArgs.FailureReason.ConversionFailed);
				}
			}
			finally
			{
				buffer?.Dispose();
				renderData?.Dispose();
				sw.Stop();
				NativeRdp.WLog_DBG(Tag, $"Rendered in {sw.ElapsedMilliseconds}ms");
			}
		}

		/// <summary>
		/// Sends a new client format list when the change count moved, unless the change was this
		/// class's own write; either way the flag is cleared and the new count stored. After
		/// OnServerFormatList writes the pasteboard, the next report differs from the stored count
		/// but is skipped, and later changes are sent normally.
		/// </summary>
		private void UpdateClipboard(uint currentChangeCount)
		{
			if (currentChangeCount != changeCount && !ignoreNextUpdate)
			{
				if (currentChangeCount != changeCount && !ignoreNextUpdate)
				{
					SendFormatList();
				}
			}

			ignoreNextUpdate = false;
			changeCount = currentChangeCount;
		}

		/// <summary>
		/// Receives the pasteboard monitor's change notification carrying the new change count.
		/// </summary>
		private void Monitor_OnPasteboardChanged(uint changeCount)
		{
			UpdateClipboard(changeCount);
		}
	} 
}
