/*
 * A rule is a named selector paired with an ordered list of actions. Both With overloads append in
 * argument order, skip null entries and return the same rule, so calls can be chained.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TechnicalTweaks
{
    /// <summary>One mutation: a selector + the actions to apply.</summary>
    internal class Rule
    {
        public string Name;
        public Selector Selector;
        public List<Action> Actions = new List<Action>();

        public Rule(string name, Selector selector)
        {
            Name = name;
            Selector = selector;
        }

        public Rule With(Action a)
        {
            if (a != null) Actions.Add(a);
            return this;
        }

        public Rule With(params Action[] actions)
        {
            if (actions != null)
                foreach (var a in actions) if (a != null) Actions.Add(a);
            return this;
        }
    }
}
