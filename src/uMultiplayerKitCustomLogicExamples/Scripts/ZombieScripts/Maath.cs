/*
 * Integer greatest common divisor and least common multiple, pairwise and folded over a params
 * array that must hold at least one value.
 */
using UnityEngine;

class Maath
{
	public static int GCD(int a, int b)
	{
		// Example: GCD(12, 18) goes to GCD(18, 12), then GCD(12, 6), then GCD(6, 0), which returns
		// 6.
		return b==0 ? a : GCD(b, a%b);
	}
	public static int GCD(params int[] numbers)
	{
		int result = numbers[0];
		int a = numbers[0];
		for (int i = 1; i < numbers.Length; i++)
		{
			result = GCD (a, numbers [i]);
			a = result;
		}
		return result;
	}
	public static int LCM(int a, int b)
	{
		return (a * b) / GCD(a, b);
	}

	public static int LCM(params int[] numbers)
	{
		int result = numbers[0];
		int a = numbers[0];
		for (int i = 1; i < numbers.Length; i++)
		{
			result = LCM (a, numbers [i]);
			a = result;
		}
		return result;
	}
}
