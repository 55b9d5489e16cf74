using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The events actors react to and the behaviours they register for them (AIBase.AddBehaviour).
/// A behaviour's first argument is its priority; it acts on the actor through InjectBehaviour.
/// </summary>
public static class BehaviourDefinitions
{
	/// <summary>
	/// AIBase raises the AudioStun and Death names, the actors register RecieveStun and the KillMe
	/// names, so each such name shares its value with the one it answers.
	/// </summary>
	public enum Type
	{
		FacePatrolDirection,
		PatrolToTarget,
		FoundFootPrint,
		StateChangeToIdle,
		StateChangeToSeekFromIdle,
		StateChangeToSeekFromChase,
		StateChangeToChase,
		SeeRunner,
		SeekTarget,
		ChaseTarget,
		HearAudio,
		HearAudioInChase,
		DecoyAudio,
		CanSeeHulk,
		KillPlayer,
		ReportFromNative,
		ReportFromHeli,
		AudioStun, RecieveStun = AudioStun,
		Death, KillMe = Death, KillMeOnSpikes = Death,
		DeathByPitfall, KillMeFallDeath = DeathByPitfall, KillMeOnPitFall = DeathByPitfall,
		DeathByBearTrap, KillMeBearTrap = DeathByBearTrap, KillMeOnBearTrap = DeathByBearTrap,
		DeathByHulk, KillMePop = DeathByHulk, KillMeOnBallFall = DeathByHulk,
		DeathByShout, KillMeBlastOff = DeathByShout, KillMeOnSpin = DeathByShout
	}

	/// <summary>
	/// Adds "SetRotation" turning the actor toward p on the ground plane.
	/// </summary>
	static Hashtable Face(AIBase actor, Vector3 p, Hashtable h)
	{
		p -= actor.transform.position;
		p.y = 0;
		if (p != Vector3.zero)
			h.Add("SetRotation", p);
		return h;
	}

	/// <summary>
	/// Turns a step toward the euler rotation held in the event's position.
	/// </summary>
	public class RotateToDirection : LBFBehaviour
	{
		public RotateToDirection(int priority) : base(priority) { }

		protected override IEnumerator Run()
		{
			Inject(new Hashtable { { "Rotation", Event.position } });
			yield break;
		}
	}

	/// <summary>
	/// Heads for the event's position at speed. A pressure cap of 0 or more also sets the pressure
	/// to it, so a footprint makes a dog suspicious yet leaves it idle; below 0 leaves pressure be.
	/// </summary>
	public class MovetoTarget : LBFBehaviour
	{
		float Speed, PressureCap;

		public MovetoTarget(int priority, float speed, float pressureCap = -1) : base(priority)
		{
			Speed = speed;
			PressureCap = pressureCap;
		}

		protected override IEnumerator Run()
		{
			Hashtable h = new Hashtable { { "Speed", Speed }, { "Path", Event.position } };
			if (PressureCap >= 0)
				h.Add("SetPressure", PressureCap);
			Inject(h);
			yield break;
		}
	}

	public class SetAnimTrigger : LBFBehaviour
	{
		string Trigger;

		public SetAnimTrigger(int priority, string trigger) : base(priority)
		{
			Trigger = trigger;
		}

		protected override IEnumerator Run()
		{
			Inject(new Hashtable { { "Anim", Trigger } });
			yield break;
		}
	}

	/// <summary>
	/// A heard sound: adds its pressure (the event's tag) times scale, fires the trigger, if any,
	/// and with goToSound makes the sound's position the place to search.
	/// </summary>
	public class RecieveAudioRing : LBFBehaviour
	{
		float Scale;
		bool GoToSound;
		string Trigger;

		public RecieveAudioRing(int priority, float scale, bool goToSound, string trigger) : base(priority)
		{
			Scale = scale;
			GoToSound = goToSound;
			Trigger = trigger;
		}

		protected override IEnumerator Run()
		{
			Hashtable h = new Hashtable { { "Pressure", (float)Event.tag * Scale } };
			if (!string.IsNullOrEmpty(Trigger))
				h.Add("Anim", Trigger);
			if (GoToSound)
			{
				h.Add("VT", Event.position);
				h.Add("Path", Event.position);
			}
			Inject(h);
			yield break;
		}
	}

	/// <summary>
	/// Wraps a behaviour: whenever its injection holds injectKey, one of the sounds goes with it
	/// under injectKey + "SFX" ("AnimSFX" plays as the animation fires).
	/// </summary>
	public class AddSFXTo : LBFBehaviour
	{
		LBFBehaviour Wrapped;

		public AddSFXTo(LBFBehaviour inner, string injectKey, string[] sfx) : base(inner.Priority)
		{
			Wrapped = inner;
			inner.OnInject += (h) => {
				if (h.Contains(injectKey))
					h[injectKey + "SFX"] = sfx;
			};
		}

		protected override IEnumerator Run()
		{
			return RunInner(Wrapped);
		}
	}

	/// <summary>
	/// Runs the option whose index the condition gives.
	/// </summary>
	public class DetermineBehaviourOnCondition : LBFBehaviour
	{
		Func<int> Condition;
		LBFBehaviour[] Options;

		public DetermineBehaviourOnCondition(int priority, Func<int> condition, params LBFBehaviour[] options) : base(priority)
		{
			Condition = condition;
			Options = options;
		}

		protected override IEnumerator Run()
		{
			return RunInner(Options[Condition()]);
		}
	}

	/// <summary>
	/// A behaviour that holds only while its condition does.
	/// </summary>
	public abstract class SubStateLock : LBFBehaviour
	{
		public delegate bool GetBool();

		GetBool Lock;

		public SubStateLock(int priority, GetBool lockWhile) : base(priority)
		{
			Lock = lockWhile;
		}

		public override bool MoveNext()
		{
			if (Lock())
				return base.MoveNext();
			EndRoutine();
			return false;
		}
	}

	/// <summary>
	/// Stops and cowers, turned to the event's position when faceSource.
	/// </summary>
	public class Cower : SubStateLock
	{
		bool FaceSource;

		public Cower(int priority, GetBool lockWhile, bool faceSource) : base(priority, lockWhile)
		{
			FaceSource = faceSource;
		}

		protected override IEnumerator Run()
		{
			Hashtable h = new Hashtable { { "ClearP", true } };
			Inject(FaceSource ? Face(Actor, Event.position, h) : h);
			if (Actor.Anim)
				Actor.Anim.SetBool(AIBase.CowerHash, true);
			while (true)
				yield return null;
		}

		public override void EndRoutine()
		{
			base.EndRoutine();
			if (Actor.Anim)
				Actor.Anim.SetBool(AIBase.CowerHash, false);
		}
	}

	/// <summary>
	/// Runs at speed at where the player was last seen.
	/// </summary>
	public class Charge : SubStateLock
	{
		float Speed;

		public Charge(int priority, GetBool lockWhile, float speed) : base(priority, lockWhile)
		{
			Speed = speed;
		}

		protected override IEnumerator Run()
		{
			AIPatrol p = Actor as AIPatrol;
			while (true)
			{
				Inject(new Hashtable { { "Speed", Speed }, { "Path", p ? p.VisualTarget : Event.position } });
				yield return null;
			}
		}
	}

	/// <summary>
	/// Stops, faces the event's position and barks every second: a ring that calls the guards
	/// around to that position.
	/// </summary>
	public class Bark : SubStateLock
	{
		const float Radius = 30;

		public Bark(int priority, GetBool lockWhile) : base(priority, lockWhile) { }

		protected override IEnumerator Run()
		{
			Inject(Face(Actor, Event.position, new Hashtable { { "ClearP", true } }));
			while (true)
			{
				Inject(new Hashtable { { "Anim", "Bark" } });
				CreateAudioRing.CreateRingWithRadius(Radius, Actor.transform.position, Event.position, true, SoundType.DogBark, 1f, Actor as iCanHear);
				yield return Wait(1);
			}
		}
	}

	/// <summary>
	/// Stunned for the tag's "Time" (AI seconds): stops and neither thinks nor moves until it
	/// wears off. A surface stun's "AnimVariant" picks the second stun animation.
	/// </summary>
	public class Stun : LBFBehaviour
	{
		public Stun(int priority) : base(priority) { }

		protected override IEnumerator Run()
		{
			Hashtable tag = (Hashtable)Event.tag;
			Actor.IsStunned = true;
			if (Actor.Anim)
				Actor.Anim.SetInteger(AIBase.StunVariantHash, tag.Contains("AnimVariant") ? 1 : 0);
			Inject(new Hashtable { { "ClearP", true }, { "Anim", "Stun" } });
			yield return Wait((float)tag["Time"]);
		}

		public override void EndRoutine()
		{
			base.EndRoutine();
			Actor.IsStunned = false;
		}
	}

	/// <summary>
	/// Catches the player: stops, turns to them and kills them.
	/// </summary>
	public class KillPlayerBase : LBFBehaviour
	{
		public KillPlayerBase(int priority) : base(priority) { }

		protected override IEnumerator Run()
		{
			Inject(Face(Actor, Event.position, new Hashtable { { "ClearP", true }, { "KP", true } }));
			yield break;
		}
	}

	/// <summary>
	/// Runs to the nearest hunter or trooper within radius and, on reaching it, reports where the
	/// player was seen (ReportFromNative). Ends at once when there is none.
	/// </summary>
	public class LookForReport : LBFBehaviour
	{
		const float ReachDistance = 5;
		float Radius;

		public LookForReport(int priority, float radius) : base(priority)
		{
			Radius = radius;
		}

		protected override IEnumerator Run()
		{
			AIChaser to = null;
			float best = Radius;
			LevelController.Iterate<AIChaser>((c) => {
				float d = Vector3.Distance(c.transform.position, Actor.transform.position);
				if ((c is Hunter || c is Trooper) && !c.IsDead && d <= best)
				{
					best = d;
					to = c;
				}
			});
			AIReporter r = Actor as AIReporter;
			if (r)
				r.ReportTo = to;
			while (to && !to.IsDead && Actor.State != AIBase.GenericStateAI.Idle)
			{
				if (Vector3.Distance(to.transform.position, Actor.transform.position) <= ReachDistance)
				{
					AIPatrol p = Actor as AIPatrol;
					to.RecieveEvent(Type.ReportFromNative, p ? p.VisualTarget : Event.position, to.IdleToSeekPressure);
					yield break;
				}
				Inject(new Hashtable { { "Path", to.transform.position } });
				yield return null;
			}
		}

		public override void EndRoutine()
		{
			base.EndRoutine();
			AIReporter r = Actor as AIReporter;
			if (r)
				r.ReportTo = null;
		}
	}

	/// <summary>
	/// A report of the player at the event's position: adds the reported pressure (the tag) and
	/// sets off there at speed.
	/// </summary>
	public class RecieveReport : LBFBehaviour
	{
		float Speed;

		public RecieveReport(int priority, float speed) : base(priority)
		{
			Speed = speed;
		}

		protected override IEnumerator Run()
		{
			Inject(new Hashtable { { "Pressure", (float)Event.tag }, { "VT", Event.position }, { "Speed", Speed }, { "Path", Event.position } });
			yield break;
		}
	}

	/// <summary>
	/// Flies after the target at speed and calls every trooper to it (ReportFromHeli).
	/// </summary>
	public class HelicopterChaseTarget : LBFBehaviour
	{
		float Speed;

		public HelicopterChaseTarget(int priority, float speed) : base(priority)
		{
			Speed = speed;
		}

		protected override IEnumerator Run()
		{
			Inject(new Hashtable { { "Speed", Speed }, { "Path", Event.position } });
			LevelController.Iterate<AIChaser>((c) => {
				if (c is Trooper && !c.IsDead)
					c.RecieveEvent(Type.ReportFromHeli, Event.position, c.SeekToChasePressure);
			});
			yield break;
		}
	}

	/// <summary>
	/// Dies: after the tag's "animDelay", if any, stops, plays "Death" with its sound ("SFX" or
	/// "DropSFX") and particles ("P1"), drops its bones, runs the death routine (none: lies two
	/// seconds) and is removed.
	/// </summary>
	public class KillMe : LBFBehaviour
	{
		/// <summary>
		/// What becomes of the body, stepped a frame a yield; the tag is the kill's data.
		/// </summary>
		public delegate IEnumerator DeathRoutine(AIBase actor, Hashtable tag);

		DeathRoutine Routine;
		Hashtable Options;

		public KillMe(int priority, DeathRoutine routine, Hashtable options) : base(priority)
		{
			Routine = routine;
			Options = options;
		}

		protected override IEnumerator Run()
		{
			Hashtable tag = Event.tag as Hashtable ?? new Hashtable();
			if (tag.Contains("animDelay"))
				yield return Wait((float)tag["animDelay"]);
			Hashtable h = new Hashtable { { "ClearP", true }, { "Anim", "Death" } };
			object sfx = Options["SFX"] ?? Options["DropSFX"];
			if (sfx != null)
				h.Add("InstantSFX", new string[] { sfx.ToString() });
			Inject(h);
			if (Options.Contains("P1"))
			{
				try
				{
					AssetCatalog.Instantiate(Options["P1"].ToString(), Actor.transform.position, -1);
				}
				catch
				{
					Debug.LogError("No PS lookup for " + Options["P1"]);
				}
			}
			AIChaser c = Actor as AIChaser;
			if (c)
				c.CheckForBones();
			yield return Routine != null ? Routine(Actor, tag) : Wait(2);
			UnityEngine.Object.Destroy(Actor.gameObject);
		}

		static Vector3 Source(AIBase actor, Hashtable tag)
		{
			return tag.Contains("Source") ? (Vector3)tag["Source"] : Player.Instance ? Player.Instance.transform.position : actor.transform.position;
		}

		/// <summary>
		/// Slides over the pit (the source) and drops 10 units in a second.
		/// </summary>
		public static IEnumerator FallDeath(AIBase actor, Hashtable tag)
		{
			Vector3 from = actor.transform.position, to = Source(actor, tag);
			to.y = from.y - 10;
			for (float t = 0; t < 1; t += TimeController.DeltaTime(TimeController.AI))
			{
				actor.transform.position = Vector3.Lerp(from, to, t);
				yield return null;
			}
		}

		/// <summary>
		/// Held in the trap (the source) for two seconds.
		/// </summary>
		public static IEnumerator BearTrap(AIBase actor, Hashtable tag)
		{
			Vector3 p = Source(actor, tag);
			p.y = actor.transform.position.y;
			actor.transform.position = p;
			return Wait(2);
		}

		/// <summary>
		/// Gone at once, under its particles.
		/// </summary>
		public static IEnumerator Pop(AIBase actor, Hashtable tag)
		{
			yield break;
		}

		/// <summary>
		/// Blown away from the shout (the source, else the player) for a second and a half.
		/// </summary>
		public static IEnumerator BlastOff(AIBase actor, Hashtable tag)
		{
			Vector3 v = actor.transform.position - Source(actor, tag);
			v.y = 0;
			v = v.normalized * 20 + Vector3.up * 15;
			for (float t = 0; t < 1.5f; t += TimeController.DeltaTime(TimeController.AI))
			{
				actor.transform.position += v * TimeController.DeltaTime(TimeController.AI);
				yield return null;
			}
		}
	}
}
