using System;

namespace LANDETRO.Common.Win.Localization
{
    /// <summary>
    /// One member of a form taking part in localization: the field name under which its resources
    /// are stored ("$this" for the form), the object itself and the declared type used to look up
    /// the properties to set.
    /// </summary>
    internal class ChangeInfo
    {
        private string name;
        private object value;
        private Type type;

        public ChangeInfo(string name, object value, Type type)
        {
            this.name = name;
            this.value = value;
            this.type = type;
        }

        public string Name
        {
            get { return name; }
        }

        public object Value
        {
            get { return value; }
        }

        public Type Type
        {
            get { return type; }
        }
    }
}
