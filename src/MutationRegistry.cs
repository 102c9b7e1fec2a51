/*
 * Every registered rule is held in one static list and run on demand. Each Apply method walks the
 * rules in registration order and asks each rule's selector for targets in its own scope. Every
 * action of that rule is then applied to every target. The return value counts action
 * applications: a rule with 2 actions that matches 3 materials adds 6. Nothing runs until the
 * asset bundle is loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TechnicalTweaks
{
    /// <summary>
    /// Collects rules and applies them at four entry points:
    ///   • ApplyToScene       — runs all rules across loaded scene objects
    ///   • ApplyToHierarchy   — runs all rules inside a freshly instantiated prefab
    ///   • ApplyToAsset       — runs all rules inside a loaded asset
    ///   • ApplyStatic        — runs all StaticSelector rules (non-object targets)
    /// </summary>
    static class MutationRegistry
    {
        /// <summary>
        /// No code in this class removes entries, so rules stay registered across scenes. That is
        /// why ApplyToScene applies them again on every scene load.
        /// </summary>
        private static readonly List<Rule> _rules = new List<Rule>();

        public static void Add(Rule rule)
        {
            // Rules without a selector are dropped without notice, because every Apply method
            // dereferences rule.Selector.
            if (rule == null || rule.Selector == null) return;
            _rules.Add(rule);
            if (MutationsConsts.DebugMode)
                Plugin.Log.LogInfo($"[Mutations] Rule '{rule.Name}': {rule.Selector.Describe()} " +
                                   $"({rule.Actions.Count} action(s))");
        }

        public static int ApplyToScene()
        {
            if (!AssetBundleRegistry.IsLoaded) return 0;
            int total = 0;
            foreach (var rule in _rules)
            {
                // Selectors are lazy iterators, so the scene search runs while this loop
                // enumerates.
                foreach (var target in rule.Selector.FindInScene())
                {
                    // Unity's overloaded == also treats destroyed objects as null, so targets
                    // destroyed while the loop runs are skipped.
                    if (target == null) continue;
                    foreach (var action in rule.Actions)
                    {
                        action.Apply(target);
                        total++;
                    }
                }
            }
            if (MutationsConsts.DebugMode && total > 0)
                Plugin.Log.LogInfo($"[Mutations] Scene: {total} action(s) applied");
            return total;
        }

        public static int ApplyToHierarchy(GameObject root)
        {
            if (!AssetBundleRegistry.IsLoaded) return 0;
            if (root == null) return 0;

            int total = 0;
            foreach (var rule in _rules)
            {
                foreach (var target in rule.Selector.FindInHierarchy(root))
                {
                    if (target == null) continue;
                    foreach (var action in rule.Actions)
                    {
                        action.Apply(target);
                        total++;
                    }
                }
            }
            if (MutationsConsts.DebugMode && total > 0)
                Plugin.Log.LogInfo($"[Mutations] Hierarchy '{root.name}': {total} action(s) applied");
            return total;
        }

        /// <summary>
        /// Apply rules to a loaded asset (e.g. an AssetBundle prefab) rather than
        /// to scene instances.
        /// </summary>
        public static int ApplyToAsset(Object asset)
        {
            if (!AssetBundleRegistry.IsLoaded) return 0;
            if (asset == null) return 0;

            int total = 0;
            foreach (var rule in _rules)
            {
                foreach (var target in rule.Selector.FindInAsset(asset))
                {
                    if (target == null) continue;
                    foreach (var action in rule.Actions)
                    {
                        action.Apply(target);
                        total++;
                    }
                }
            }
            if (MutationsConsts.DebugMode && total > 0)
                Plugin.Log.LogInfo($"[Mutations] Asset '{asset.name}': {total} action(s) applied");
            return total;
        }

        /// <summary>
        /// Apply StaticSelector rules to global engine state. The selector's
        /// Target string is passed to each action — no Object selection needed.
        /// </summary>
        public static int ApplyStatic()
        {
            if (!AssetBundleRegistry.IsLoaded) return 0;
            int total = 0;
            foreach (var rule in _rules)
            {
                // Only StaticSelector rules run here. StaticSelector overrides no Find method, so
                // the other Apply methods find no targets for these rules, and they run only in
                // this method.
                if (!(rule.Selector is StaticSelector staticSelector)) continue;
                foreach (var action in rule.Actions)
                {
                    // The action receives the selector's Target string in place of an object, and
                    // it runs once per rule, not once per match.
                    action.ApplyStatic(staticSelector.Target);
                    total++;
                }
            }
            if (MutationsConsts.DebugMode && total > 0)
                Plugin.Log.LogInfo($"[Mutations] Static: {total} action(s) applied");
            return total;
        }
    }
}
