using System;
using System.Collections.Generic;

namespace BmLauncher
{
    /// <summary>
    /// The key bindings in the order of the input INI: all primary bindings, then all secondary.
    /// </summary>
    public class Bindings
    {
        private List<Binding> items = new List<Binding>();

        public List<Binding> GetItems()
        {
            return items;
        }

        public void AddValue(Binding binding)
        {
            items.Add(binding);
        }
    }
}
