/*
 * Defines EmbeddedAttribute for type declarations; derived types don't inherit it.
 */
using System;

namespace Microsoft.CodeAnalysis;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
internal sealed class EmbeddedAttribute : Attribute;
