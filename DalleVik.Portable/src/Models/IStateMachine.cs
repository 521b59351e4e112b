namespace DalleVik.Portable.Models
{
    /// <summary>A state machine over TState, moved by TTransition.</summary>
    public interface IStateMachine<TState, TTransition>
    {
    }
}
