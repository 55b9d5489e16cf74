using System.Collections;
using UnityEngine;

/// <summary>
/// Wraps an AsyncOperation with the share of overall progress it covers. It can be yielded
/// directly (it runs until the operation is done) or through Waiter.
/// </summary>
public class AsyncOperationEO : EnumeratorObject, IEnumerator {
	AsyncOperation Operation;
	float ProgressStart, ProgressSpan;

	public AsyncOperationEO(AsyncOperation op) : this(op, 0, 1) { }

	public AsyncOperationEO(AsyncOperation op, float progressStart, float progressSpan) {
		Operation = op;
		ProgressStart = progressStart;
		ProgressSpan = progressSpan;
	}

	public override object Waiter { get { return Operation; } }

	public float Progress { get { return ProgressStart + ProgressSpan * Operation.progress; } }

	public object Current { get { return null; } }
	public bool MoveNext() { return !Operation.isDone; }
	public void Reset() { }
}
