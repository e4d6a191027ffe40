/*
 * Builds jagged two-dimensional arrays of T1Box, T2Box, T3Box, XORCascade and byte, one row
 * allocated at a time, so callers can index array[i][j] as if the array were rectangular. The five
 * methods follow the same pattern and share no state.
 */
using LandeRen.Foundation.Common.WhiteboxAES;

internal static class RectangularArrays
{
	/// <summary>
	/// A negative size1 returns null, and a negative size2 leaves every row null. Zero sizes are
	/// allowed: size1 = 0 gives an empty outer array. With size1 = 3 and size2 = 4, the result is
	/// three separate rows of four default elements.
	/// </summary>
	internal static T1Box[][] ReturnRectangularT1BoxArray(int size1, int size2)
	{
		T1Box[][] array;
		if (size1 > -1)
		{
			array = new T1Box[size1][];
			if (size2 > -1)
			{
				for (int i = 0; i < size1; i++)
				{
					array[i] = new T1Box[size2];
				}
			}
		}
		else
		{
			array = null;
		}
		return array;
	}

	internal static T2Box[][] ReturnRectangularT2BoxArray(int size1, int size2)
	{
		T2Box[][] array;
		if (size1 > -1)
		{
			array = new T2Box[size1][];
			if (size2 > -1)
			{
				for (int i = 0; i < size1; i++)
				{
					array[i] = new T2Box[size2];
				}
			}
		}
		else
		{
			array = null;
		}
		return array;
	}

	internal static T3Box[][] ReturnRectangularT3BoxArray(int size1, int size2)
	{
		T3Box[][] array;
		if (size1 > -1)
		{
			array = new T3Box[size1][];
			if (size2 > -1)
			{
				for (int i = 0; i < size1; i++)
				{
					array[i] = new T3Box[size2];
				}
			}
		}
		else
		{
			array = null;
		}
		return array;
	}

	internal static XORCascade[][] ReturnRectangularXORCascadeArray(int size1, int size2)
	{
		XORCascade[][] array;
		if (size1 > -1)
		{
			array = new XORCascade[size1][];
			if (size2 > -1)
			{
				for (int i = 0; i < size1; i++)
				{
					array[i] = new XORCascade[size2];
				}
			}
		}
		else
		{
			array = null;
		}
		return array;
	}

	/// <summary>
	/// Byte rows come back zero-filled, so an array from (2, 16) holds 32 zero bytes in two
	/// independent rows.
	/// </summary>
	internal static byte[][] ReturnRectangularByteArray(int size1, int size2)
	{
		byte[][] array;
		if (size1 > -1)
		{
			array = new byte[size1][];
			if (size2 > -1)
			{
				for (int i = 0; i < size1; i++)
				{
					array[i] = new byte[size2];
				}
			}
		}
		else
		{
			array = null;
		}
		return array;
	}
}
