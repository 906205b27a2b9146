/*
 * Holds one socket session's outgoing buffers in a fixed window of slots inside an array shared
 * with other queues, exposed through list members whose mutators throw. Writers add with Enqueue,
 * which succeeds only while the queue is unlocked and the caller's sequence id matches. A partial
 * send is consumed from the front with TrimStart, and Clear empties the window, relocks it and
 * bumps the sequence id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Utils.Common.Network.Sessions.Sockets;

/// <summary>
/// Role of the socket-data pools (SocketDataQueuePool).
/// </summary>
internal interface ISocketDataQueuePool
{
}

/// <summary>
/// Send queue of a socket session over capacity slots of an array shared by its pool segment
/// (SocketDataQueuePool); the list itself is handed to SocketAsyncEventArgs.BufferList.
/// </summary>
internal sealed class SocketDataQueue : ISocketDataQueue
{
    private readonly object sync = new object();
    private readonly ArraySegment<byte>[] buffers;
    private readonly int start;
    private readonly int capacity;
    /// <summary>
    /// Index of the first live item relative to start; it only grows in TrimStart and returns to 0
    /// in Clear, so consumed slots are not reused before a Clear.
    /// </summary>
    private int head;
    private int count;
    /// <summary>
    /// Starts locked, so a new queue refuses Enqueue until Unlock is called.
    /// </summary>
    private bool locked = true;
    private ushort sequenceId;

    public SocketDataQueue(ArraySegment<byte>[] buffers, int start, int capacity)
    {
        this.buffers = buffers;
        this.start = start;
        this.capacity = capacity;
    }

    public ushort SequenceId => this.sequenceId;

    public int Count => this.count;

    public bool IsReadOnly => this.locked;

    public ArraySegment<byte> this[int index]
    {
        get
        {
            if (index < 0 || index >= this.count)
                throw new ArgumentOutOfRangeException(nameof(index));

            // Index is relative to head, so 0 is the oldest item still queued.
            return this.buffers[this.start + this.head + index];
        }
        set { throw new NotSupportedException(); }
    }

    public void Lock()
    {
        lock (this.sync)
            this.locked = true;
    }

    public void Unlock()
    {
        lock (this.sync)
            this.locked = false;
    }

    public EnqueueDataResultCodes Enqueue(ArraySegment<byte> item, ushort sequenceId)
    {
        lock (this.sync)
        {
            // A stale sequence id is reported before ReadOnly or Full.
            if (sequenceId != this.sequenceId)
                return EnqueueDataResultCodes.WrongSequenceId;

            if (this.locked)
                return EnqueueDataResultCodes.ReadOnly;

            // Example: capacity 4 with three items; after TrimStart drops one, head is 1 and count
            // 2, so one more Enqueue fits before 1 + 3 reaches 4.
            if (this.head + this.count >= this.capacity)
                return EnqueueDataResultCodes.Full;

            this.buffers[this.start + this.head + this.count] = item;
            this.count++;
            return EnqueueDataResultCodes.Ok;
        }
    }

    /// <summary>
    /// Drops the first sent bytes after a partial send.
    /// </summary>
    public void TrimStart(int offset)
    {
        lock (this.sync)
        {
            // Example: items of 100 and 50 bytes and offset 120: the first is dropped leaving 20,
            // then the second becomes a 30-byte slice starting 20 bytes in. An offset equal to an
            // item's length drops it whole.
            while (offset > 0 && this.count > 0)
            {
                int index = this.start + this.head;
                ArraySegment<byte> first = this.buffers[index];
                if (offset < first.Count)
                {
                    this.buffers[index] = new ArraySegment<byte>(first.Array, first.Offset + offset, first.Count - offset);
                    return;
                }

                offset -= first.Count;
                this.buffers[index] = default(ArraySegment<byte>);
                this.head++;
                this.count--;
            }
        }
    }

    /// <summary>
    /// Empties and locks the queue and starts a new sequence, so writers holding the old one fail.
    /// </summary>
    public void Clear()
    {
        lock (this.sync)
        {
            // Clears only this queue's own slots of the shared array.
            Array.Clear(this.buffers, this.start, this.capacity);
            this.head = 0;
            this.count = 0;
            this.locked = true;
            this.sequenceId++;
        }
    }

    public int IndexOf(ArraySegment<byte> item)
    {
        for (int i = 0; i < this.count; i++)
            if (this[i].Equals(item))
                return i;

        return -1;
    }

    public bool Contains(ArraySegment<byte> item) => this.IndexOf(item) >= 0;

    public void CopyTo(ArraySegment<byte>[] array, int arrayIndex)
    {
        Array.Copy(this.buffers, this.start + this.head, array, arrayIndex, this.count);
    }

    public IEnumerator<ArraySegment<byte>> GetEnumerator()
    {
        for (int i = 0; i < this.count; i++)
            yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    /// <summary>
    /// Mutating list members all throw; items only enter through Enqueue and leave through
    /// TrimStart or Clear.
    /// </summary>
    public void Add(ArraySegment<byte> item) => throw new NotSupportedException();

    public void Insert(int index, ArraySegment<byte> item) => throw new NotSupportedException();

    public bool Remove(ArraySegment<byte> item) => throw new NotSupportedException();

    public void RemoveAt(int index) => throw new NotSupportedException();
}
