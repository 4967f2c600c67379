namespace Cysaren.Enumerators
{
    /// <summary>
    /// .NET-style enumeration over a hierarchical enumerator; the current element is the
    /// enumerator itself, standing on the entry
    /// </summary>
    public class DotNetEnumerator : IDotNetEnumerator
    {
        /// <summary>
        /// Enumerator to walk
        /// </summary>
        private readonly IHierarchicalEnumerator m_Enumerator;

        /// <summary>
        /// Initializes a new instance of the <see cref="DotNetEnumerator"/> class.
        /// </summary>
        /// <param name="pEnumerator">Enumerator to walk</param>
        public DotNetEnumerator(IHierarchicalEnumerator pEnumerator)
        {
            this.m_Enumerator = pEnumerator;
        }

        /// <summary>
        /// Gets the enumerator standing on the current entry
        /// </summary>
        public object Current
        {
            get { return this.GetCurrent(); }
        }

        public bool MoveNext()
        {
            return this.m_Enumerator.Next();
        }

        public object GetCurrent()
        {
            return this.m_Enumerator;
        }

        public void Reset()
        {
            this.m_Enumerator.Reset();
        }
    }
}
