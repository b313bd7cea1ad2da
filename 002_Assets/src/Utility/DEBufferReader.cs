/*
 * Reads values one after another from a byte array. A single cursor, pos, advances by the size of
 * each read, so reads must follow the order in which the data was written, and ResetCursor starts
 * again from the beginning. No read checks bounds before indexing except the length-prefixed
 * string read, so running past the end throws IndexOutOfRangeException.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Net.Sockets;

public class DEBufferReader {

	byte[] buffer;
	int pos;

	/// <summary>
	/// This is reused by every UTF-8 read and cleared at its start, so the buffer is not
	/// reallocated per string.
	/// </summary>
	List<byte> tmp = new List<byte>();
	byte[] _tmp4Bytes;
	/// <summary>
	/// This 4-byte scratch array is created on first use and needed only by ReadFloat on big-endian
	/// hosts.
	/// </summary>
	byte[] tmp4Bytes {
		get {
			if (this._tmp4Bytes != null) { return this._tmp4Bytes; }
			this._tmp4Bytes = new byte[4];
			return this._tmp4Bytes;
		}
	}


	public DEBufferReader(byte[] buffer) {

		this.buffer = buffer;
		this.pos = 0;
	}

	public void ResetCursor() {
		pos = 0;
	}

	public string ReadStringStoredAsUTF8() {

		this.tmp.Clear();

		// This collects bytes up to a zero terminator or the end of the buffer. For example, bytes
		// 'h','i',0 give "hi" with pos ending at 3.
		while (pos < this.buffer.Length && this.buffer[pos] != 0) {
			this.tmp.Add(this.buffer[this.pos]);
			this.pos++;
		}

        // This steps past the terminator. If the loop stopped at the buffer end, pos ends one past
        // the last byte, and any later read throws.
        pos++;

		return System.Text.Encoding.UTF8.GetString(this.tmp.ToArray(), 0, this.tmp.Count);
	}


	// buffer contains a string store in Unicode format with a
	// length prefix (as int)
    public string ReadStringStoredAsUnicode() {

        // The prefix counts bytes, not chars, and is decoded with ReadInt's byte order. A prefix
        // of 6 yields three chars.
        int length = this.ReadInt();

        // This rejects negative lengths and lengths beyond the remaining bytes before any byte is
        // consumed, although the four prefix bytes have already been read.
        if (length < 0 || length > this.buffer.Length - this.pos) {
            throw new IndexOutOfRangeException("String length " + length + " exceeds remaining buffer size.");
        }

        byte[] readBytes = new byte[length];
        for (int i = 0; i < readBytes.Length; i++) {
            readBytes[i] = this.buffer[this.pos];
            this.pos++;
        }

        char[] chars = new char[readBytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(readBytes, 0, chars, 0, readBytes.Length);

        return new string(chars);
    }




    public int ReadInt() {
        int data = 0;

        // The branch inverts host order. On a little-endian host the four bytes are taken as
        // big-endian, so 00 00 01 02 gives 258, and on a big-endian host they are taken as
        // little-endian.
        if (BitConverter.IsLittleEndian) {

            uint b1 = this.buffer[this.pos + 0],
                    b2 = this.buffer[this.pos + 1],
                    b3 = this.buffer[this.pos + 2],
                    b4 = this.buffer[this.pos + 3];
            b1 = (((b1 << 24) | (b2 << 16)) |
                    (b3 << 8)) | b4;
            data = (int)b1;


        } else {
            uint b1 = this.buffer[this.pos + 0],
                    b2 = this.buffer[this.pos + 1],
                    b3 = this.buffer[this.pos + 2],
                    b4 = this.buffer[this.pos + 3];
            b1 = ((b1 | (b2 << 8)) |
                    (b3 << 16)) | (b4 << 24);
            data = (int)b1;
        }

        // The cursor moves only after all four bytes were indexed, so a short buffer throws with
        // pos unchanged.
        this.pos += 4;

        return data;
    }

    public long ReadLong() {

        long data = 0;
        // This uses the same host-inverted order as ReadInt, over eight bytes. On a little-endian
        // host, bytes 00 00 00 00 00 00 01 00 give 256.
        if (BitConverter.IsLittleEndian) {

            ulong b1 = (ulong)this.buffer[this.pos + 0];
            ulong b2 = (ulong)this.buffer[this.pos + 1];
            ulong b3 = (ulong)this.buffer[this.pos + 2];
            ulong b4 = (ulong)this.buffer[this.pos + 3];
            ulong b5 = (ulong)this.buffer[this.pos + 4];
            ulong b6 = (ulong)this.buffer[this.pos + 5];
            ulong b7 = (ulong)this.buffer[this.pos + 6];
            ulong b8 = (ulong)this.buffer[this.pos + 7];

            data = (long)((b1 << 56) |
                (b2 << 48) |
                (b3 << 40) |
                (b4 << 32) |
                (b5 << 24) |
                (b6 << 16) |
                (b7 << 8) |
                 b8);


        } else {
            ulong b1 = (ulong)this.buffer[this.pos + 0];
            ulong b2 = (ulong)this.buffer[this.pos + 1];
            ulong b3 = (ulong)this.buffer[this.pos + 2];
            ulong b4 = (ulong)this.buffer[this.pos + 3];
            ulong b5 = (ulong)this.buffer[this.pos + 4];
            ulong b6 = (ulong)this.buffer[this.pos + 5];
            ulong b7 = (ulong)this.buffer[this.pos + 6];
            ulong b8 = (ulong)this.buffer[this.pos + 7];

            data = (long)( b1 |
                (b2 << 8) |
                (b3 << 16) |
                (b4 << 24)|
                (b5 << 32) |
                (b6 << 40) |
                (b7 << 48) |
                (b8 << 56));

        }

        this.pos += 8;

        return data;
    }


    public float ReadFloat() {

        float value;

        // Unlike ReadInt, floats are always decoded as little-endian. Big-endian hosts copy and
        // reverse the bytes first, and little-endian hosts read in place.
        if (!BitConverter.IsLittleEndian) {
            for (int i = 0; i < this.tmp4Bytes.Length; i++) {
                this.tmp4Bytes[i] = this.buffer[this.pos + i];
            }

            Array.Reverse(tmp4Bytes);
            value = BitConverter.ToSingle(tmp4Bytes, 0);

        } else {
            value = BitConverter.ToSingle(buffer, pos);
        }

        // As with ReadInt, the advance happens only after a successful read.
        this.pos += 4;

        return value;
    }

    public byte ReadByte() {
        // The post-increment returns the byte at the current position and then moves past it.
        return this.buffer[pos++];
    }


}
