/*
 * Tracks the app's authentication state with a fixed table that maps each (current state,
 * transition name) pair to the next state. The constructor fills the table, sets the starting
 * state and publishes it as a state-changed message. Initialize picks None or Authenticated
 * depending on whether a stored user exists, then registers the machine in the TinyIoC container.
 * GetNext only looks up the next state and throws for any pair not in the table. MoveNext applies
 * that result, logs the change and publishes the new state.
 */
using System;
using System.Collections.Generic;
using Splat;

namespace DalleVik.Portable.Models
{
	public class AuthenticationStateMachine : IStateMachine<AuthenticationState, AuthenticationStateTransitionName>, IEnableLogger, Services.IMessenger
    {
    	AuthenticationState currentState = AuthenticationState.None;
    	/// <summary>
    	/// Keys are matched by value through AuthenticationStateTransition's Equals and
    	/// GetHashCode, so a freshly built pair finds its entry; any pair left out of this table is
    	/// an invalid move.
    	/// </summary>
    	Dictionary<AuthenticationStateTransition, AuthenticationState> transitions;

		public AuthenticationStateMachine() : this(AuthenticationState.None)
    	{
    	}

		public AuthenticationStateMachine(AuthenticationState initialState)
		{
			transitions = new Dictionary<AuthenticationStateTransition, AuthenticationState>
    		{
    			{new AuthenticationStateTransition(AuthenticationState.None, AuthenticationStateTransitionName.ResetPassword), AuthenticationState.None},
    			{new AuthenticationStateTransition (AuthenticationState.None, AuthenticationStateTransitionName.Signup), AuthenticationState.Authenticated},
				{new AuthenticationStateTransition (AuthenticationState.None, AuthenticationStateTransitionName.Login), AuthenticationState.Authenticated},
				{new AuthenticationStateTransition (AuthenticationState.None, AuthenticationStateTransitionName.ContinueAsGuest), AuthenticationState.Anonymous},

				{new AuthenticationStateTransition (AuthenticationState.Authenticated, AuthenticationStateTransitionName.Logout), AuthenticationState.None},
				{new AuthenticationStateTransition (AuthenticationState.Authenticated, AuthenticationStateTransitionName.RevokeRefreshToken), AuthenticationState.None},
				{new AuthenticationStateTransition (AuthenticationState.Authenticated, AuthenticationStateTransitionName.RefreshIdToken), AuthenticationState.Authenticated},

				{new AuthenticationStateTransition (AuthenticationState.Anonymous, AuthenticationStateTransitionName.ContinueAsGuest), AuthenticationState.Anonymous},
				{new AuthenticationStateTransition (AuthenticationState.Anonymous, AuthenticationStateTransitionName.Login), AuthenticationState.Authenticated},
				{new AuthenticationStateTransition (AuthenticationState.Anonymous, AuthenticationStateTransitionName.Signup), AuthenticationState.Authenticated},
				{new AuthenticationStateTransition (AuthenticationState.Anonymous, AuthenticationStateTransitionName.Logout), AuthenticationState.None},
			};

			// The initial state is taken as given and not checked against the table; publishing
			// here lets subscribers learn the starting state.
			currentState = initialState;
			this.Publish(new AuthenticationStateChangedMessage(currentState));
		}

		public AuthenticationState CurrentState {get {return currentState; }}

		/// <summary>
		/// The signed-in user's bearer header, from the stored auth state; null when nobody is signed in.
		/// </summary>
		public async System.Threading.Tasks.Task<System.Net.Http.Headers.AuthenticationHeaderValue> GenerateBearerAuthenticationHeader()
			=> (await App.IoCContainer.Resolve<Services.IAuthStateService>().Get())?.GetAuthorizationHeaderValue();
		/// <summary>
		/// Anonymous counts as not authenticated; only the Authenticated state returns true.
		/// </summary>
		public bool IsAuthenticated
		{
			get { return currentState == AuthenticationState.Authenticated; }
		}

    	/// <summary>
    	/// Immutable key type for the transitions table; two instances with the same state and name
    	/// are equal.
    	/// </summary>
    	public class AuthenticationStateTransition
		{
			readonly AuthenticationState state;
			readonly AuthenticationStateTransitionName transition;

			public AuthenticationStateTransition(AuthenticationState state, AuthenticationStateTransitionName transition)
			{
				this.state = state;
				this.transition = transition;
			}

			public AuthenticationState State { get { return state; } }
			public AuthenticationStateTransitionName Transition { get { return transition; } }

    		public override int GetHashCode()
    		{
				unchecked
				{
					int hash = 17;
					// Hash is 17 + 31·hash(State) + 31·hash(Transition); unchecked lets large
					// values wrap instead of throwing, and equal fields always give equal hashes,
					// as Equals requires.
					hash = hash + 31 * State.GetHashCode();
					hash = hash + 31 * Transition.GetHashCode();
					return hash;
				}
    		}

    		public override bool Equals(object obj)
    		{
    			AuthenticationStateTransition other = obj as AuthenticationStateTransition;
				// A null argument or an object of another type gives false.
				return other != null && other.State == State && other.Transition == Transition;
    		}
		}

	    public static void Initialize(Storage.UserRepository userRepository, Services.ILoginUIService loginService)
	    {
			AuthenticationStateMachine machine;

		    // Blocks on the repository task with .Result until the stored user is read; a null
		    // user means nobody is signed in.
		    var user = userRepository.Get(false).Result;
			if (user == null)
			{
			    machine = new AuthenticationStateMachine(AuthenticationState.None);
			}
			else
			{
			    machine = new AuthenticationStateMachine(AuthenticationState.Authenticated);
			}

			// Registers this instance so later resolves from the container get the same machine.
			TinyIoC.TinyIoCContainer.Current.Register(machine);
	    }

	  public AuthenticationState GetNext(AuthenticationStateTransitionName transitionName)
	  {
	  	AuthenticationState resultState;
	  	var transition = new AuthenticationStateTransition(CurrentState, transitionName);
	  	// Example: in Anonymous, Login maps to Authenticated, but ContinueAsGuest from
	  	// Authenticated has no entry and throws.
	  	if (!transitions.TryGetValue(transition, out resultState))
	  	{
		    throw new Exception("Invalid transition: " + CurrentState + " -> " + transitionName);
	    }
	    return resultState;
	  }

	    public AuthenticationState MoveNext(AuthenticationStateTransitionName transitionName)
		{
			var oldState = CurrentState;
			// GetNext runs before the assignment, so if it throws, the state stays unchanged and
			// nothing is logged or published.
			currentState = GetNext(transitionName);

		    this.Log().Info("Transitioning authentication state: {0} --> {1}", oldState, CurrentState);

			// Published only after the state has changed, so listeners reading CurrentState see
			// the new value.
			this.Publish(new AuthenticationStateChangedMessage(currentState));
			return CurrentState;
		}
	}
}
