/// <summary>
/// Compares two values (see OperationGeneric&lt;T&gt;).
/// </summary>
public delegate bool GenericCompare<T>(T t1, T t2);
