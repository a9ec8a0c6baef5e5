using System;

/// <summary>
/// Random numbers for the game; the same seed always gives the same sequence, which the track
/// seed relies on.
/// </summary>
public class FastRandom
{
	static FastRandom instance = null;
	public static FastRandom Instance
	{
		get
		{
			if ( instance == null )
			{
				instance = new FastRandom();
			}
			return instance;
		}
	}

	Random random;

	public FastRandom()
	{
		this.random = new Random();
	}

	public FastRandom( int seed )
	{
		this.random = new Random( seed );
	}

	/// <summary>
	/// Never negative.
	/// </summary>
	public int Next()
	{
		return this.random.Next();
	}

	/// <summary>
	/// From lower up to, but not including, upper.
	/// </summary>
	public int Next( int lower, int upper )
	{
		return this.random.Next( lower, upper );
	}

	/// <summary>
	/// In 0 up to, but not including, 1.
	/// </summary>
	public double NextDouble()
	{
		return this.random.NextDouble();
	}
}
