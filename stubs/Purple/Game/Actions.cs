// Stand-in for the engine library (Purple), which is not available: timed actions, chains,
// a scheduler and the manager that steps them.
using System.Collections.Generic;
using Purple.Graphics.Gui;

namespace Purple.Actions
{
	public delegate void ActionHandler(IAction action);
	public delegate void ActionUpdateHandler(IAction action, float t);
	public delegate void SimpleActionHandler();
	public delegate void SimpleActionUpdateHandler(float t);

	/// <summary>Something stepped by an ActionManager until it is finished.</summary>
	public interface IAction
	{
		string Name { get; }
		object Object { get; }
		bool IsFinished { get; }
		void Update(float deltaTime);
		void Finish();
	}

	/// <summary>An action that runs for a duration, reporting its progress t from 0 to 1,
	/// and raises Finished when the time is up or Finish is called.</summary>
	public class Action : IAction
	{
		readonly string name;
		readonly float duration;
		readonly object obj;
		float time;
		bool started;
		bool finished;

		public event ActionHandler Started;
		public event SimpleActionHandler SimpleStarted;
		public event ActionUpdateHandler OnUpdate;
		public event SimpleActionUpdateHandler OnSimpleUpdate;
		public event ActionHandler Finished;
		public event SimpleActionHandler SimpleFinished;

		public Action(string name, float duration) : this(name, duration, null)
		{
		}

		public Action(string name, float duration, object obj)
		{
			this.name = name;
			this.duration = duration;
			this.obj = obj;
		}

		public string Name
		{
			get { return name; }
		}

		public object Object
		{
			get { return obj; }
		}

		public bool IsFinished
		{
			get { return finished; }
		}

		/// <summary>Started (updated at least once) and not yet finished.</summary>
		public bool IsRunning
		{
			get { return started && !finished; }
		}

		public void Reset()
		{
			time = 0;
			started = false;
			finished = false;
			OnReset();
		}

		public virtual void Update(float deltaTime)
		{
			if (finished)
				return;
			if (!started)
			{
				started = true;
				if (Started != null)
					Started(this);
				if (SimpleStarted != null)
					SimpleStarted();
			}
			time += deltaTime;
			if (time >= duration)
				Finish();
			else
				Progress(time / duration);
		}

		/// <summary>Jumps to the end: reports t = 1, then raises the finished events once.</summary>
		public virtual void Finish()
		{
			if (finished)
				return;
			Progress(1);
			finished = true;
			if (Finished != null)
				Finished(this);
			if (SimpleFinished != null)
				SimpleFinished();
		}

		protected virtual void Progress(float t)
		{
			if (OnUpdate != null)
				OnUpdate(this, t);
			if (OnSimpleUpdate != null)
				OnSimpleUpdate(t);
		}

		protected virtual void OnReset()
		{
		}
	}

	/// <summary>Runs its actions one after the other and finishes after the last one.</summary>
	public class ActionChain : Action
	{
		readonly List<IAction> actions = new List<IAction>();
		int current;

		public ActionChain(string name) : base(name, 0)
		{
		}

		public void Add(IAction action)
		{
			actions.Add(action);
		}

		public override void Update(float deltaTime)
		{
			if (IsFinished)
				return;
			while (current < actions.Count && actions[current].IsFinished)
				current++;
			if (current < actions.Count)
			{
				actions[current].Update(deltaTime);
				if (!actions[current].IsFinished)
					return;
				current++;
				if (current < actions.Count)
					return;
			}
			base.Finish();
		}

		/// <summary>Finishes every remaining action in order, then the chain.</summary>
		public override void Finish()
		{
			for (; current < actions.Count; current++)
				actions[current].Finish();
			base.Finish();
		}

		protected override void OnReset()
		{
			current = 0;
		}
	}

	/// <summary>Starts each action at its time (seconds after the scheduler started) and finishes
	/// when all of them have finished.</summary>
	public class ActionScheduler : Action
	{
		readonly List<KeyValuePair<float, IAction>> entries = new List<KeyValuePair<float, IAction>>();
		float clock;

		public ActionScheduler(string name) : base(name, 0)
		{
		}

		public void Add(float time, IAction action)
		{
			entries.Add(new KeyValuePair<float, IAction>(time, action));
		}

		public override void Update(float deltaTime)
		{
			if (IsFinished)
				return;
			clock += deltaTime;
			bool done = true;
			foreach (KeyValuePair<float, IAction> entry in entries.ToArray())
			{
				if (entry.Value.IsFinished)
					continue;
				if (entry.Key <= clock)
					entry.Value.Update(System.Math.Min(deltaTime, clock - entry.Key));
				done &= entry.Value.IsFinished;
			}
			if (done)
				base.Finish();
		}

		public override void Finish()
		{
			foreach (KeyValuePair<float, IAction> entry in entries.ToArray())
				entry.Value.Finish();
			base.Finish();
		}

		protected override void OnReset()
		{
			clock = 0;
		}
	}

	/// <summary>Steps its actions each frame and drops the finished ones.</summary>
	public class ActionManager
	{
		readonly List<IAction> actions = new List<IAction>();

		public int Count
		{
			get { return actions.Count; }
		}

		public IAction this[int index]
		{
			get { return actions[index]; }
		}

		public void Add(IAction action)
		{
			actions.Add(action);
		}

		public void Remove(IAction action)
		{
			actions.Remove(action);
		}

		public bool Contains(IAction action)
		{
			return actions.Contains(action);
		}

		public void Clear()
		{
			actions.Clear();
		}

		/// <summary>Actions added while updating start next frame; actions removed by a handler are not
		/// updated any more.</summary>
		public void Update(float deltaTime)
		{
			foreach (IAction action in actions.ToArray())
			{
				if (!actions.Contains(action))
					continue;
				action.Update(deltaTime);
				if (action.IsFinished)
					actions.Remove(action);
			}
		}

		/// <summary>Finishes all actions and empties the manager.</summary>
		public void Finish()
		{
			IAction[] all = actions.ToArray();
			actions.Clear();
			foreach (IAction action in all)
				action.Finish();
		}
	}

	/// <summary>Fades a GUI element's alpha from 0 to 1.</summary>
	public class FadeInAction : Action
	{
		public FadeInAction(IGuiAlpha element, float duration) : base("FadeIn", duration, element)
		{
		}

		protected override void Progress(float t)
		{
			((IGuiAlpha)Object).Alpha = t;
			base.Progress(t);
		}
	}

	/// <summary>Fades a GUI element's alpha from 1 to 0.</summary>
	public class FadeOutAction : Action
	{
		public FadeOutAction(IGuiAlpha element, float duration) : base("FadeOut", duration, element)
		{
		}

		protected override void Progress(float t)
		{
			((IGuiAlpha)Object).Alpha = 1 - t;
			base.Progress(t);
		}
	}
}
