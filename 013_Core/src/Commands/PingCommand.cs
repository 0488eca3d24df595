/*
 * Defines the "Ping" command, whose message defaults to six random uppercase letters.
 */
using System;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Commands
{
	/// <summary>
	/// represents the request to ping the cloud agent.
	/// </summary>
	[Serializable]
	public class PingCommand : CloudCommand
	{
		public PingCommand()
			: base( "Ping" )
		{
			Message = GenerateDefaultMessage();
		}

		[JsonProperty( "message" )]
		public string Message { get; set; }

		private static string GenerateDefaultMessage()
		{
			char[] letters = new char[6];
			// Seeding from a new Guid's hash gives each instance its own sequence instead of one
			// tied to the clock.
			var radnom = new Random( Guid.NewGuid().GetHashCode() );
			for( int i = 0; i < letters.Length; i++ )
			{
				int value = radnom.Next( ( int )'A', ( int )'Z' );
				letters[i] = ( char )value;
			}

			return new string( letters );
		}
	}
}
