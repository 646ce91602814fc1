/*
 * Base state with an integer id and virtual hooks; by default it allows every enter and exit and
 * the hooks do nothing.
 */
namespace ElneBex.Runtime
{
    public class StateBase
    {
        protected int m_State;
        public int State { get { return m_State; } }

        public virtual bool CheckEnter(int nextState)
        {
            return true;
        }

        public virtual void OnEnterState() { }

        public virtual void OnStayState() { }

        public virtual bool CheckExitState(int nextState)
        {
            return true;
        }

        public virtual void OnExitState() { }
    }
}
