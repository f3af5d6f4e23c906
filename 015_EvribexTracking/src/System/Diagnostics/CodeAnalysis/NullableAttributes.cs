/*
 * Declares two nullable-analysis attributes that the C# compiler recognizes by their full names,
 * so these internal copies inform its null-state checks on the members that carry them.
 */
using System;
using System.Diagnostics;

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Marks a return value, property or parameter as non-null whenever the parameter named by
    /// ParameterName is non-null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
    internal sealed class NotNullIfNotNullAttribute : Attribute
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _parameterName;

        public NotNullIfNotNullAttribute(string parameterName) => _parameterName = parameterName;

        public string ParameterName
        {
            get => _parameterName;
        }
    }

    /// <summary>
    /// Marks a parameter as non-null once the method returns ReturnValue, for example true for a
    /// TryGet-style out argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
    internal class NotNullWhenAttribute : Attribute
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _returnValue;

        public NotNullWhenAttribute(bool returnValue) => _returnValue = returnValue;

        public bool ReturnValue
        {
            get => _returnValue;
        }
    }
}
