using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One pluggable AI routine. AIBase loads it with the event that chose it, begins it on the actor
/// and steps it once a frame until MoveNext returns false or a higher priority ends it.
/// </summary>
public abstract class LBFBehaviour
{
	public int Priority { get; private set; }

	/// <summary>
	/// Sees every injection before the actor does; AddSFXTo adds its sounds here.
	/// </summary>
	public System.Action<Hashtable> OnInject;

	protected AIBase Actor;
	protected BehaviourEvent Event;
	Stack<IEnumerator> Steps = new Stack<IEnumerator>();
	LBFBehaviour Inner;

	public LBFBehaviour(int priority)
	{
		Priority = priority;
	}

	public virtual void LoadBehaviour(BehaviourEvent e)
	{
		Event = e;
	}

	public virtual void BeginRoutine(AIBase actor)
	{
		Actor = actor;
		Steps.Clear();
		Steps.Push(Run());
	}

	/// <summary>
	/// Runs the routine to its next yield; a yielded IEnumerator runs inside it until done.
	/// </summary>
	public virtual bool MoveNext()
	{
		while (Steps.Count > 0)
		{
			IEnumerator top = Steps.Peek();
			bool more = top.MoveNext();
			// A step may end or restart its own routine (an injection that cuts it off); then this run is over.
			if (Steps.Count == 0 || Steps.Peek() != top)
				return Steps.Count > 0;
			if (!more)
				Steps.Pop();
			else if (top.Current is IEnumerator)
				Steps.Push((IEnumerator)top.Current);
			else
				return true;
		}
		EndRoutine();
		return false;
	}

	/// <summary>
	/// Called when the routine ends, finished or cut off; undoes what it holds.
	/// </summary>
	public virtual void EndRoutine()
	{
		Steps.Clear();
		if (Inner != null)
			Inner.EndRoutine();
		Inner = null;
	}

	protected abstract IEnumerator Run();

	protected void Inject(Hashtable Injection)
	{
		if (OnInject != null)
			OnInject(Injection);
		Actor.InjectBehaviour(Injection);
	}

	/// <summary>
	/// Runs another behaviour as part of this one, with this one's event and actor.
	/// </summary>
	protected IEnumerator RunInner(LBFBehaviour inner)
	{
		Inner = inner;
		inner.LoadBehaviour(Event);
		inner.BeginRoutine(Actor);
		while (inner.MoveNext())
			yield return null;
		Inner = null;
	}

	protected static IEnumerator Wait(float seconds)
	{
		for (; seconds > 0; seconds -= TimeController.DeltaTime(TimeController.AI))
			yield return null;
	}

	public override string ToString()
	{
		return GetType().Name + "(" + Priority + ")";
	}
}
