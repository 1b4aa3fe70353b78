/*
 * Holds a reference to another object of the model, such as the source a target is connected
 * to. A value type, so a field of it needs no construction and starts out empty (null).
 */
using System;

namespace renriTra.VM
{
    public struct Ref<T> where T : class
    {
        public T Target
        {
            get { return m_oTarget; }
            set { m_oTarget = value; }
        }

        private T m_oTarget;
    }
}
