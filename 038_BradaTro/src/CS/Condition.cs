using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// A node of a rule's condition tree: a SimpleCondition tests one message property, a
    /// ComplexCondition combines its children with an operand. Type tells them apart.
    /// </summary>
    [Serializable]
    public abstract class Condition
    {
        /// <summary>
        /// "Simple" or "Complex".
        /// </summary>
        [XmlIgnore]
        public abstract string Type { get; }

        internal abstract Condition Clone();
    }
}
