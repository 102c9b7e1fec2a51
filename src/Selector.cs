/*
 * Base class for target lookup. Each Find method is a lazy iterator that does its search only
 * while it is being enumerated. A subclass that leaves a scope unoverridden matches nothing in
 * that scope. Static rules do not search at all; MutationRegistry reads StaticSelector.Target
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TechnicalTweaks
{
    /// <summary>
    /// Picks which Objects a rule should act on. Scopes:
    ///   • FindInHierarchy(root) — children of a freshly instantiated prefab
    ///   • FindInScene()         — anything in the loaded scene
    ///   • FindInAsset(asset)    — inside a loaded asset
    ///   • FindStatic()          — non-object targets
    /// Implementations override whichever scopes apply; the rest return empty.
    /// </summary>
    internal abstract class Selector
    {
        public abstract string Describe();
        public virtual IEnumerable<Object> FindInHierarchy(GameObject root) { yield break; }
        public virtual IEnumerable<Object> FindInScene() { yield break; }
        public virtual IEnumerable<Object> FindInAsset(Object asset) { yield break; }
        public virtual IEnumerable<Object> FindStatic() { yield break; }
    }
}
