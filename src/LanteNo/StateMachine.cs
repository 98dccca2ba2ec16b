/*
 * Drives one entity through states. A global state and a current state both run on each Update and
 * FixedUpdate, the global one first. ChangeState exits the old current state, records it as
 * previous and enters the new one. Telegrams go to the current state before the global one.
 */
using UnityEngine;
using LanteNo;

namespace LanteNo
{
    public class StateMachine
    {
        private BaseGameEntity owner;
	    private State mCurrentState;
	    private State mPreviousState;
	    private State mGlobalState;
	    
	    public StateMachine(BaseGameEntity owner)
	    {
		    this.owner = owner;
		    mCurrentState = null;
		    mPreviousState = null;
		    mGlobalState = null;
	    }
	    
	    public State CurrentState{
		    get { return mCurrentState;}
		    set { mCurrentState = value;}
	    }
	    public State GlobalState{
		    get { return mGlobalState;}
		    set { mGlobalState = value;}
	    }
	    public State PreviousState{
		    get { return mPreviousState;}
		    set { mPreviousState = value;}
	    }
	
	    public void Update()
	    {
		    if (mGlobalState != null) mGlobalState.Execute(owner);
		    if (mCurrentState != null) mCurrentState.Execute(owner);
	    }

        public void FixedUpdate() {
            if (mGlobalState != null)
                mGlobalState.ExecuteInFixedUpdate(owner);
            if (mCurrentState != null)
                mCurrentState.ExecuteInFixedUpdate(owner);
        }
	
	    /// <summary>
	    /// Stops at the first state that returns true, so the global state sees a telegram only
	    /// when the current state is null or declines it.
	    /// </summary>
	    public bool HandleMessage(Telegram msg) {
		    if(mCurrentState != null && mCurrentState.OnMessage(owner, msg)) 
			    return true;
		    if(mGlobalState != null && mGlobalState.OnMessage(owner, msg)) 
			    return true;
		    return false; // Didn't manage to handle
	    }
	
	    public void ChangeState(State newState)
	    {
		    if (newState == null){
			    Debug.LogError("Trying to assign a null state to current");
		    }
		
		    // Previous is set before the switch, so RevertToPreviousState swaps the two: after
		    // going from A to B, a revert enters A and makes B previous, and a second revert
		    // returns to B.
		    mPreviousState = mCurrentState;

		    if(mCurrentState != null)
			    mCurrentState.Exit(owner);

		    mCurrentState = newState;

		    mCurrentState.Enter(owner);

	    }

	    public void RevertToPreviousState()
	    {
		    ChangeState(mPreviousState);
	    }

	    /// <summary>
	    /// Compares exact runtime types, so an instance of a subclass of the given type does not
	    /// count as being in that state.
	    /// </summary>
	    public bool IsInState(System.Type state){
		    if(mCurrentState.GetType() == state)
			    return true;
		    return false;
	    }
	
	    public bool WasInState(State state)
	    {
		    if (mPreviousState == null){
			    return false;
		    }

		    // Matches by type, not by instance, so any object of the same state class counts.
		    if(mPreviousState.GetType() == state.GetType()){
			    return true;
		    }
		    return false;
	    }
	
	    private string GetNameOfCurrentState()
	    {
		    return mCurrentState.GetType().Name;
	    }
	
    }
}
