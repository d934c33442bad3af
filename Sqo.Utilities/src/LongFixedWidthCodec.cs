/// <summary>
/// Encodes a long into length bytes with the least significant byte at offset, and decodes by
/// folding bytes from the last back to the first. For example, 0x0102 at length 2 writes 02 01 and
/// reads back as 0x0102. Any bytes beyond length are dropped.
/// </summary>
internal sealed class LongFixedWidthCodec : ByteCodecBase
{
    public LongFixedWidthCodec()
    {
    }

    public sealed override bool IsFixedSize()
    {
        return true;
    }

    public sealed override CodecKind GetCodecKind()
    {
        return CodecKind.Long;
    }

    protected override void WriteBytes(long value, int length, byte[] buffer, int offset)
    {
        for (int i = 0; i < length; i++)
        {
            buffer[i + offset] = (byte)(value & 255L);
            value >>= 8;
        }
    }

    protected override long ReadBytes(byte[] buffer, int offset, int length)
    {
        long result = 0L;
        for (int i = 0; i < length; i++)
        {
            result = result << 8 | buffer[offset + length - 1 - i];
        }
        return result;
    }
}
