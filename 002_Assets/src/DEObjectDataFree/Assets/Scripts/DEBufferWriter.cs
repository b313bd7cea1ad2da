/*
 * Appends values to a growing byte buffer and hands them out as an exact-length copy. Writers come
 * from a shared, locked pool: a caller takes one with Get, writes, copies the bytes out with
 * GetBytes and returns it with Release, which only rewinds the position.
 */
using System;
using System.Collections.Generic;
using System.Text;

// Writes the byte layout that DEBufferReader reads: ints and longs in the reader's byte order,
// little-endian floats, UTF-8 strings ending in 0, UTF-16 strings as a byte length and host-order chars.
public class DEBufferWriter
{
	public class Buffer
	{
		public byte[] bytes = new byte[256];
		public int nextPos;
		
		public void Add(byte b)
		{
			// A full array doubles, so 256 bytes grow to 512, then 1024; bytes past nextPos are
			// left from earlier use and are not output.
			if(nextPos == bytes.Length)
				Array.Resize<byte>(ref bytes, bytes.Length*2);
			bytes[nextPos++] = b;
		}
		
		public void SetByteAtPos(int pos, byte b)
		{
			bytes[pos] = b;
		}
	}
	
	static Stack<DEBufferWriter> pool = new Stack<DEBufferWriter>();
	
	Buffer buffer = new Buffer();
	
	
	public static DEBufferWriter Get()
	{
		lock(pool)
		{
			return pool.Count > 0 ? pool.Pop() : new DEBufferWriter();
		}
	}
	
	
	public static void Release(DEBufferWriter writer)
	{
		writer.buffer.nextPos = 0;
		lock(pool)
		{
			pool.Push(writer);
		}
	}
	
	
	public static bool CanBeRepresentedAsUTF8(string s)
	{
		if(s == null)
			return true;
		
		for(int i=0; i<s.Length; ++i)
		{
			// A '\0' would end the string early for the reader, and any surrogate char, even one
			// of a valid pair, rules the string out; null passes because AddStringAsUTF8 writes it
			// as the terminator alone.
			if(s[i] == '\0' || char.IsSurrogate(s[i]))
				return false;
		}
		return true;
	}
	
	
	public Buffer GetBuffer()
	{
		return buffer;
	}
	
	
	public byte[] GetBytes()
	{
		byte[] bytes = new byte[buffer.nextPos];
		System.Buffer.BlockCopy(buffer.bytes, 0, bytes, 0, buffer.nextPos);
		return bytes;
	}
	
	
	public void AddByte(byte b)
	{
		buffer.Add(b);
	}
	
	
	public void AddInt(int i)
	{
		AddBytesInReaderOrder(BitConverter.GetBytes(i));
	}
	
	
	public void AddLong(long l)
	{
		AddBytesInReaderOrder(BitConverter.GetBytes(l));
	}
	
	
	public void AddFloat(float f)
	{
		byte[] bytes = BitConverter.GetBytes(f);
		if(!BitConverter.IsLittleEndian)
			Array.Reverse(bytes);
		for(int i=0; i<bytes.Length; ++i)
			buffer.Add(bytes[i]);
	}
	
	
	public void AddStringAsUTF8(string s)
	{
		if(s != null)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			for(int i=0; i<bytes.Length; ++i)
				buffer.Add(bytes[i]);
		}
		buffer.Add(0);
	}
	
	
	public void AddStringAsUnicode(string s)
	{
		// The prefix counts bytes, two per char: "ab" writes 4 followed by four bytes. Unlike
		// AddStringAsUTF8, there is no null branch here.
		byte[] bytes = new byte[s.Length * sizeof(char)];
		System.Buffer.BlockCopy(s.ToCharArray(), 0, bytes, 0, bytes.Length);
		AddInt(bytes.Length);
		for(int i=0; i<bytes.Length; ++i)
			buffer.Add(bytes[i]);
	}
	
	
	// DEBufferReader reads ints and longs in the order opposite to the host's.
	void AddBytesInReaderOrder(byte[] hostOrderBytes)
	{
		for(int i=hostOrderBytes.Length-1; i>=0; --i)
			buffer.Add(hostOrderBytes[i]);
	}
}
