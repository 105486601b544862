/*
 * An observable collection where AddFlexible first removes every item the rule pairs with the new
 * one, so the rule decides which items a newcomer replaces.
 */
using System;
using System.Linq;
using IRwin.Tools;

namespace IRwin.Tools
{
    public class FlexibleCollection<T> : ThreadSafeObservableCollection<T>
    {
        private readonly Func<T, T, bool> rule;

        public FlexibleCollection(Func<T, T, bool> limitingRule)
        {
            this.rule = limitingRule;
        }
            
        public void AddFlexible(T item)
        {
            Validate(item);
                
            Add(item);
        }
            
        public void Validate(T item)
        {
            // With no rule or a null item, nothing is removed.
            if (rule == null || Equals(item, null)) 
                return;
            
            // The matches are copied to a list first, so that removal does not disturb this
            // enumeration.
            var removeList = this.Where(x => rule(item, x)).ToList();
            Remove(removeList);
        }
    }
}
