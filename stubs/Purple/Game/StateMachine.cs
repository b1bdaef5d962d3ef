// Stand-in for the engine library (Purple), which is not available: a hierarchical finite state
// machine. States nest ("Dodge.Begin.Left"); a transition between two states also allows every
// state below them.
using System;
using System.Collections.Generic;
using Purple.Serialization;

namespace Purple.AI.FSM
{
	public interface IState
	{
		string Name { get; }
		/// <summary>The names from the top state down, joined with ".".</summary>
		string FullName { get; }
		IState Parent { get; set; }
		/// <summary>Null while the state has no children.</summary>
		States Children { get; }
		void Add(IState state);
		/// <summary>True if this state is the given one or lies below it.</summary>
		bool IsA(IState state);
	}

	/// <summary>An ordered list of states, looked up by index or by name (null if missing).</summary>
	public class States
	{
		readonly List<IState> list = new List<IState>();

		public int Count
		{
			get { return list.Count; }
		}

		public IState this[int index]
		{
			get { return list[index]; }
		}

		public IState this[string name]
		{
			get { return list.Find(s => s.Name == name); }
		}

		public void Add(IState state)
		{
			list.Add(state);
		}
	}

	public class State : IState
	{
		[Serialize(true)]
		string name;
		IState parent;
		States children;

		public State(string name)
		{
			this.name = name;
		}

		protected State()
		{
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string FullName
		{
			get { return parent == null ? name : parent.FullName + "." + name; }
		}

		public IState Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		public States Children
		{
			get { return children; }
		}

		public void Add(IState state)
		{
			if (children == null)
				children = new States();
			state.Parent = this;
			children.Add(state);
		}

		public bool IsA(IState state)
		{
			for (IState s = this; s != null; s = s.Parent)
				if (s == state)
					return true;
			return false;
		}
	}

	/// <summary>Allows switching from From (or a state below it) to To (or a state below it).</summary>
	public class Transition
	{
		readonly IState from;
		readonly IState to;

		public Transition(IState from, IState to)
		{
			this.from = from;
			this.to = to;
		}

		public IState From
		{
			get { return from; }
		}

		public IState To
		{
			get { return to; }
		}
	}

	public class StateMachine
	{
		readonly States states = new States();
		readonly List<Transition> transitions = new List<Transition>();
		IState current;

		public IState Current
		{
			get { return current; }
		}

		/// <summary>The state with the given full name ("Dodge.Begin.Left"); null if there is none.</summary>
		public IState this[string fullName]
		{
			get
			{
				States list = states;
				IState state = null;
				foreach (string name in fullName.Split('.'))
				{
					state = list == null ? null : list[name];
					if (state == null)
						return null;
					list = state.Children;
				}
				return state;
			}
		}

		public void Add(IState state)
		{
			state.Parent = null;
			states.Add(state);
		}

		public void AddTransition(Transition transition)
		{
			transitions.Add(transition);
		}

		/// <summary>Sets the current state without checking transitions.</summary>
		public void Set(string fullName)
		{
			IState state = this[fullName];
			if (state == null)
				throw new ArgumentException("Unknown state: " + fullName);
			current = state;
		}

		/// <summary>True if the current state is the named one or lies below it.</summary>
		public bool IsA(string fullName)
		{
			IState state = this[fullName];
			return state != null && current != null && current.IsA(state);
		}

		/// <summary>True if a transition leads from the current state (or a state above it) to the named
		/// state (or a state above it).</summary>
		public bool CanSwitch(string fullName)
		{
			IState target = this[fullName];
			if (target == null || current == null)
				return false;
			foreach (Transition transition in transitions)
				if (current.IsA(transition.From) && target.IsA(transition.To))
					return true;
			return false;
		}
	}
}
