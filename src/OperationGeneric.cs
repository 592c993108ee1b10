/*
 * Maps an OperationGenericType to a GenericCompare<T> delegate that wraps one of the static
 * comparison helpers below. The ordering helpers are built on IComparable.CompareTo. Callers pick
 * an operation by its enum value, then invoke the returned delegate with two values.
 */
using System;

public class OperationGeneric<T> where T : IComparable {
	public OperationGeneric () { }
	
	/// <summary>
	/// Any enum value without a case leaves compare null, so the caller gets null rather than an
	/// exception.
	/// </summary>
	public static GenericCompare<T> InstanceGenericComparator(OperationGenericType operationGenericType)
	{
		GenericCompare<T> compare = null;
		switch (operationGenericType) {
		case OperationGenericType.greater_than:
			compare = new GenericCompare<T>(OperationGeneric<T>.GreaterThan);
			break;
		case OperationGenericType.greater_or_equal_than:
			compare = new GenericCompare<T>(OperationGeneric<T>.GreaterOrEqualThan);
			break;
		case OperationGenericType.less_than:
			compare = new GenericCompare<T>(OperationGeneric<T>.LessThan);
			break;
		case OperationGenericType.less_or_equal_than:
			compare = new GenericCompare<T>(OperationGeneric<T>.LessOrEqualThan);
			break;
		case OperationGenericType.equal:
			compare = new GenericCompare<T>(OperationGeneric<T>.Equal);
			break;
		case OperationGenericType.unequal:
			compare = new GenericCompare<T>(OperationGeneric<T>.Unequal);
			break;
		case OperationGenericType.always_true:
			compare = new GenericCompare<T>(OperationGeneric<T>.AlwaysTrue);
			break;
		case OperationGenericType.always_false:
			compare = new GenericCompare<T>(OperationGeneric<T>.AlwaysFalse);
			break;
		};
		return compare;
	}

	/// <summary>
	/// Only the sign of CompareTo matters: for the ints 5 and 3 it is positive, so GreaterThan is
	/// true. t1 must be non-null for reference types, because CompareTo is called on it.
	/// </summary>
	public static bool GreaterThan(T t1, T t2) { return t1.CompareTo(t2) > 0; }
	public static bool GreaterOrEqualThan(T t1, T t2) { return t1.CompareTo(t2) >= 0; }

	public static bool LessThan(T t1, T t2) { return t1.CompareTo(t2) < 0; }
	public static bool LessOrEqualThan(T t1, T t2) { return t1.CompareTo(t2) <= 0; }

	public static bool Equal(T t1, T t2) { return t1.CompareTo(t2) == 0; }
	/// <summary>
	/// Unequal is the negation of Equal.
	/// </summary>
	public static bool Unequal(T t1, T t2) { return !(t1.CompareTo(t2) == 0); }

	/// <summary>
	/// The constant operations ignore both arguments, so they accept null values too.
	/// </summary>
	public static bool AlwaysTrue(T t1, T t2) { return true; }
	public static bool AlwaysFalse(T t1, T t2) { return false; }
}
