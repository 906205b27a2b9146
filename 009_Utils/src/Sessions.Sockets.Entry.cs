/// <summary>
/// Holds one mutable view of a socket byte buffer: the array, a starting offset, a current position
/// that starts at that offset, a length, and an owner.
/// </summary>
internal sealed class SocketBufferEntry {
  private p owner;
  private byte[] buffer;
  private int offset;
  private int position;
  private int length;

  /// <summary>
  /// Parameter order differs from field order: d is the length, and e is both the offset and the
  /// starting position.
  /// </summary>
  public SocketBufferEntry(byte[] c, int d, int e, p n) {
    buffer = c;
    length = d;
    offset = e;
    position = e;
    owner = n;
  }

  public p GetOwner() => this.owner;

  public void SetOwner(p c) {
    owner = c;
  }

  public byte[] GetBuffer() => this.buffer;

  public void SetBuffer(byte[] c) {
    buffer = c;
  }

  public int GetOffset() => this.offset;

  public void SetOffset(int c) {
    offset = c;
  }

  public int GetPosition() => this.position;

  public void SetPosition(int c) {
    position = c;
  }

  public int GetLength() => this.length;

  public void SetLength(int c) {
    length = c;
  }
}
