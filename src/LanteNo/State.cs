/*
 * Base for the states a StateMachine runs: each gets its owning entity on entry, every frame,
 * every physics step and exit, and returns true from OnMessage when it consumed a telegram.
 */
using UnityEngine;

namespace LanteNo
{
    public abstract class State
    {
	
	    public abstract void Enter(BaseGameEntity entity);

	    public abstract void Execute(BaseGameEntity entity);
        public abstract void ExecuteInFixedUpdate(BaseGameEntity entity);

	    public abstract void Exit(BaseGameEntity entity);

	    public abstract bool OnMessage(BaseGameEntity entity, Telegram message);
    }
}
