/*
 * Extension methods that read and write byte buffers in place: line and token scanning over ASCII
 * text, DER ASN.1 element readers, SSH wire-format readers for length-prefixed strings, mpints and
 * fixed-width integers, and big-endian pack and unpack helpers. Readers take a cursor by ref,
 * advance it past what they consumed, and return slices that alias the caller's buffer, so results
 * stay valid only as long as that buffer does. Malformed or truncated input raises FailException
 * with a corrupted-file or protocol-error code.
 */
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using System;
using System.Formats.Asn1;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Protocols.Core
{
  // For safety, until all code has been well tested, put a limit to SSH strings.
  // It won't be an issue on modern computers, but an old computer might run out of memory and crash the application.
  // Value is around max(uint)/3 so that it can also protect base64 encoded data
  internal static class SpanExtension
  {

    /// <summary>
    /// ReadSshString tests this limit before its bounds test, so an oversized length reports a
    /// limit failure rather than a protocol error.
    /// </summary>
    private const int MAX_STRING_SIZE = 1000000000;

    //////////////////////////////////////////////////////////////////////
    #region Utilities

    public static ReadOnlySpan<byte> GetLineSpan(this ReadOnlySpan<byte> bytes, ref int i)
    {
      // First skips any run of CR and LF, so blank lines are consumed instead of being returned
      // empty, then stops on the next CR or LF and leaves i there. For "\r\nabc\r\ndef" from i=0
      // it returns "abc" with i=5; at the end of input it returns an empty span with i equal to
      // Length.
      int begin;

      while (i < bytes.Length)
      {
        byte c = bytes[i];

        if (c != '\r' && c != '\n')
        {
          break;
        }

        ++i;
      }

      begin = i;

      while (i < bytes.Length)
      {
        byte c = bytes[i];

        if (c == '\r' || c == '\n')
        {
          break;
        }

        ++i;
      }

      return bytes.Slice(begin, i - begin);
    }

    public static Span<byte> GetTokenSpan(this Span<byte> bytes, ref int i)
    {
      // Same two-phase scan as GetLineSpan, but space and tab also delimit: "  42 ok" from 0
      // yields "42" with i=4.
      int begin;

      while (i < bytes.Length)
      {
        byte c = bytes[i];

        if (c != ' ' && c != '\t' && c != '\r' && c != '\n')
        {
          break;
        }

        ++i;
      }

      begin = i;

      while (i < bytes.Length)
      {
        byte c = bytes[i];

        if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
        {
          break;
        }

        ++i;
      }

      return bytes.Slice(begin, i - begin);
    }

    public static long GetNumeric(this ReadOnlySpan<byte> bytes)
    {
      // Accumulates leading ASCII digits and stops at the first non-digit, so "123abc" gives 123,
      // while an empty or non-numeric span gives 0; no sign is accepted.
      long value = 0;

      for (int i = 0; i < bytes.Length; ++i)
      {
        if (!char.IsDigit((char)bytes[i]))
        {
          break;
        }

        value *= 10;
        value += (byte)(bytes[i] - '0');
      }

      return value;
    }

    public static long GetNumeric(this Span<byte> bytes)
    {
      return ((ReadOnlySpan<byte>)bytes).GetNumeric();
    }

    public static int NextNumeric(this Span<byte> bytes, int i)
    {
      // Together with NextNonNumeric this brackets a digit run: for "ab12c", NextNumeric(0) is 2
      // and NextNonNumeric(2) is 4; either returns Length when nothing matches.
      while (i < bytes.Length)
      {
        if (char.IsDigit((char)bytes[i]))
        {
          break;
        }

        ++i;
      }

      return i;
    }

    public static int NextNonNumeric(this Span<byte> bytes, int i)
    {
      while (i < bytes.Length)
      {
        if (!char.IsDigit((char)bytes[i]))
        {
          break;
        }

        ++i;
      }

      return i;
    }

    public static int NextWhite(this ReadOnlySpan<byte> bytes, int i)
    {
      // Returns i unchanged when it already sits on whitespace, and Length if none follows;
      // NextNonWhite is the inverse.
      while (i < bytes.Length)
      {
        byte c = bytes[i];

        if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
        {
          break;
        }

        ++i;
      }

      return i;
    }

    public static int NextNonWhite(this ReadOnlySpan<byte> bytes, int i)
    {
      while (i < bytes.Length)
      {
        byte c = bytes[i];

        if (c != ' ' && c != '\t' && c != '\r' && c != '\n')
        {
          break;
        }

        ++i;
      }

      return i;
    }

    #endregion

    //////////////////////////////////////////////////////////////////////
    #region ASN

    public static Span<byte> ReadAsnBitString(this Span<byte> bytes, ref int i)
    {
      int begin, count, bits;
      Span<byte> span = bytes.Slice(i);

      // ReadEncodedValue parses the tag and length header: begin and count locate the content
      // within span, and bits receives the byte size of the whole element including its header,
      // which is what moves i. For 03 03 00 FF 80 it gives begin 2, count 3, bits 5.
      Asn1Tag tag = AsnDecoder.ReadEncodedValue(span, AsnEncodingRules.DER, out begin, out count, out bits);

      if (tag != Asn1Tag.ConstructedBitString && tag != Asn1Tag.PrimitiveBitString)
      {
        throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
      }

      i += bits;

      // The returned content still starts with the unused-bits octet (00 in the example above),
      // which callers must skip themselves.
      return span.Slice(begin, count);
    }

    public static int ReadAsnInt(this Span<byte> bytes, ref int i)
    {
      int begin, count, bits;
      Span<byte> span = bytes.Slice(i);

      Asn1Tag tag = AsnDecoder.ReadEncodedValue(span, AsnEncodingRules.DER, out begin, out count, out bits);

      if (tag != Asn1Tag.Integer)
      {
        throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
      }

      i += bits;

      // Content octets are big-endian two's complement, as BouncyCastle's BigInteger(byte[])
      // expects, so 02 01 FF decodes to -1; IntValueExact throws if the value needs more than 32
      // bits.
      BigInteger b = new BigInteger(span.Slice(begin, count).ToArray());
      return b.IntValueExact;
    }

    public static BigInteger ReadAsnMpint(this Span<byte> bytes, ref int i)
    {
      int begin, count, bits;
      Span<byte> span = bytes.Slice(i);

      Asn1Tag tag = AsnDecoder.ReadEncodedValue(span, AsnEncodingRules.DER, out begin, out count, out bits);

      if (tag != Asn1Tag.Integer)
      {
        throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
      }

      i += bits;

      // Same decoding without the 32-bit limit; a modulus stored with a leading 00 octet stays
      // positive.
      BigInteger b = new BigInteger(span.Slice(begin, count).ToArray());
      return b;
    }

    public static Span<byte> ReadAsnOctetString(this Span<byte> bytes, ref int i)
    {
      int begin, count, bits;
      Span<byte> span = bytes.Slice(i);

      Asn1Tag tag = AsnDecoder.ReadEncodedValue(span, AsnEncodingRules.DER, out begin, out count, out bits);

      if (tag != Asn1Tag.ConstructedOctetString && tag != Asn1Tag.PrimitiveOctetString)
      {
        throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
      }

      i += bits;

      return span.Slice(begin, count);
    }

    public static String ReadAsnOid(this Span<byte> bytes, ref int i)
    {
      int count;
      // No tag check is needed here because ReadObjectIdentifier rejects any element not tagged as
      // an OID itself, and count covers the full element, so i lands on the next one.
      String oid = AsnDecoder.ReadObjectIdentifier(bytes.Slice(i), AsnEncodingRules.DER, out count);
      i += count;
      return oid;
    }

    public static Span<byte> ReadAsnSequence(this Span<byte> bytes, ref int i)
    {
      int begin, count, bits;
      Span<byte> span = bytes.Slice(i);

      Asn1Tag tag = AsnDecoder.ReadEncodedValue(span, AsnEncodingRules.DER, out begin, out count, out bits);

      if (tag != Asn1Tag.Sequence)
      {
        throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
      }

      // i moves past the whole sequence rather than into it; the returned content is walked with a
      // separate cursor starting at 0.
      i += bits;

      return span.Slice(begin, count);
    }

    // NOTE: This method will return an empty span if the id is not found
    public static Span<byte> ReadAsnSpecific(this Span<byte> bytes, int specificId, ref int i)
    {
      int begin, count, bits;
      Span<byte> span = bytes.Slice(i);

      Asn1Tag tag = AsnDecoder.ReadEncodedValue(span, AsnEncodingRules.DER, out begin, out count, out bits);

      // A tag of another class counts as corruption, but a context-specific tag with a different
      // number is treated as an absent optional field: i is left unchanged, so the caller can test
      // the next id at the same position.
      if (tag.TagClass != TagClass.ContextSpecific)
      {
        throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
      }
      else if (tag.TagValue != specificId)
      {
        return Span<byte>.Empty;
      }

      i += bits;

      return span.Slice(begin, count);
    }

    #endregion

    //////////////////////////////////////////////////////////////////////

    #region SSH

    public static ECPoint ReadSshEcpoint(this Span<byte> bytes, ECCurve curve, ref int i)
    {
      if (bytes.Length - i < 4)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      // The 4-byte prefix is big-endian; prefixes of 0x80000000 and above come back negative from
      // Unpack32 and are rejected by the length < 0 test.
      int length = bytes.Unpack32(i);
      i += 4;

      if (length < 0 || i + length > bytes.Length)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      // BouncyCastle decodes the blob as a point on the given curve; i passes the blob only after
      // DecodePoint returns.
      ECPoint q = curve.DecodePoint(bytes.Slice(i, length));
      i += length;
      return q;
    }

    public static byte ReadSshInt8(this Span<byte> bytes, ref int i)
    {
      if (bytes.Length - i < 1)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      byte value = bytes[i];
      ++i;
      return value;
    }

    public static int ReadSshInt32(this Span<byte> bytes, ref int i)
    {
      if (bytes.Length - i < 4)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      // Values above int.MaxValue come back negative because Unpack32 reinterprets the bits as
      // signed, so FF FF FF FF yields -1.
      int value = bytes.Unpack32(i);
      i += 4;
      return value;
    }

    public static long ReadSshInt64(this Span<byte> bytes, ref int i)
    {
      if (bytes.Length - i < 8)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      long value = bytes.Unpack64(i);
      i += 8;
      return value;
    }

    public static BigInteger ReadSshMpint(this Span<byte> bytes, ref int i)
    {
      if (bytes.Length - i < 4)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      int length = bytes.Unpack32(i);
      i += 4;

      if (length < 0 || i + length > bytes.Length)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      // SSH encodes zero as an empty mpint, handled here without building a BigInteger from an
      // empty array.
      if (length == 0)
      {
        return new BigInteger("0");
      }

      // The content is big-endian two's complement, so 00 80 is 128 while a lone 80 is -128.
      BigInteger b = new BigInteger(bytes.Slice(i, length).ToArray());
      i += length;
      return b;
    }

    // Use with caution! You should know your buffer life cycle
    public static Span<byte> ReadSshString(this Span<byte> bytes, ref int i)
    {
      if (bytes.Length - i < 4)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      int length = bytes.Unpack32(i);
      i += 4;

      if (length > MAX_STRING_SIZE)
      {
        throw new FailException(CompletionCode.FAIL_REACHED_LIMIT, "Expected SSH string is too big: " + length);
      }
      if (length < 0 || i + length > bytes.Length)
      {
        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
      }

      // The slice aliases the input buffer and nothing is copied, so the caller's buffer must stay
      // alive and unchanged while the span is used.
      Span<byte> span = bytes.Slice(i, length);
      i += length;

      return span;
    }

    public static String ReadSshUtf8String(this Span<byte> bytes, ref int i)
    {
      // Encoding.UTF8 substitutes the replacement character for invalid sequences instead of
      // throwing.
      return Encoding.UTF8.GetString(ReadSshString(bytes, ref i));
    }

    #endregion

    //////////////////////////////////////////////////////////////////////
    #region Endianness Conversion

    public static void Pack16(this Span<byte> bytes, int index, short value)
    {
      // AsBytes views value's own storage in machine byte order; copying from the highest index
      // down writes the most significant byte first on a little-endian machine, so Pack16(0,
      // 0x0102) stores 01 02.
      Span<byte> span = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));

      int i = 1;
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
    }

    public static void Pack32(this Span<byte> bytes, int index, int value)
    {
      Span<byte> span = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));

      // Same reversal over four bytes: 0x01020304 is stored as 01 02 03 04 from index onward.
      int i = 3;
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
    }

    public static void Pack64(this Span<byte> bytes, int index, long value)
    {
      Span<byte> span = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));

      // Eight bytes must fit from index onward; otherwise span indexing throws.
      int i = 7;
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
      bytes[index++] = span[i--];
    }

    public static short Unpack16(this Span<byte> bytes, int index)
    {
      short value = 0;
      Span<byte> span = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));

      // Mirror of Pack16: input bytes fill value's storage from the top index down, so 01 02 gives
      // 0x0102.
      int i = 1;
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];

      return value;
    }

    public static int Unpack32(this Span<byte> bytes, int index)
    {
      int value = 0;
      Span<byte> span = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));

      // For example 00 00 01 00 gives 256; four bytes must be readable from index, otherwise
      // indexing throws.
      int i = 3;
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];

      return value;
    }

    public static long Unpack64(this Span<byte> bytes, int index)
    {
      long value = 0;
      Span<byte> span = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));

      // Eight bytes are read big-endian in the same way; a first byte of 0x80 or more yields a
      // negative long.
      int i = 7;
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];
      span[i--] = bytes[index++];

      return value;
    }
    #endregion
  }
}
