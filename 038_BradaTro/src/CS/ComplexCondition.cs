using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Combines its child conditions, in order, with Operand.
    /// </summary>
    [Serializable]
    public class ComplexCondition : Condition
    {
        OperandType operand;
        Condition[] conditions = new Condition[0];

        public ComplexCondition()
        {
        }

        public ComplexCondition(OperandType operand)
        {
            this.operand = operand;
        }

        public override string Type
        {
            get { return "Complex"; }
        }

        [XmlAttribute]
        public OperandType Operand
        {
            get { return operand; }
            set { operand = value; }
        }

        [XmlArrayItem("SimpleCondition", typeof(SimpleCondition))]
        [XmlArrayItem("ComplexCondition", typeof(ComplexCondition))]
        public Condition[] Conditions
        {
            get { return conditions; }
            set { conditions = value; }
        }

        public void AddCondition(Condition condition)
        {
            Condition[] list = new Condition[conditions == null ? 1 : conditions.Length + 1];
            if (conditions != null)
                conditions.CopyTo(list, 0);
            list[list.Length - 1] = condition;
            conditions = list;
        }

        internal override Condition Clone()
        {
            ComplexCondition copy = new ComplexCondition(operand);
            if (conditions != null)
            {
                copy.conditions = new Condition[conditions.Length];
                for (int i = 0; i < conditions.Length; i++)
                    copy.conditions[i] = conditions[i] == null ? null : conditions[i].Clone();
            }
            return copy;
        }
    }
}
