using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// A rule whose match attaches Labels to the message.
    /// </summary>
    [Serializable]
    public class CategoryRule : Rule
    {
        CategorizationLabel[] labels = new CategorizationLabel[0];

        public CategoryRule()
        {
        }

        public CategoryRule(CategoryRule source)
            : base(source)
        {
            if (source.labels != null)
            {
                labels = new CategorizationLabel[source.labels.Length];
                for (int i = 0; i < labels.Length; i++)
                    labels[i] = new CategorizationLabel(source.labels[i].Value);
            }
        }

        [XmlArrayItem("Label")]
        public CategorizationLabel[] Labels
        {
            get { return labels; }
            set { labels = value; }
        }

        public void AddLabel(CategorizationLabel label)
        {
            CategorizationLabel[] list = new CategorizationLabel[labels == null ? 1 : labels.Length + 1];
            if (labels != null)
                labels.CopyTo(list, 0);
            list[list.Length - 1] = label;
            labels = list;
        }
    }
}
