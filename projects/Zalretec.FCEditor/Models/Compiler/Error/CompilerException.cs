using System;

namespace Zalretec.FCEditor.Models.Compiler.Error;

/// <summary>
/// Thrown when a statement tree cannot be compiled into FreeControl text.
/// </summary>
public class CompilerException : Exception
{
    /// <summary>
    /// Creates the exception with the message shown to the user.
    /// </summary>
    /// <param name="message">The problem.</param>
    public CompilerException(string message) : base(message)
    {
    }
}
