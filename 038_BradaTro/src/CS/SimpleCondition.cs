using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Tests one message property against Value with Operator.
    /// </summary>
    [Serializable]
    public class SimpleCondition : Condition
    {
        PropertyType property;
        OperatorType op;
        string value = string.Empty;

        public SimpleCondition()
        {
        }

        public SimpleCondition(PropertyType property, OperatorType op, string value)
        {
            this.property = property;
            this.op = op;
            this.value = value;
        }

        public override string Type
        {
            get { return "Simple"; }
        }

        [XmlAttribute]
        public PropertyType Property
        {
            get { return property; }
            set { property = value; }
        }

        [XmlAttribute]
        public OperatorType Operator
        {
            get { return op; }
            set { op = value; }
        }

        [XmlText]
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        internal override Condition Clone()
        {
            return new SimpleCondition(property, op, value);
        }
    }
}
