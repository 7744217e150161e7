/*
 * Wraps another stream and XORs every byte passing through with a rolling key that starts at the
 * seed and grows by 7 modulo 255 after each byte. Write transforms into a reusable buffer before
 * passing it on, while Read transforms in place after reading. The same class therefore undoes its
 * own output when both ends use the same seed. Reads and writes advance one shared key, so bytes
 * must be processed in the same order on both ends.
 */
using System;
using System.IO;

internal class EncryptStream : Stream {
	private Stream stream;
	private int seed;
	private int cw;
	private const bool Encrypt = true;
	/// <summary>
	/// Grows to the largest write so far and is reused; it never shrinks.
	/// </summary>
	private byte[] internalBuffer = new byte[1];
	
	public EncryptStream(int _seed, Stream stream) {
		this.stream = stream;
		seed = _seed;
		cw = seed;
	}
	
	public override void Write(byte[] buffer, int offset, int count) {
		if (count > internalBuffer.Length) {
			internalBuffer = new byte[count];
		}
		for (int i = 0; i < count; i++) {
			// With seed 10 the first three bytes are XORed with 10, 17 and 24; the cast keeps the
			// low 8 bits.
			int scrambled = cw ^ buffer[offset + i];
			NextCW();
			internalBuffer[i] = (byte) scrambled;
		}
		stream.Write(internalBuffer, 0, count);
	}
	
	public override long Seek(long l, SeekOrigin SeekOrigin) {
		throw new NotSupportedException();
	}
	
	public override int Read(byte[] buffer, int offset, int count) {
		int read = stream.Read(buffer, offset, count);
		// Only bytes actually read are transformed, and the key advances once per byte, so short
		// reads keep the key in step.
		for (int i = offset; i < offset + read; i++) {
			int plain = buffer[i] ^ cw;
			NextCW();
			buffer[i] = (byte) plain;
		}
		return read;
	}
	
	private void NextCW() {
		cw += 7;
		// Example: 252 + 7 = 259, which wraps to 4.
		cw %= 255;
	}
	
	public override void SetLength(long len) {
		throw new NotSupportedException();
	}
	
	public override bool CanRead {
		get { return stream.CanRead; }
	}
	
	public override bool CanSeek {
		get { return false; }
	}
	
	public override bool CanWrite {
		get { return stream.CanWrite; }
	}
	
	public override long Length {
		get { return stream.Length; }
	}
	
	public override long Position {
		get { return stream.Position; }
		// Setting Position moves the inner stream but leaves the key where it is.
		set { stream.Position = value; }
	}
	
	public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state) {
		if (!CanRead) {
			throw new NotSupportedException();
		}
		return base.BeginRead(buffer, offset, count, callback, state);
	}
	
	public override int EndRead(IAsyncResult asyncResult) {
		return base.EndRead(asyncResult);
	}
	
	public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state) {
		if (!CanWrite) {
			throw new NotSupportedException();
		}
		return base.BeginWrite(buffer, offset, count, callback, state);
	}
	
	public override void EndWrite(IAsyncResult asyncResult) {
		base.EndWrite(asyncResult);
	}
	
	public override void Flush() {
		stream.Flush();
	}
	
	protected override void Dispose(bool disposing) {
		if (disposing) {
			// The wrapper owns the inner stream and disposes it too.
			stream.Dispose();
		}
		base.Dispose(disposing);
	}
}
