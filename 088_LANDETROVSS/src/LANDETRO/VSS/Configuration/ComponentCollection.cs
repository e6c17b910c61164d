using System;
using System.Collections.Generic;

namespace LANDETRO.VSS.Configuration
{
    /// <summary>
    /// Components in the order they are added; a component's parent must be added before it.
    /// </summary>
    public class ComponentCollection
    {
        private readonly List<Component> components = new List<Component>();

        public void Add(Component component)
        {
            if (component == null)
                throw new ArgumentNullException("component");
            components.Add(component);
        }

        public List<Component> Components
        {
            get { return components; }
        }
    }
}
