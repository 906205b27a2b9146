namespace Utils.Common;

using System;
using System.Threading;



/// <summary>Генератор идентификаторов</summary>
public class IdGenerator : IIdGenerator
{
	private long _startId;

	/// <summary>Генератор идентификаторов</summary>
	/// <param name="id">Начальный идентификатор</param>
	public IdGenerator(long id)
	{
		// Only the public constructor checks the sign; Reset accepts any value, including a
		// negative one.
		if (id < 0)
			throw new ArgumentOutOfRangeException(nameof(id));

		_startId = id;
	}

	/// <summary>Создание экземпляра <see cref="IdGenerator">Генератора идентификаторов</see></summary>
	public IdGenerator() : this((uint)(DateTime.Now - DateTime.Today).TotalMilliseconds) { }

	/// <summary>Сбросить счетчик</summary>
	/// <param name="startId">Новый начальный идентификатор</param>
	public void Reset(long startId)
	{
		_startId = startId;
	}

	/// <summary>Получить следующий <see cref="long">64-х битный</see> идентификатор</summary>
	/// <returns><see cref="long">64-х битный</see> идентификатор </returns>
	public long GetLong()
	{
		// Atomic increment makes ids unique across threads; the first id is seed + 1, e.g. a seed
		// of 100 gives 101.
		return Interlocked.Increment(ref _startId);
	}

	/// <summary>Получить <see cref="int">32-х битный</see> идентификатор</summary>
	/// <returns><see cref="int">32-х битный</see> идентификатор</returns>
	public int GetInt()
	{
		// Truncates to the low 32 bits, so past int.MaxValue the result wraps to negative numbers
		// and can repeat earlier ints.
		return (int)GetLong();
	}
	
	/// <summary>Получить следующий <see cref="uint">32-х битный</see> идентификатор</summary>
	/// <returns><see cref="uint">32-х битный</see> идентификатор</returns>
	public uint GetUint()
	{
		return (uint) GetLong();
	}

	/// <summary>Получить идентификатор в виде строкового значения</summary>
	/// <returns>Идентификатор в виде строкового значения</returns>
	public string GetString()
	{
		return GetLong().ToInvariantString();
	}
}
