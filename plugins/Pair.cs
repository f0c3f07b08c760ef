/*
 * Immutable two-value tuple with value equality. Equals and GetHashCode compare both components
 * through the default equality comparers, and ToString formats them with a pattern from
 * StringTable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<T0, T1>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	public T0 First => this.first;

	public T1 Second => this.second;

	[DebuggerHidden]
	public Pair(T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		Pair<T0, T1> other = obj as Pair<T0, T1>;
		// Operator != is not overloaded here, so this is a reference check: the same instance is
		// equal at once, and a null or differently typed obj fails the null test below.
		if (this != other)
		{
			if (other != null && EqualityComparer<T0>.Default.Equals(this.first, other.first))
			{
				return EqualityComparer<T1>.Default.Equals(this.second, other.second);
			}
			return false;
		}
		return true;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// For component hashes 1 and 2 this gives (6 + 1) * 3 + 2 = 23; null components hash as 0
		// through the default comparer.
		return (2 * 3 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * 3 + EqualityComparer<T1>.Default.GetHashCode(this.second);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		// Null components are passed as null, which string.Format renders as empty text.
		return string.Format(null, StringTable.Text(37053), this.first?.ToString(), this.second?.ToString());
	}
}
