/// <summary>
/// The comparisons OperationGeneric&lt;T&gt; makes.
/// </summary>
public enum OperationGenericType
{
	greater_than,
	greater_or_equal_than,
	less_than,
	less_or_equal_than,
	equal,
	unequal,
	always_true,
	always_false
}
