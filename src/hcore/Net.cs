using System;

namespace hcore
{
    /// <summary>
    /// A growable byte buffer; length counts the bytes in use.
    /// </summary>
    public class NetBuffer
    {
        public byte[] buffer;
        public int length;

        public NetBuffer(int capacity)
        {
            buffer = new byte[capacity];
        }

        /// <summary>
        /// Leaves buffer exactly size bytes long, keeping what fits.
        /// </summary>
        public void Resize(int size)
        {
            Array.Resize(ref buffer, size);
        }
    }

    /// <summary>
    /// Appends at the buffer's length, growing it as needed.
    /// </summary>
    public class NetOutStream
    {
        private NetBuffer _buffer;

        public NetOutStream(NetBuffer buffer)
        {
            _buffer = buffer;
        }

        public void WriteByte(byte b)
        {
            if (_buffer.length == _buffer.buffer.Length)
            {
                _buffer.Resize(Math.Max(16, _buffer.buffer.Length * 2));
            }
            _buffer.buffer[_buffer.length++] = b;
        }

        /// <summary>
        /// A variable-length count: seven bits a byte, the high bit set while more follow.
        /// </summary>
        public void WriteCount(int count)
        {
            WriteULong((uint)count);
        }

        public void WriteULong(ulong value)
        {
            while (value >= 0x80)
            {
                WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            WriteByte((byte)value);
        }

        public void Write(byte[] data)
        {
            foreach (byte b in data)
            {
                WriteByte(b);
            }
        }
    }

    /// <summary>
    /// Reads from the start of the buffer up to its length.
    /// </summary>
    public class NetInStream
    {
        private NetBuffer _buffer;
        private int _offset;

        public NetInStream(NetBuffer buffer)
        {
            _buffer = buffer;
        }

        public byte ReadByte()
        {
            if (_offset >= _buffer.length)
            {
                throw new InternerErrorException("read past the end of the stream");
            }
            return _buffer.buffer[_offset++];
        }

        public int ReadCount()
        {
            return (int)ReadULong();
        }

        public ulong ReadULong()
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadByte();
                value |= (ulong)(b & 0x7f) << shift;
                if (b < 0x80)
                {
                    return value;
                }
            }
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || _offset + count > _buffer.length)
            {
                throw new InternerErrorException("read past the end of the stream");
            }
            byte[] data = new byte[count];
            Array.Copy(_buffer.buffer, _offset, data, 0, count);
            _offset += count;
            return data;
        }

        public int GetReadOffset()
        {
            return _offset;
        }

        public NetBuffer GetBuffer()
        {
            return _buffer;
        }
    }
}
