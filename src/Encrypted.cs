using System;

namespace ProtectedVaribles
{
	/// <summary>
	/// Keeps a value XORed with a random key of its own, so the plain number is never stored.
	/// Converts to and from the plain type; int and bool are used.
	/// </summary>
	public struct Encrypted<T>
	{
		private static readonly Random random = new Random();

		private readonly long key;
		private readonly long masked;

		private Encrypted(T value)
		{
			lock (random)
			{
				key = random.NextInt64();
			}
			masked = Convert.ToInt64(value) ^ key;
		}

		public static implicit operator Encrypted<T>(T value)
		{
			return new Encrypted<T>(value);
		}

		public static implicit operator T(Encrypted<T> value)
		{
			return (T)Convert.ChangeType(value.masked ^ value.key, typeof(T));
		}

		public override string ToString()
		{
			return ((T)this).ToString();
		}
	}
}
