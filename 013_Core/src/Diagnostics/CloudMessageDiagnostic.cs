using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Diagnostics
{
	/// <summary>
	/// Track the total transmissions that are going through the Power Cloud Cloud Agent.
	/// </summary>
	public class CloudMessageDiagnostic : ICloudMessageDiagnostics
	{
		/// <summary>
		/// Single shared instance; all counters live here.
		/// </summary>
		public static CloudMessageDiagnostic Instance { get; } = new CloudMessageDiagnostic();

		/// <summary>
		/// Both maps use the same keys. Every Track* or Confirm* call writes a key into both, which
		/// GetDiagnostics relies on.
		/// </summary>
		readonly ConcurrentDictionary<string, SizeTracker> _sentSizes =
			new ConcurrentDictionary<string, SizeTracker>();

		readonly ConcurrentDictionary<string, long> _sentUtcTicks =
			new ConcurrentDictionary<string, long>();
		/// <summary>
		/// The "*" prefix keeps totals apart from the names of content types, commands and files.
		/// </summary>
		private const string TOTAL_SEND_ATTEMPTS = "*Total Send Attempts";
		private const string TOTAL_SEND_CONFIRMED = "*Total Send Confirmed";
		private const string TOTAL_SEND_FAILED = "*Total Send Failed";
		private const string TOTAL_UPLOAD_ATTEMPTS = "*Total Upload Attempts";
		private const string TOTAL_UPLOAD_CONFIRMED = "*Total Upload Confirmed";
		private const string TOTAL_UPLOAD_FAILED = "*Total Upload Failed";

		private const string PENDING_MESSAGES = "*Pending Messages";

		private void TrackMessage( CloudAgentMessage message, int size )
		{
			if( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			DateTime generated;
			if( !message.TryGetGeneratedAt( out generated ) )
			{
				generated = DateTime.UtcNow;
			}

			// A command response is recorded once per contained response, and the wrapper itself
			// is not counted.
			if( TrackCommandResponseMessage( message as CloudCommandResponseMessage, generated ) )
			{
				return;
			}

			Sent( message.ContentType, generated, size );
		}

		/// <summary>
		/// Track total sizes sent by the Cloud Agent.
		/// </summary>
		/// <param name="name">The classification name.</param>
		/// <param name="timestampUtc">When the sent occurred.</param>
		/// <param name="size">The size of the message.</param>
		private void Track( MessageDirection direction, string name, DateTime timestampUtc, int size )
		{
			// Each name keeps the latest timestamp seen, so a message reported late with an older
			// time does not move it back.
			var ticks = timestampUtc.Ticks;

			_sentSizes.AddOrUpdate( name,
				n => new SizeTracker( direction ).Add( size ),
				( n, tracker ) => tracker.Add( size ) );

			_sentUtcTicks.AddOrUpdate( name,
				n => ticks,
				( n, t ) => Math.Max( t, ticks ) );

			// Received messages update only their own name. No total exists for the receive
			// direction.
			switch( direction )
			{
				case MessageDirection.Send:
					TrackTotalSentMessages( timestampUtc, size );
					break;
				case MessageDirection.Upload:
					TrackTotalUploadMessages( timestampUtc, size );
					break;
			}
		}

		private void TrackTotalSentMessages( DateTime timestampUtc, int size )
		{
			var ticks = timestampUtc.Ticks;

			_sentSizes.AddOrUpdate( TOTAL_SEND_ATTEMPTS,
				n => new SizeTracker( MessageDirection.Send ).Add( size ),
				( n, tracker ) => tracker.Add( size ) );

			_sentUtcTicks.AddOrUpdate( TOTAL_SEND_ATTEMPTS,
				n => ticks,
				( n, t ) => Math.Max( t, ticks ) );
		}

		private void TrackTotalUploadMessages( DateTime timestampUtc, int size )
		{
			var ticks = timestampUtc.Ticks;

			_sentSizes.AddOrUpdate( TOTAL_UPLOAD_ATTEMPTS,
				n => new SizeTracker( MessageDirection.Upload ).Add( size ),
				( n, tracker ) => tracker.Add( size ) );

			_sentUtcTicks.AddOrUpdate( TOTAL_UPLOAD_ATTEMPTS,
				n => ticks,
				( n, t ) => Math.Max( t, ticks ) );
		}

		private bool TrackCommandResponseMessage( CloudCommandResponseMessage responseMessage, DateTime timestamp )
		{
			if( responseMessage == null )
			{
				// the message is not a command response message, track it.
				return false;
			}

			foreach( var response in responseMessage.Responses )
			{
				// Recorded with size 0 under "ContentType:Name". For example, content type "A"
				// with response "Ping" gives "A:Ping".
				Sent( $"{responseMessage.ContentType}:{response.Name}", timestamp, 0 );
			}

			return true;
		}

		/// <summary>
		/// Track a message that was sent through the cloud message diagnostics.
		/// </summary>
		/// <param name="message">The message that was sent.</param>
		public void Sent( CloudAgentMessage message )
		{
			Sent( message, 0 );
		}

		/// <summary>
		/// Track a message that was sent through the cloud message diagnostics.
		/// </summary>
		/// <param name="message">The message that was sent.</param>
		public void Sent( CloudAgentMessage message, int size )
		{
			TrackMessage( message, size );
		}

		public void Reset()
		{
			_sentUtcTicks.Clear();
			_sentSizes.Clear();
		}

		/// <summary>
		/// Track a message that was sent through the cloud.
		/// </summary>
		/// <param name="name">Name of the command or message that was sent.</param>
		/// <param name="timestampUtc">When the message was sent.</param>
		/// <param name="size">The size of the message.</param>
		public void Sent( string name, DateTime timestampUtc, int size )
		{
			Track( MessageDirection.Send, name, timestampUtc, size );
		}

		/// <summary>
		/// Track a message that was received from the cloud.
		/// </summary>
		/// <param name="name">Name of the command or message that was sent.</param>
		/// <param name="timestampUtc">When the message was sent.</param>
		/// <param name="size">The size of the message.</param>
		public void Received( string name, DateTime timestampUtc, int size )
		{
			Track( MessageDirection.Receive, name, timestampUtc, size );
		}

		public void Upload( CloudAgentMessage message, int size )
		{
			if( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			DateTime generated;
			if( !message.TryGetGeneratedAt( out generated ) )
			{
				generated = DateTime.UtcNow;
			}

			// Command responses passed to Upload are recorded as sends, through Sent, not as
			// uploads.
			if( TrackCommandResponseMessage( message as CloudCommandResponseMessage, generated ) )
			{
				return;
			}

			Track( MessageDirection.Upload, message.ContentType, generated, size );
		}

		public void Upload( string fileName, int size )
		{
			if( string.IsNullOrWhiteSpace( fileName ) )
			{
				throw new ArgumentNullException( "fileName" );
			}

			// Only the file name is kept, so the same file name in different folders shares one
			// counter. "C:\x\a.log" becomes "File:a.log".
			var name = System.IO.Path.GetFileName( fileName );
			Track( MessageDirection.Upload, string.Format( "File:{0}", name ), DateTime.UtcNow, size );
		}
		/// <summary>
		/// Adds 0 so only the count and the timestamp move. Once it has an entry, Min for that key
		/// is 0.
		/// </summary>
		public void ConfirmUpload( bool success )
		{
			var ticks = DateTime.UtcNow.Ticks;
			if( success )
			{
				// we have a successful message, record it.
				_sentSizes.AddOrUpdate( TOTAL_UPLOAD_CONFIRMED,
					n => new SizeTracker( MessageDirection.Upload ).Add( 0 ),
					( n, tracker ) => tracker.Add( 0 ) );

				_sentUtcTicks.AddOrUpdate( TOTAL_UPLOAD_CONFIRMED,
					n => ticks,
					( n, t ) => Math.Max( t, ticks ) );
			}
			else
			{
				// we have a unsuccessful message, record it.
				_sentSizes.AddOrUpdate( TOTAL_UPLOAD_FAILED,
					n => new SizeTracker( MessageDirection.Upload ).Add( 0 ),
					( n, tracker ) => tracker.Add( 0 ) );

				_sentUtcTicks.AddOrUpdate( TOTAL_UPLOAD_FAILED,
					n => ticks,
					( n, t ) => Math.Max( t, ticks ) );
			}
		}

		/// <summary>
		/// Success and failure are counted under separate keys, next to the attempts counted by
		/// Track.
		/// </summary>
		public void ConfirmSend( bool success )
		{
			var ticks = DateTime.UtcNow.Ticks;
			if( success )
			{
				// we have a successful message, record it.
				_sentSizes.AddOrUpdate( TOTAL_SEND_CONFIRMED,
					n => new SizeTracker( MessageDirection.Send ).Add( 0 ),
					( n, tracker ) => tracker.Add( 0 ) );

				_sentUtcTicks.AddOrUpdate( TOTAL_SEND_CONFIRMED,
					n => ticks,
					( n, t ) => Math.Max( t, ticks ) );
			}
			else
			{
				// we have a unsuccessful message, record it.
				_sentSizes.AddOrUpdate( TOTAL_SEND_FAILED,
					n => new SizeTracker( MessageDirection.Send ).Add( 0 ),
					( n, tracker ) => tracker.Add( 0 ) );

				_sentUtcTicks.AddOrUpdate( TOTAL_SEND_FAILED,
					n => ticks,
					( n, t ) => Math.Max( t, ticks ) );
			}
		}

		public void UpdatePendingMessages( int size, int count )
		{
			// Only this method writes this key, so the stored tracker is always a StatusTracker
			// and the cast holds.
			_sentSizes.AddOrUpdate( PENDING_MESSAGES,
				n => new StatusTracker( MessageDirection.Send ).Add( size, count ),
				( n, tracker ) => ( ( StatusTracker )tracker ).Add( size, count ) );

			var ticks = DateTime.UtcNow.Ticks;
			_sentUtcTicks.AddOrUpdate( PENDING_MESSAGES,
				n => ticks,
				( n, t ) => Math.Max( t, ticks ) );

		}

		public ICollection<MessageDiagnostic> GetDiagnostics()
		{
			var results = new List<MessageDiagnostic>();

			// sort the list
			var sorted = _sentSizes.Keys.ToList();
			// Default string order. Each entry's time is the latest one recorded for that name, as
			// UTC.
			sorted.Sort();

			foreach( var name in sorted )
			{
				var lastutc = new DateTime( _sentUtcTicks[name], DateTimeKind.Utc );
				results.Add( new MessageDiagnostic( name, _sentSizes[name], lastutc ) );
			}

			return results;
		}

		public JArray GetDiagnosticsJson()
		{
			return JArray.FromObject( GetDiagnostics() );
		}
	}
}
