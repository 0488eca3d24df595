namespace Framework.Interfaces.Diagnostic
{
	using System;
	
	/// <summary>
	/// Indicates that a class contains extension methods to help collect logging data.
	/// <remarks>
	/// This attribute serves no run-time purpose and is only used to identify classes
	/// that contain extension methods for collecting log data.
	/// </remarks>
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class LogCollectorAttribute : Attribute
	{
	}
}
