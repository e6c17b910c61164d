using System;
using System.Xml.Serialization;

namespace Store.Audit
{
    /// <summary>
    /// One condition of a trace filter rule: a trace field (FieldName), a value and an
    /// Operation.
    /// </summary>
    [Serializable]
    public class Condition
    {
        private string field;
        private string value;
        private string operation;

        public Condition()
        {
        }

        public Condition(string field, string value, string operation)
        {
            this.field = field;
            this.value = value;
            this.operation = operation;
        }

        [XmlAttribute]
        public string Field
        {
            get { return field; }
            set { field = value; }
        }

        [XmlAttribute]
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        [XmlAttribute]
        public string Operation
        {
            get { return operation; }
            set { operation = value; }
        }
    }
}
