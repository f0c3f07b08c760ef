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
		if ((object)this != (object)other)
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
		return (2 * 3 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * 3 + EqualityComparer<T1>.Default.GetHashCode(this.second);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		string format = StringTable.Text(37053);
		object[] array = new object[2];
		T0 val = this.first;
		array[0] = ((object)val != null) ? val.ToString() : null;
		T1 val2 = this.second;
		array[1] = ((object)val2 != null) ? val2.ToString() : null;
		return string.Format(null, format, array);
	}
}
