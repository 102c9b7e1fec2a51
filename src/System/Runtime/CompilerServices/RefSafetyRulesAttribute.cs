/*
 * Defines RefSafetyRulesAttribute, applied once per module, keeping its constructor argument in
 * Version.
 */
using System;

// ReSharper disable CheckNamespace
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute(int version) : Attribute
{
	public readonly int Version = version;
}
